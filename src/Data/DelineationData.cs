/*
 * Bundles the elevation raster with the lake, direction, branch and catchment rasters, all on the
 * elevation grid. The internal constructor gives a fresh elevation raster empty companions. Saving
 * writes a tagged, versioned binary file: first the header, the geography unit and the projection,
 * then the grid geometry and elevations, then the four other rasters in a fixed order. Reading
 * consumes the fields in exactly that order and rebuilds every raster on the grid it has just
 * read.
 */
using System.IO;
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// Everything the delineation engine holds: the elevations, the lakes and flow directions of
    /// preprocessing, the branches and catchments, the geography unit and the raster projection.
    /// </summary>
    public class DelineationData
    {
        /// <summary>
        /// ReadPreprocessedDelineationData rejects any file whose leading tag or version differs
        /// from these values.
        /// </summary>
        private const string _fileTag = "LANNOLOR.PPDD";
        private const int _fileVersion = 1;

        /// <summary>How the raster's coordinates are to be read.</summary>
        public enum GeographyUnitEnum
        {
            /// <summary>
            /// The unit is saved as its int value (UTM 0, GEOGRAFICAL 1), so reordering the members
            /// would change the meaning of saved files.
            /// </summary>
            UTM,
            GEOGRAFICAL,
        }

        /// <summary>Data for an elevation raster that is not preprocessed yet.</summary>
        internal DelineationData(ElevationRaster elevationRaster)
            : this(elevationRaster, new LakeRaster(elevationRaster), new DirectionRaster(elevationRaster),
                   new BranchRaster(elevationRaster), new CatchmentRaster(elevationRaster))
        {
        }

        /// <summary>
        /// The read path uses this constructor with the rasters it has rebuilt.
        /// </summary>
        private DelineationData(ElevationRaster elevationRaster, LakeRaster lakeRaster, DirectionRaster directionRaster,
                                BranchRaster branchRaster, CatchmentRaster catchmentRaster)
        {
            this.ElevationRaster = elevationRaster;
            this.LakeRaster = lakeRaster;
            this.DirectionRaster = directionRaster;
            this.BranchRaster = branchRaster;
            this.CatchmentRaster = catchmentRaster;
            // The projection starts empty. The read path's object initializer replaces it
            // afterwards.
            this.mapProjection_SourceRaster = string.Empty;
        }

        public ElevationRaster ElevationRaster { get; }

        /// <summary>
        /// The lake and direction rasters can be swapped inside the assembly, while the other three
        /// rasters stay fixed for the object's lifetime.
        /// </summary>
        public LakeRaster LakeRaster { get; internal set; }

        public DirectionRaster DirectionRaster { get; internal set; }

        public BranchRaster BranchRaster { get; }

        public CatchmentRaster CatchmentRaster { get; }

        public GeographyUnitEnum GeographyUnit { get; set; }

        /// <summary>The projection (WKT) of the source raster; empty when none.</summary>
        public string mapProjection_SourceRaster { get; set; }

        /// <summary>Writes all the data to a .ppdd file (the engine's own binary format).</summary>
        public void SavePreprocessedDelineationData(string path)
        {
            // File.Create overwrites an existing file, and disposing the writer closes the stream.
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(_fileTag);
                writer.Write(_fileVersion);
                writer.Write((int)this.GeographyUnit);
                // A null projection is stored as an empty string.
                writer.Write(this.mapProjection_SourceRaster ?? string.Empty);

                var dem = this.ElevationRaster;
                // These fields must stay in the same order as the reads in
                // ReadPreprocessedDelineationData.
                writer.Write(dem.LowerLeftCorner.X);
                writer.Write(dem.LowerLeftCorner.Y);
                writer.Write(dem.nx);
                writer.Write(dem.ny);
                writer.Write(dem.dx);
                writer.Write(dem.dy);
                writer.Write(dem.Rotation);
                writer.Write(dem.DelVal);
                PpddArrays.Write(writer, dem.fArrar, sizeof(float));

                // The four rasters are written in the order lake, direction, branch, catchment,
                // which the read path repeats.
                this.LakeRaster.Write(writer);
                this.DirectionRaster.Write(writer);
                this.BranchRaster.Write(writer);
                this.CatchmentRaster.Write(writer);
            }
        }

        /// <summary>Reads a file written by SavePreprocessedDelineationData.</summary>
        internal static DelineationData ReadPreprocessedDelineationData(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // Because || short-circuits, the version is read only when the tag matches.
                if (reader.ReadString() != _fileTag || reader.ReadInt32() != _fileVersion)
                {
                    throw new InvalidDataException("Not a preprocessed delineation data file: " + path);
                }

                var unit = (GeographyUnitEnum)reader.ReadInt32();
                string projection = reader.ReadString();

                // C# evaluates arguments left to right, so X is read before Y, matching the write
                // order.
                var origin = new Point(reader.ReadDouble(), reader.ReadDouble());
                int nx = reader.ReadInt32();
                int ny = reader.ReadInt32();
                double dx = reader.ReadDouble();
                double dy = reader.ReadDouble();
                double rotation = reader.ReadDouble();
                float delVal = reader.ReadSingle();
                // The ElevationRaster constructor throws ArgumentException if the stored array
                // length is not nx * ny.
                var dem = new ElevationRaster(origin, nx, ny, dx, dy, rotation, delVal, PpddArrays.ReadFloats(reader));

                // All four rasters take their grid from dem, so their cell indices refer to the
                // grid just read.
                var lakeRaster = LakeRaster.Read(reader, dem);
                var directionRaster = DirectionRaster.Read(reader, dem);
                var branchRaster = BranchRaster.Read(reader, dem);
                var catchmentRaster = CatchmentRaster.Read(reader, dem);
                // The initializer runs after the constructor, so the stored unit and projection
                // replace the defaults.
                return new DelineationData(dem, lakeRaster, directionRaster, branchRaster, catchmentRaster)
                {
                    GeographyUnit = unit,
                    mapProjection_SourceRaster = projection,
                };
            }
        }
    }
}
