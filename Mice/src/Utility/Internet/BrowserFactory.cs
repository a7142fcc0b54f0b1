/*
 * Creates embedded Chromium browser controls with a dark background. The static constructor
 * initialises CEF once before the class is first used. It creates the log folder and sets a log
 * file path, although logging severity is disabled.
 */
using System.Drawing;
using System.IO;
using CefSharp;
using CefSharp.WinForms;
using Mice.Utility.IO;

namespace Mice.Utility.Internet
{
    static class BrowserFactory
    {
        static BrowserFactory()
        {

            string logPath = Path.Combine(Folders.LogPath, @"cef\");
            Folders.CreateIfMissing(logPath);
            CefSettings settings = new CefSettings();
            settings.SetOffScreenRenderingBestPerformanceArgs();
            settings.LogSeverity = LogSeverity.Disable;
            settings.LogFile = Path.Combine(logPath, "debug.log");
            Cef.Initialize(settings);
        }

        public static ChromiumWebBrowser CreateStandardBrowser(string url)
        {
            ChromiumWebBrowser browser = new ChromiumWebBrowser(url)
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackColor = System.Drawing.Color.FromArgb(45, 45, 48)
            };
            // The page background gets the same dark colour as the control.
            browser.BrowserSettings = new BrowserSettings { BackgroundColor = ColorToUInt(Color.FromArgb(45, 45, 48)) };
            return browser;
        }

        /// <summary>
        /// Packs ARGB into one 32-bit value, for example (255,45,45,48) becomes 0xFF2D2D30.
        /// </summary>
        public static uint ColorToUInt(Color color)
        {
            return (uint)((color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B << 0));
        }
    }
}
