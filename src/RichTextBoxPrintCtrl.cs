using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    /// <summary>
    /// A RichTextBox that can print a range of its characters onto a printer page.
    /// </summary>
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FORMATRANGE
        {
            public IntPtr hdc, hdcTarget;
            public RECT rc, rcPage;
            public int cpMin, cpMax;
        }

        private const int EM_FORMATRANGE = 0x400 + 57;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref FORMATRANGE lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Draws the characters from charFrom to charTo that fit within the page margins and
        /// returns the offset of the first character that did not fit.
        /// </summary>
        public int Print(int charFrom, int charTo, PrintPageEventArgs e)
        {
            FORMATRANGE range = new FORMATRANGE();
            range.rc = twips(e.MarginBounds);
            range.rcPage = twips(e.PageBounds);
            range.cpMin = charFrom;
            range.cpMax = charTo;
            IntPtr hdc = e.Graphics.GetHdc();
            range.hdc = hdc;
            range.hdcTarget = hdc;
            try
            {
                return SendMessage(Handle, EM_FORMATRANGE, (IntPtr)1, ref range).ToInt32();
            }
            finally
            {
                // Frees the device context that the control cached for the format run.
                SendMessage(Handle, EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
                e.Graphics.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Page bounds come in hundredths of an inch; EM_FORMATRANGE takes twips (1/1440 inch).
        /// </summary>
        private static RECT twips(Rectangle r)
        {
            return new RECT { Left = (int)(r.Left * 14.4), Top = (int)(r.Top * 14.4), Right = (int)(r.Right * 14.4), Bottom = (int)(r.Bottom * 14.4) };
        }
    }
}
