// Stand-in for ThinkGeo.MapSuite.Core / DesktopEdition (ThinkGeo MapSuite, not to be had): the base of
// everything WinformsMap draws, in overlay order.
using System.Drawing;
using System.Threading;

namespace ThinkGeo.MapSuite.DesktopEdition
{
    public abstract class Overlay
    {
        protected Overlay()
        {
            this.Lock = new OverlayLock();
        }

        /// <summary>Taken for writing while the overlay's data change; the map holds it while drawing the overlay.</summary>
        public OverlayLock Lock { get; }

        /// <summary>The unit of the map drawing the overlay (set by the map before each Draw).</summary>
        internal ThinkGeo.MapSuite.Core.GeographyUnit MapUnit { get; set; }

        /// <summary>
        /// Draws the overlay onto the map canvas. extent is the world rectangle shown on a canvas of
        /// width x height pixels: screen x = (x - extent.UpperLeftPoint.X) * width / extent.Width,
        /// screen y = (extent.UpperLeftPoint.Y - y) * height / extent.Height.
        /// </summary>
        public virtual void Draw(Graphics graphics, ThinkGeo.MapSuite.Core.RectangleShape extent, int width, int height)
        {
        }
    }

    /// <summary>
    /// The lock of an overlay: a (re-entrant) monitor taken by writers and by the map while it draws the overlay,
    /// and the IsDirty flag, which the map clears after drawing.
    /// </summary>
    public class OverlayLock
    {
        private readonly object _sync = new object();

        public bool IsDirty { get; set; }

        public void EnterWriteLock()
        {
            Monitor.Enter(this._sync);
        }

        public void ExitWriteLock()
        {
            Monitor.Exit(this._sync);
        }
    }
}
