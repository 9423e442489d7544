/*
 * Draws a centred black caption over a standard progress bar after each paint. A Graphics object
 * tied to the window handle is created when the handle is created and disposed when it is
 * destroyed, and the hasGraphics flag lets paint messages draw the caption only while that object
 * exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    public class PreprocessProgressBar : ProgressBar
    {
        #region private fields

        private const int WM_PAINT = 0x000F;
        private Graphics g;
        private bool hasGraphics;

        #endregion private fields

        #region public properties

        public string MyText { get; set; }

        #endregion public properties

        #region private methods

        private void DrawText()
        {
            // Measuring with Width as the wrap limit yields the text box used for centring; for
            // example, a 200-wide bar and 60-wide text give an x offset of 70.
            SizeF textSize = g.MeasureString(MyText, Font, Width,
                System.Drawing.StringFormat.GenericDefault);
            g.DrawString(MyText, Font, System.Drawing.Brushes.Black,
                (Width - textSize.Width) / 2, (Height - textSize.Height) / 2);
        }

        #endregion private methods

        #region event handlers

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            g = Graphics.FromHwnd(Handle);
            hasGraphics = true;
        }

        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            base.OnHandleDestroyed(e);
            g.Dispose();
            hasGraphics = false;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base paints the bar first, so the caption drawn afterwards ends up on top of it.
            base.WndProc(ref m);

            switch (m.Msg)
            {
                case WM_PAINT:
                    if (hasGraphics)
                    {
                        DrawText();
                    }
                break;
            }
        }

        #endregion event handlers
    }
}
