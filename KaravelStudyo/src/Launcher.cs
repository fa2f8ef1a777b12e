using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Entry point and shared splash painting. The same PaintBranding call draws both the live splash
/// and the rendered PNG, so the two always match.
/// </summary>
static class Program
{
    [DllImport("user32.dll")]
    static extern bool SetProcessDPIAware();

    [STAThread]
    static int Main(string[] args)
    {
        SetProcessDPIAware();
        // Exceptions on the UI thread then reach the catch below, which shows a message and
        // returns 1.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        try
        {
            // Only the exact two-argument form renders the artwork. It paints at full progress and
            // exits without unpacking or launching anything.
            if (args.Length == 2 && args[0] == "--render-branding")
            {
                using (var logo = LoadLogo())
                using (var bitmap = new Bitmap(480, 560))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    PaintBranding(graphics, logo, 1);
                    bitmap.Save(Path.GetFullPath(args[1]), ImageFormat.Png);
                }
                return 0;
            }
            string packageRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Express Telegram", "packages");
            // Prepare runs on a worker thread after the window is shown. The message loop and the
            // splash animation keep running while the package unpacks.
            Application.Run(new SplashWindow(() => EmbeddedPackage.Prepare(packageRoot)));
            return 0;
        }
        catch (Exception exception)
        {
            MessageBox.Show("Uygulama başlatılamadı.\n\n" + exception.Message, "Karavel Studyo",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    /// <summary>
    /// The logo is copied into a new Bitmap. Image.FromStream needs its stream kept open, but the
    /// stream is disposed here.
    /// </summary>
    internal static Bitmap LoadLogo()
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ExpressLogo.png"))
        using (Image image = Image.FromStream(stream))
        {
            return new Bitmap(image);
        }
    }

    /// <summary>
    /// Draws in a fixed 480x560 design space, and callers scale to the real size. Progress is
    /// clamped to 0.05..1, so 0 still shows a 14.6 px bar and 1 shows the full 292 px.
    /// </summary>
    internal static void PaintBranding(Graphics graphics, Image logo, float progress)
    {
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        graphics.Clear(Color.FromArgb(7, 10, 20));
        using (var wash = new System.Drawing.Drawing2D.LinearGradientBrush(
            new Point(0, 0), new Point(480, 560), Color.FromArgb(9, 25, 35), Color.FromArgb(22, 9, 36)))
            graphics.FillRectangle(wash, 0, 0, 480, 560);
        graphics.DrawImage(logo, new Rectangle(70, 24, 340, 340));
        using (var name = new Font("Bahnschrift", 31, FontStyle.Bold, GraphicsUnit.Pixel))
        using (var product = new Font("Segoe UI", 11, FontStyle.Regular, GraphicsUnit.Pixel))
        using (var tagline = new Font("Segoe UI", 12, FontStyle.Regular, GraphicsUnit.Pixel))
        using (var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        using (var title = new System.Drawing.Drawing2D.LinearGradientBrush(
            new Point(80, 400), new Point(400, 400), Color.FromArgb(153, 255, 255), Color.FromArgb(255, 168, 249)))
        using (var muted = new SolidBrush(Color.FromArgb(170, 187, 210)))
        using (var track = new SolidBrush(Color.FromArgb(64, 226, 234)))
        {
            graphics.DrawString("Karavel Studyo", name, title, new RectangleF(24, 382, 432, 56), center);
            graphics.DrawString("T E L E G R A M   •   W I N D O W S", product, muted,
                new RectangleF(24, 440, 432, 28), center);
            graphics.DrawString("Mesajlarınız, tek bir yerde.", tagline, muted, new RectangleF(24, 478, 432, 24), center);
            graphics.FillRectangle(track, 94, 526, 292 * Math.Max(0.05f, Math.Min(progress, 1)), 2);
        }
    }
}

/// <summary>
/// Animates at about 60 fps (16 ms ticks) until the client shows a window, exits, or 9 s pass after
/// launch.
/// </summary>
sealed class SplashWindow : Form
{
    readonly Bitmap _logo;
    readonly Stopwatch _clock;
    readonly System.Windows.Forms.Timer _timer;
    readonly Stopwatch _launchClock;
    Task<string> _preparedCore;
    Process _core;

    internal SplashWindow(Func<string> prepareCore)
    {
        _logo = Program.LoadLogo();
        _clock = Stopwatch.StartNew();
        _timer = new System.Windows.Forms.Timer { Interval = 16 };
        _launchClock = new Stopwatch();
        AutoScaleMode = AutoScaleMode.Dpi;
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(480, 560);
        Text = "Karavel Studyo";
        ShowInTaskbar = false;
        DoubleBuffered = true;
        _timer.Tick += OnTick;
        Shown += (_, __) =>
        {
            _preparedCore = Task.Run(prepareCore);
            _timer.Start();
        };
    }

    void OnTick(object sender, EventArgs e)
    {
        // The launch waits at least 1100 ms even if preparation finishes sooner, so the splash is
        // always visible for a moment. If Prepare threw, GetResult rethrows it here on the UI
        // thread.
        if (_core == null && _preparedCore.IsCompleted && _clock.ElapsedMilliseconds >= 1100)
        {
            string core = _preparedCore.GetAwaiter().GetResult();
            string dataRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Express Telegram");
            Directory.CreateDirectory(dataRoot);
            // The -workdir argument points the client at a per-user roaming data folder, separate
            // from the shared package under LocalApplicationData.
            _core = Process.Start(new ProcessStartInfo
            {
                FileName = core,
                Arguments = "-workdir \"" + dataRoot + "\"",
                WorkingDirectory = Path.GetDirectoryName(core),
                UseShellExecute = false
            });
            _launchClock.Start();
        }
        if (_core != null)
        {
            _core.Refresh();
            // A nonzero exit code is reported. An exit code of 0 just closes the splash without a
            // message.
            if (_core.HasExited && _core.ExitCode != 0)
            {
                _timer.Stop();
                MessageBox.Show("Telegram başlatılamadı. Hata kodu: " + _core.ExitCode, "Karavel Studyo",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The splash closes once the client has a main window. The 9 s limit on _launchClock
            // stops a client that never creates one from keeping the splash open forever.
            if (_core.HasExited || _core.MainWindowHandle != IntPtr.Zero || _launchClock.ElapsedMilliseconds > 9000)
            {
                Close();
                return;
            }
        }
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.ScaleTransform(ClientSize.Width / 480f, ClientSize.Height / 560f);
        // Before launch the bar fills over 1500 ms but stops at 90%. It only jumps to 100% once
        // the client process exists.
        float progress = _core == null ? Math.Min(0.9f, _clock.ElapsedMilliseconds / 1500f) : 1;
        Program.PaintBranding(e.Graphics, _logo, progress);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _timer.Dispose();
            _logo.Dispose();
            if (_core != null) _core.Dispose();
        }
        base.Dispose(disposing);
    }
}

static class EmbeddedPackage
{
    internal const string CoreRelativePath = "bin/ExpressTelegramCore.exe";
    internal const string GraphicsRelativePath = "bin/modules/x64/d3d/d3dcompiler_47.dll";

    /// <summary>
    /// A named mutex per bundle key makes concurrent launchers of the same bundle unpack one at a
    /// time. Different bundle versions do not block each other.
    /// </summary>
    internal static string Prepare(string packageRoot)
    {
        using (var mutex = new Mutex(false, @"Local\ExpressTelegram.Package." + BundleIdentity.Key))
        {
            try { if (!mutex.WaitOne(TimeSpan.FromMinutes(2))) throw new IOException("Uygulama dosyalarını hazırlayan diğer işlem zamanında tamamlanmadı."); }
            catch (AbandonedMutexException) { }
            try { return PrepareLocked(packageRoot); }
            finally { mutex.ReleaseMutex(); }
        }
    }

    static string PrepareLocked(string packageRoot)
    {
        Directory.CreateDirectory(packageRoot);
        // The install folder is named by bundle key, so a new bundle never overwrites another
        // version's files.
        string output = Path.Combine(packageRoot, BundleIdentity.Key);
        if (!IsReady(output))
        {
            // Files are unpacked into a unique staging folder and moved into place only after
            // their hashes verify. A half-written output folder is never used.
            string staging = Path.Combine(packageRoot, ".extract-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(staging);
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ExpressTelegramPackage.zip"))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                    archive.ExtractToDirectory(staging);
                string extracted = Path.Combine(staging, BundleIdentity.ArchiveRoot);
                if (!IsReady(extracted)) throw new InvalidDataException("Paket dosyaları doğrulanamadı.");
                // An existing output that failed the check is renamed aside, not deleted. This
                // frees the name for the move.
                if (Directory.Exists(output)) Directory.Move(output,
                    Path.Combine(packageRoot, ".damaged-" + Guid.NewGuid().ToString("N")));
                try { Directory.Move(extracted, output); }
                catch (IOException) { if (!IsReady(output)) throw; }
            }
            finally { Directory.Delete(staging, true); }
        }
        return Path.Combine(output, CoreRelativePath);
    }

    /// <summary>
    /// Only the client executable and one graphics DLL are hashed. Other files in the package are
    /// not checked.
    /// </summary>
    static bool IsReady(string directory)
    {
        return MatchesHash(Path.Combine(directory, CoreRelativePath), BundleIdentity.CoreSha256) &&
            MatchesHash(Path.Combine(directory, GraphicsRelativePath), BundleIdentity.GraphicsSha256);
    }

    static bool MatchesHash(string path, string expected)
    {
        if (!File.Exists(path)) return false;
        using (FileStream stream = File.OpenRead(path))
        using (SHA256 sha256 = SHA256.Create())
            return string.Equals(BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", ""),
                expected, StringComparison.Ordinal);
    }
}
