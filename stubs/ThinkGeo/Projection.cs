// Stand-in for ThinkGeo.MapSuite.Core (ThinkGeo MapSuite, not to be had): the base of a feature source's
// projection. A subclass converts single points; shapes are converted vertex by vertex.
namespace ThinkGeo.MapSuite.Core
{
    public abstract class Projection
    {
        public bool IsOpen { get; private set; }

        public void Open()
        {
            this.OpenCore();
            this.IsOpen = true;
        }

        public void Close()
        {
            this.CloseCore();
            this.IsOpen = false;
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        /// <summary>From the internal (feature) system to the external (target) system.</summary>
        public abstract Vertex ConvertToExternalProjection(double x, double y);

        /// <summary>From the external (target) system back to the internal (feature) system.</summary>
        public abstract Vertex ConvertToInternalProjection(double x, double y);

        public BaseShape ConvertToExternalProjection(BaseShape shape)
        {
            return shape.ConvertVertices(this.ConvertToExternalProjection);
        }

        public BaseShape ConvertToInternalProjection(BaseShape shape)
        {
            return shape.ConvertVertices(this.ConvertToInternalProjection);
        }
    }
}
