// Stand-in for CefSharp (the embedded Chromium browser): no page is rendered; the browser control shows the address it is given, and a click opens it in the desktop's browser.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp
{
    public enum LogSeverity { Default, Disable }

    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
        public void SetOffScreenRenderingBestPerformanceArgs() { }
    }

    public class BrowserSettings
    {
        public uint BackgroundColor { get; set; }
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings) => true;
    }

    public class FrameLoadEndEventArgs : EventArgs { }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        public ChromiumWebBrowser(string address)
        {
            Address = address;
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public string Address { get; }
        public BrowserSettings BrowserSettings { get; set; }
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        // There is no page to load: the address shows as soon as the control exists.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address, Font, ClientRectangle, Color.FromArgb(120, 170, 255),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        /// <summary>A click opens the address in the desktop's own browser, where there is one.</summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Off Windows, Mono's own shell start gives up before it runs xdg-open: hand the address to xdg-open.
            try { Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT ? new ProcessStartInfo(Address) : new ProcessStartInfo("xdg-open", "\"" + Address + "\"")); }
            catch (Exception) { }
        }
    }
}
