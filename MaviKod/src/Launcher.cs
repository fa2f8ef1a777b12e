/*
 * Either writes the branding artwork to a PNG file when started with "--render-branding <path>",
 * or checks that the core executable exists in the bin folder beside the launcher and opens a
 * splash window that starts it. PaintBranding draws in a fixed 480x560 coordinate space, which
 * both the PNG export and the splash use. The splash's timer starts the core once, then closes the
 * splash when the core exits, shows a main window or runs past 9000 ms.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;

internal static class Program
{
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();

    [STAThread]
    private static int Main(string[] args)
    {
        // Called before any window is created, because DPI awareness must be set before the
        // process creates windows.
        SetProcessDPIAware();
        // Exceptions on the UI thread then propagate out of Application.Run into the catch below
        // instead of reaching the default thread-exception dialog.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        try
        {
            // Only exactly two arguments with this flag first select export; any other arguments
            // fall through to the normal launch.
            if (args.Length == 2 && args[0] == "--render-branding")
            {
                // The bitmap matches PaintBranding's 480x560 layout, and progress 1.0 draws the
                // full bar.
                using (Bitmap logo = LoadLogo()) using (Bitmap bitmap = new Bitmap(480, 560))
                using (Graphics graphics = Graphics.FromImage(bitmap)) { PaintBranding(graphics, logo, 1.0f); bitmap.Save(Path.GetFullPath(args[1]), ImageFormat.Png); }
                return 0;
            }
            // Resolved from the launcher's base directory, so the current working directory does
            // not matter.
            string corePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "ExpressTelegramCore.exe");
            if (!File.Exists(corePath)) { MessageBox.Show("Uygulama dosyaları eksik. ZIP dosyasının tamamını bir klasöre çıkarıp tekrar açın.", "Mavi Kod", MessageBoxButtons.OK, MessageBoxIcon.Information); return 1; }
            Application.Run(new SplashWindow(corePath)); return 0;
        }
        catch (Exception error) { MessageBox.Show("Uygulama başlatılamadı.\n\n" + error.Message, "Mavi Kod", MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
    }
    internal static Bitmap LoadLogo()
    {
        // Image.FromStream needs its stream open for the image's lifetime, so the image is copied
        // into a new Bitmap that outlives both usings and belongs to the caller.
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ExpressLogo.png"))
        using (Image image = Image.FromStream(stream)) return new Bitmap(image);
    }
    internal static void PaintBranding(Graphics graphics, Image logo, float progress)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias; graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.Clear(Color.FromArgb(7, 10, 20));
        using (LinearGradientBrush background = new LinearGradientBrush(new Point(0, 0), new Point(480, 560), Color.FromArgb(9, 25, 35), Color.FromArgb(22, 9, 36))) graphics.FillRectangle(background, 0, 0, 480, 560);
        graphics.DrawImage(logo, new Rectangle(70, 24, 340, 340));
        using (Font title = new Font("Bahnschrift", 31, FontStyle.Bold, GraphicsUnit.Pixel))
        using (Font caption = new Font("Segoe UI", 11, FontStyle.Regular, GraphicsUnit.Pixel))
        using (Font tagline = new Font("Segoe UI", 12, FontStyle.Regular, GraphicsUnit.Pixel))
        using (StringFormat centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
        using (LinearGradientBrush titleBrush = new LinearGradientBrush(new Point(80, 400), new Point(400, 400), Color.FromArgb(153, 255, 255), Color.FromArgb(255, 168, 249)))
        using (SolidBrush muted = new SolidBrush(Color.FromArgb(170, 187, 210))) using (SolidBrush cyan = new SolidBrush(Color.FromArgb(64, 226, 234)))
        {
            graphics.DrawString("Mavi Kod", title, titleBrush, new RectangleF(24, 382, 432, 56), centered);
            graphics.DrawString("T E L E G R A M   •   W I N D O W S", caption, muted, new RectangleF(24, 440, 432, 28), centered);
            graphics.DrawString("Mesajlarınız, tek bir yerde.", tagline, muted, new RectangleF(24, 478, 432, 24), centered);
            // Progress is clamped to 0.05–1, so the bar spans 14.6 to 292 px; progress 0.5 gives
            // 146 px.
            graphics.FillRectangle(cyan, 94, 526, 292 * Math.Max(.05f, Math.Min(progress, 1)), 2);
        }
    }
}

internal sealed class SplashWindow : Form
{
    private readonly Bitmap _logo;
    private readonly Stopwatch _clock;
    private readonly Timer _timer;
    private readonly string _corePath;
    /// <summary>
    /// Stays null until the core is started, which also stops it being started twice.
    /// </summary>
    private Process _core;
    internal SplashWindow(string corePath)
    {
        _logo = Program.LoadLogo(); _clock = Stopwatch.StartNew(); _timer = new Timer { Interval = 16 }; _corePath = corePath;
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi; FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(480, 560); Text = "Mavi Kod"; ShowInTaskbar = false; DoubleBuffered = true;
        // The clock already runs from construction, but ticks begin only once the form is shown.
        _timer.Tick += OnTick; Shown += delegate { _timer.Start(); };
    }
    private void OnTick(object sender, EventArgs e)
    {
        // The core starts on the first tick at or after 1100 ms.
        if (_clock.ElapsedMilliseconds >= 1100 && _core == null)
        {
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Express Telegram");
            Directory.CreateDirectory(dataDir);
            // The data folder is quoted so paths with spaces stay one argument.
            _core = Process.Start(new ProcessStartInfo { FileName = _corePath, Arguments = "-workdir \"" + dataDir + "\"", WorkingDirectory = Path.GetDirectoryName(_corePath), UseShellExecute = false });
        }

        if (_core != null)
        {
            // Refresh is needed because Process caches values such as MainWindowHandle.
            _core.Refresh();
            if (_core.HasExited && _core.ExitCode != 0)
            {
                // Stopped first so no tick runs while the modal message box is open.
                _timer.Stop();
                MessageBox.Show("Telegram başlatılamadı. Hata kodu: " + _core.ExitCode, "Mavi Kod", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Closing ends Application.Run and Main returns 0; the core process keeps running on
            // its own.
            if (_core.HasExited || _core.MainWindowHandle != IntPtr.Zero || _clock.ElapsedMilliseconds > 9000) { Close(); return; }
        }
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Scales the fixed 480x560 drawing to the actual client size.
        e.Graphics.ScaleTransform(ClientSize.Width / 480f, ClientSize.Height / 560f);
        // The bar fills at 1500 ms.
        Program.PaintBranding(e.Graphics, _logo, _clock.ElapsedMilliseconds / 1500f);
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing _core releases only the handle; it does not end the process.
        if (disposing) { _timer.Dispose(); _logo.Dispose(); if (_core != null) _core.Dispose(); }
        base.Dispose(disposing);
    }
}
