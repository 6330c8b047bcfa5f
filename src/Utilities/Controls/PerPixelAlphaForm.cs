/*
 * Turns a borderless form into a layered window whose whole look comes from a bitmap with
 * per-pixel alpha. SetBitmap copies the bitmap into a memory DC and hands it to
 * UpdateLayeredWindow at the form's current Location, using the bitmap's size. It then releases
 * each GDI object it created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BatteryBar.Utilities.Win32;

namespace BatteryBar.Utilities.Controls
{
    public class PerPixelAlphaForm : Form
    {
        public PerPixelAlphaForm()
        {
            FormBorderStyle = FormBorderStyle.None;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // The handle must be created with the layered style, since UpdateLayeredWindow
                // only works on layered windows.
                createParams.ExStyle |= NativeMethods.WS_EX_LAYERED;
                return createParams;
            }
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Windows holds a form to its MinimumSize; Mono does not for a borderless one.
            base.SetBoundsCore(x, y, Math.Max(width, MinimumSize.Width), Math.Max(height, MinimumSize.Height), specified);
        }

        public void SetBitmap(Bitmap bitmap)
        {
            IntPtr screenDc = NativeMethods.GetDC(IntPtr.Zero);
            IntPtr memoryDc = NativeMethods.CreateCompatibleDC(screenDc);
            // Color.FromArgb(0) is transparent black, passed as the background colour for the
            // HBITMAP.
            IntPtr hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
            // The DC's previous bitmap is kept so it can be put back before cleanup.
            IntPtr oldBitmap = NativeMethods.SelectObject(memoryDc, hBitmap);
            Point topLeft = Location, source = Point.Empty;
            Size size = bitmap.Size;
            // A constant alpha of 255 leaves opacity to each pixel's own alpha, and AC_SRC_ALPHA
            // marks the source as carrying an alpha channel.
            NativeMethods.BLENDFUNCTION blend = new NativeMethods.BLENDFUNCTION { SourceConstantAlpha = 255, AlphaFormat = NativeMethods.AC_SRC_ALPHA };
            // Also moves and resizes the window to the bitmap's size at the current Location.
            NativeMethods.UpdateLayeredWindow(Handle, screenDc, ref topLeft, ref size, memoryDc, ref source, 0, ref blend, NativeMethods.ULW_ALPHA);
            NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
            // The old bitmap is reselected before hBitmap is deleted, because a bitmap still
            // selected into a DC should not be deleted.
            NativeMethods.SelectObject(memoryDc, oldBitmap);
            NativeMethods.DeleteObject(hBitmap);
            NativeMethods.DeleteDC(memoryDc);
            // Where the system draws the window itself (under Mono), the controls paint the same bitmap.
            Invalidate(true);
        }
    }
}
