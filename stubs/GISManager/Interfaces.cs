// Stand-in for LANNOLOR.Solutions.GISManager.Interfaces (the maker's GIS feature interfaces, not to be had):
// a feature of one geometry type that carries its geometry.
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.Solutions.GISManager.Interfaces
{
    public enum GeometryType
    {
        MultiPolygon
    }

    public interface IBaseFeature
    {
        Geometry Geometry { get; }
    }

    public class BaseFeature : IBaseFeature
    {
        /// <summary>The stand-in keeps only the geometry; type and columns are not read.</summary>
        public BaseFeature(GeometryType geometryType, string[] columnNames)
        {
        }

        public Geometry Geometry { get; } = new Geometry();
    }
}
