/*
 * Paints a Windows tree view through an off-screen bitmap. OnResize keeps a bitmap and its
 * Graphics the size of the control; WndProc drops background erasing and, on each paint, has the
 * native control print itself into that bitmap before copying the bitmap to the screen in one
 * step. DisposeInternal frees the bitmap pair when it is replaced and when the control is
 * disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// A tree view that paints through an off-screen bitmap, so that it does not flicker.
    /// </summary>
    [DesignerCategory("Code")]
    class BufferedTreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// Off-screen surface sized to the control, recreated whenever the size changes.
        /// </summary>
        private Bitmap internalBitmap;
        /// <summary>
        /// Graphics over internalBitmap; both the background and the native tree drawing go into it
        /// under WM_PAINT.
        /// </summary>
        private Graphics internalGraphics;
        private System.ComponentModel.IContainer components;
        
        public BufferedTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Use this to replicate the ListView's DoubleBuffered
        /// </summary>
        public void EnableDoubleBuffering()
        {
            // Set the value of the double-buffering style bits to true.
            this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer |
               System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

            // Makes the changed style bits take effect on the already created control.
            this.UpdateStyles();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeInternal();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private void DisposeInternal()
        {
            // The Graphics is released before the bitmap it was made from, and both are nulled so
            // a second call does nothing.
            if (internalGraphics != null)
            {
                internalGraphics.Dispose();
                internalGraphics = null;
            }
            if (internalBitmap != null)
            {
                internalBitmap.Dispose();
                internalBitmap = null;
            }
        }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Recreates the buffer only when missing or of another size. A zero width or height keeps
        /// the old buffer, since a Bitmap cannot have a zero dimension.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            if (internalBitmap == null ||
                internalBitmap.Width != this.Width ||
                internalBitmap.Height != this.Height)
            {
                if (this.Width != 0 && this.Height != 0)
                {
                    DisposeInternal();
                    internalBitmap = new Bitmap(this.Width, this.Height);
                    internalGraphics = Graphics.FromImage(internalBitmap);
                }
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message message)
        {
            switch (message.Msg)
            {
                // Skipping the erase keeps the screen from being cleared between frames; the
                // background is painted into the buffer under WM_PAINT instead.
                case 0x14: // WM_ERASEBKGND
                    return;
                case 0xF: // WM_PAINT
                    // Builds the buffer on the first paint if no resize has happened yet.
                    if (internalGraphics == null)
                    {
                        OnResize(EventArgs.Empty);
                    }
                    Win32.RECT clientRect = new Win32.RECT();
                    // An empty update region leaves nothing to draw, so the message goes on to the
                    // base handler.
                    if (Win32.GetUpdateRect(message.HWnd, ref clientRect, false) != 0)
                    {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        // BeginPaint validates the update region; the finally block makes sure
                        // EndPaint runs even if drawing throws.
                        IntPtr paintDc = Win32.BeginPaint(message.HWnd, ref ps);
                        try
                        {
                            using (Graphics realGraphics = Graphics.FromHdc(paintDc))
                            {
                                // These arguments target the buffer, so OnPaintBackground fills
                                // the update rectangle there instead of on screen.
                                PaintEventArgs e = new PaintEventArgs(internalGraphics, Rectangle.FromLTRB(
                                    clientRect.left, clientRect.top, clientRect.right, clientRect.bottom));
                                OnPaintBackground(e);
                                IntPtr internalDc = internalGraphics.GetHdc();
                                try
                                {
                                    // WM_PRINTCLIENT sent through DefWndProc makes the native tree
                                    // draw its client area into the buffer's device context.
                                    Message m = Message.Create(Handle, 0x318 /* WM_PRINTCLIENT */, internalDc, IntPtr.Zero);
                                    DefWndProc(ref m);
                                }
                                finally
                                {
                                    internalGraphics.ReleaseHdc(internalDc);
                                }
                                // The whole buffer is copied at once, so a half-drawn tree never
                                // reaches the screen.
                                realGraphics.DrawImage(internalBitmap, 0, 0);
                            }
                        }
                        finally
                        {
                            Win32.EndPaint(message.HWnd, ref ps);
                        }
                        // Returning here keeps base.WndProc from painting the control a second
                        // time.
                        return;
                    }
                    break;
            }
            base.WndProc(ref message);
        }
    }
}
