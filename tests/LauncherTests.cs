using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class LauncherTests : IDisposable
{
    /// <summary>
    /// Mono reads LocalApplicationData and ApplicationData from these two variables, so each test
    /// unpacks and writes its client data under its own temp folder.
    /// </summary>
    readonly string _home = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // xUnit makes a new instance for each test and disposes it afterwards, so each test's
        // folder is removed recursively.
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }

    static string Launcher(string name)
    {
        // Single throws unless exactly one AssemblyMetadata entry on the test assembly carries
        // this key, so a missing or duplicated launcher path fails the test at once.
        return typeof(LauncherTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == name).Value;
    }

    int Run(string launcher, params string[] arguments)
    {
        // Each argument is wrapped in double quotes so a path with spaces, such as one under
        // "Express Telegram", reaches mono as one argument.
        var info = new ProcessStartInfo("mono", "\"" + launcher + "\" " + string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false
        };
        info.EnvironmentVariables["XDG_DATA_HOME"] = _home;
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = _home;
        using (Process process = Process.Start(info))
        {
            // A hung launcher is killed after one minute (60000 ms), so the test fails instead of
            // blocking the run.
            if (!process.WaitForExit(60000)) { process.Kill(); throw new TimeoutException(launcher + " did not exit."); }
            return process.ExitCode;
        }
    }

    /// <summary>The client stand-in notes its arguments in the roaming data folder it was pointed at.</summary>
    void AssertClientGotTheWorkdir()
    {
        string workdir = Path.Combine(_home, "Express Telegram");
        Assert.Contains("-workdir " + workdir, File.ReadAllText(Path.Combine(workdir, "client.log")));
    }

    /// <summary>The install folder that BundleIdentity.Key names.</summary>
    string KaravelInstall => Path.Combine(_home, "Express Telegram", "packages",
        "AE0D7E89FE051167CD73AFC44CEB2C6D9473AB62B8268D120CDB1487A9AED894");

    [Theory]
    [InlineData("KaravelStudyo")]
    [InlineData("MaviKod")]
    public void RenderBrandingWritesTheSplashAtFullProgress(string name)
    {
        Directory.CreateDirectory(_home);
        string output = Path.Combine(_home, name + ".png");
        Assert.Equal(0, Run(Launcher(name), "--render-branding", output));
        using (var image = new Bitmap(output))
        {
            Assert.Equal(new Size(480, 560), image.Size);
            Assert.Equal(Color.FromArgb(64, 226, 234).ToArgb(), image.GetPixel(380, 526).ToArgb());
        }
    }

    [Fact]
    public void MaviKodStartsTheClientBesideItWithTheWorkdir()
    {
        Assert.Equal(0, Run(Launcher("MaviKod")));
        AssertClientGotTheWorkdir();
    }

    [Fact]
    public void KaravelStudyoUnpacksItsPackageAndStartsTheClient()
    {
        Assert.Equal(0, Run(Launcher("KaravelStudyo")));
        Assert.True(File.Exists(Path.Combine(KaravelInstall, "bin", "ExpressTelegramCore.exe")));
        AssertClientGotTheWorkdir();
    }

    [Fact]
    public void KaravelStudyoReusesAReadyInstallAndSetsADamagedOneAside()
    {
        string launcher = Launcher("KaravelStudyo"), packages = Path.GetDirectoryName(KaravelInstall);
        string core = Path.Combine(KaravelInstall, "bin", "ExpressTelegramCore.exe");
        Assert.Equal(0, Run(launcher));
        byte[] good = File.ReadAllBytes(core);
        File.WriteAllText(Path.Combine(KaravelInstall, "left.txt"), "");
        // Because left.txt survives this run, the intact install was reused and not unpacked
        // again.
        Assert.Equal(0, Run(launcher));
        Assert.True(File.Exists(Path.Combine(KaravelInstall, "left.txt")));

        // The extra bytes make the install count as damaged. The next run must unpack a fresh copy
        // with the original bytes.
        File.AppendAllText(core, "damaged");
        Assert.Equal(0, Run(launcher));
        Assert.Equal(good, File.ReadAllBytes(core));
        // The damaged folder is moved aside whole, with left.txt still in it, and no extraction
        // folder is left behind.
        string damaged = Assert.Single(Directory.GetDirectories(packages, ".damaged-*"));
        Assert.True(File.Exists(Path.Combine(damaged, "left.txt")));
        Assert.Empty(Directory.GetDirectories(packages, ".extract-*"));
    }
}
