// Stand-in for LANNOLOR.Generic.MikeZero.DFS (the maker's dfs file library, not to be had): the parts of a dfs
// file header, and opening a dfs2 file written in the stand-in's own binary format (see Dfs2File).
using System;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.EUM;

namespace LANNOLOR.Generic.MikeZero.DFS
{
    public enum SpaceAxisType
    {
        EqD2 = 5
    }

    public enum DfsSimpleType
    {
        Float = 1
    }

    public enum DataValueType
    {
        Instantaneous = 0
    }

    /// <summary>The spatial axis of a dfs file.</summary>
    public interface IDfsSpatialAxis
    {
        SpaceAxisType AxisType { get; }

        eumUnit AxisUnit { get; }
    }

    /// <summary>An equidistant 2D axis: nx by ny cells of dx by dy from (x0, y0).</summary>
    public interface IDfsAxisEqD2 : IDfsSpatialAxis
    {
        int XCount { get; }

        int YCount { get; }

        double Dx { get; }

        double Dy { get; }
    }

    internal class DfsAxisEqD2 : IDfsAxisEqD2
    {
        public DfsAxisEqD2(eumUnit axisUnit, int xCount, double x0, double dx, int yCount, double y0, double dy)
        {
            this.AxisUnit = axisUnit;
            this.XCount = xCount;
            this.X0 = x0;
            this.Dx = dx;
            this.YCount = yCount;
            this.Y0 = y0;
            this.Dy = dy;
        }

        public SpaceAxisType AxisType
        {
            get { return SpaceAxisType.EqD2; }
        }

        public eumUnit AxisUnit { get; }

        public int XCount { get; }

        public int YCount { get; }

        public double X0 { get; }

        public double Y0 { get; }

        public double Dx { get; }

        public double Dy { get; }
    }

    /// <summary>
    /// The file's coordinate system (WKT, or "NON-UTM") and the grid origin in longitude/latitude
    /// with the orientation of the grid's y-axis in degrees clockwise from true north.
    /// </summary>
    public class DfsProjection
    {
        internal DfsProjection(string wktString, double longitude, double latitude, double orientation)
        {
            this.WKTString = wktString;
            this.Longitude = longitude;
            this.Latitude = latitude;
            this.Orientation = orientation;
        }

        public string WKTString { get; }

        public double Longitude { get; }

        public double Latitude { get; }

        public double Orientation { get; }
    }

    /// <summary>An equidistant calendar time axis. The stand-in's files do not store it.</summary>
    public class DfsTemporalAxis
    {
        internal DfsTemporalAxis()
        {
        }
    }

    /// <summary>File-wide header values.</summary>
    public class DfsFileInfo
    {
        internal DfsFileInfo(DfsProjection projection, float deleteValueFloat)
        {
            this.Projection = projection;
            this.DeleteValueFloat = deleteValueFloat;
        }

        public DfsProjection Projection { get; }

        public float DeleteValueFloat { get; }
    }

    /// <summary>A dynamic item: its name and quantity.</summary>
    public class DfsDynamicItemInfo
    {
        internal DfsDynamicItemInfo(string name, eumQuantity quantity)
        {
            this.Name = name;
            this.Quantity = quantity;
        }

        public string Name { get; }

        public eumQuantity Quantity { get; }
    }

    /// <summary>The values of one item at one time step; Data is a float[].</summary>
    public class DfsItemData
    {
        internal DfsItemData(float[] data)
        {
            this.Data = data;
        }

        public object Data { get; }
    }

    /// <summary>Makes the header parts a Dfs2Builder takes.</summary>
    public class DfsFactory
    {
        public DfsProjection CreateProjectionGeoOrigin(string wktString, double longitude, double latitude, double orientation)
        {
            return new DfsProjection(wktString, longitude, latitude, orientation);
        }

        public DfsTemporalAxis CreateTemporalEqCalendarAxis(eumUnit timeUnit, DateTime startDateTime, int startTimeOffset, int timeStep)
        {
            return new DfsTemporalAxis();
        }

        public IDfsAxisEqD2 CreateAxisEqD2(eumUnit axisUnit, int xCount, double x0, double dx, int yCount, double y0, double dy)
        {
            return new DfsAxisEqD2(axisUnit, xCount, x0, dx, yCount, y0, dy);
        }
    }

    public static class DfsFileFactory
    {
        /// <summary>Reads the header of a dfs2 file; throws when the file is not one.</summary>
        public static Dfs2File Dfs2FileOpen(string fileName)
        {
            return Dfs2File.Open(fileName);
        }
    }
}
