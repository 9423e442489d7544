/*
 * Tests reading elevation rasters (DEMs) from dfs2 files and ESRI ASCII grids through
 * Dfs2FileRasterElevationFactory and EsriRasterASCII_DEMFactory. Each test writes its input to a
 * fresh temporary file, either with the TestData helpers, a hand-built dfs2, or raw text lines. It
 * then checks the cell array, the header values and the success flags. The tests cover a round
 * trip, unit conversion and the corner geometry. They also check that files are released, that row
 * order and NODATA defaults are right, and that bad input is reported as failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.EUM;
using LANNOLOR.MHydro.CatchmentDelineation.GUI;
using Xunit;
using T = CatchmentDelineation.Tests.TestData;

namespace CatchmentDelineation.Tests
{
    public class ReaderTests
    {
        internal const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";

        /// <summary>
        /// Projected WKT built on the Wgs84 string, with central meridian 9, scale 0.9996 and false
        /// easting 500000, so longitude 9 on the equator maps to the point (500000, 0).
        /// </summary>
        internal const string Utm32 = "PROJCS[\"WGS 84 / UTM zone 32N\"," + Wgs84 + ",PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],"
            + "PARAMETER[\"central_meridian\",9],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";

        /// <summary>
        /// Writes each argument as one line of a new temporary .asc file and returns its path, for
        /// hand-made grids and malformed headers.
        /// </summary>
        private static string WriteLines(params string[] lines)
        {
            var path = T.TempFile(".asc");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void Dfs2WrittenReadsBackThroughOpenAndGetRasterInfo()
        {
            var z = T.Valleys();
            var path = T.TempFile(".dfs2");
            // A clone is passed so that z stays the expected array, whatever the writer does with
            // the one it is given.
            Dfs2FileRasterElevationFactory.WriteDfs2File(path, T.Nx, T.Ny, 10, 5, T.Xll, T.Yll, "NON-UTM", 30, T.DelVal, "Elevation", (float[])z.Clone());
            var dem = Dfs2FileRasterElevationFactory.OpenDfs2File(path, 1, out bool opened);
            Assert.True(opened);
            // The rotation is written as 30 but read back as -30; the other header values come
            // back unchanged.
            Assert.Equal(new[] { T.Nx, T.Ny, 10, 5, T.Xll, T.Yll, -30 }, new[] { dem.nx, dem.ny, dem.dx, dem.dy, dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y, dem.Rotation });
            Assert.Equal(z, dem.fArrar);
            Assert.Equal(T.DelVal, dem.DelVal);
            // Reads only the header of the same file and must agree with OpenDfs2File, plus the
            // projection string.
            Dfs2FileRasterElevationFactory.GetRasterInfo(path, 1, out int nx, out int ny, out double dx, out double dy, out double x, out double y, out double rotation, out string projection, out bool read);
            Assert.True(read);
            Assert.Equal(new[] { T.Nx, T.Ny, 10, 5, T.Xll, T.Yll, -30 }, new[] { nx, ny, dx, dy, x, y, rotation });
            Assert.Equal("NON-UTM", projection);
        }

        [Fact]
        public void Dfs2InFeetConvertsElevationsButKeepsDeleteValues()
        {
            var path = T.TempFile(".dfs2");
            var factory = new DfsFactory();
            var builder = Dfs2Builder.Create("title", "test", 1);
            builder.SetGeographicalProjection(factory.CreateProjectionGeoOrigin("NON-UTM", 0, 0, 0));
            // A 2 x 1 grid of 1 m cells, holding just one real value and one delete value.
            builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUmeter, 2, 0, 1, 1, 0, 1));
            builder.DeleteValueFloat = T.DelVal;
            builder.AddDynamicItem("Elevation", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUfeet), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.CreateFile(path);
            var file = builder.GetFile();
            file.WriteItemTimeStepNext(0, new[] { 10f, T.DelVal });
            file.Close();
            var dem = Dfs2FileRasterElevationFactory.OpenDfs2File(path, 1, out bool opened);
            Assert.True(opened);
            // 10 feet times 0.3048 gives 3.048 m, while the delete value is not scaled.
            Assert.Equal(new[] { 3.048f, T.DelVal }, dem.fArrar);
        }

        [Fact]
        public void EsriGridIsClosedAfterReading()
        {
            var path = T.WriteAsc(T.Valleys(), T.Nx, T.Ny);
            EsriRasterASCII_DEMFactory.GetRasterInfo(path, out _, out _, out _, out _, out _, out _);
            EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(path, out _);
            // Overwriting the file fails on an open handle, so this line throwing would mean a
            // reader left the grid open.
            File.WriteAllText(path, "");
        }

        [Fact]
        public void LowerLeftCornerIsHalfACellBesideTheUtmOrigin()
        {
            // The origin (9, 0) projects to (500000, 0). Half of the 10 by 20 cell is then
            // subtracted, giving 500000 - 5 = 499995 and 0 - 10 = -10.
            Dfs2FileRasterElevationFactory.GetLowerLeftCorner(10, 20, Utm32, 9, 0, 0, out double x, out double y, out double rotation);
            Assert.Equal(499995, x, 6);
            Assert.Equal(-10, y, 6);
            Assert.Equal(0, rotation, 6);
            // With an empty projection the origin is returned as given and only the rotation's
            // sign is flipped, 12 to -12.
            Dfs2FileRasterElevationFactory.GetLowerLeftCorner(10, 20, "", 9, 1, 12, out x, out y, out rotation);
            Assert.Equal(new[] { 9.0, 1, -12 }, new[] { x, y, rotation });
        }

        [Fact]
        public void EsriGridReadsBottomRowFirstWithItsHeader()
        {
            var path = T.WriteAsc(T.Valleys(), T.Nx, T.Ny);
            var dem = EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(path, out bool read);
            Assert.True(read);
            // WriteAsc writes the top row first, so equality with index i + j * Nx shows that row
            // j = 0 of the array is the bottom line of the text.
            Assert.Equal(T.Valleys(), dem.fArrar);
            Assert.Equal(new[] { T.Nx, T.Ny, T.Cell, T.Cell, T.Xll, T.Yll }, new[] { dem.nx, dem.ny, dem.dx, dem.dy, dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y });
            EsriRasterASCII_DEMFactory.GetRasterInfo(path, out int nx, out int ny, out double cell, out double x, out double y, out bool info);
            Assert.True(info);
            Assert.Equal(new[] { T.Nx, T.Ny, T.Cell, T.Xll, T.Yll }, new[] { nx, ny, cell, x, y });
            using (var reader = new StreamReader(path))
            {
                EsriRasterASCII_DEMFactory.ReadHeader(reader, out nx, out ny, out cell, out x, out y, out bool header);
                Assert.True(header);
                // ReadHeader consumes exactly the five lines up to cellsize and leaves the
                // NODATA_value line unread.
                Assert.StartsWith("NODATA_value", reader.ReadLine());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EsriGridOfFiveColumnsByFourRowsReadsWithOrWithoutNodata(bool nodata)
        {
            var header = new[] { "ncols 5", "nrows 4", "xllcorner 0", "yllcorner 0", "cellsize 1" }.Concat(nodata ? new[] { "NODATA_value 7" } : new string[0]);
            // Text line r holds 5r to 5r + 4, so the top line is 0..4 and the bottom line is
            // 15..19.
            var rows = Enumerable.Range(0, 4).Select(r => string.Join(" ", Enumerable.Range(5 * r, 5)));
            var dem = EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(WriteLines(header.Concat(rows).ToArray()), out bool read);
            Assert.True(read);
            // Without a NODATA_value line the delete value defaults to -9999.
            Assert.Equal(nodata ? 7f : -9999f, dem.DelVal);
            // The bottom text line fills indices 0..4 with 15..19. Index 5 begins the line above,
            // which starts with 10.
            Assert.Equal(new[] { 15f, 16, 17, 18, 19, 10 }, dem.fArrar.Take(6));
            // The last index is the end of the top line, value 4.
            Assert.Equal(4f, dem.fArrar[19]);
        }

        [Fact]
        public void BadFilesHeadersAndItemsReportFailure()
        {
            var dfs2 = T.WriteDfs2(T.Valleys());
            // A new temporary name that is never written, so it names a missing file.
            var missing = T.TempFile(".dfs2");
            // The file has one item, so item 2 does not exist.
            Dfs2FileRasterElevationFactory.OpenDfs2File(dfs2, 2, out bool opened);
            Assert.False(opened);
            Dfs2FileRasterElevationFactory.GetRasterInfo(dfs2, 2, out _, out _, out _, out _, out _, out _, out _, out _, out bool badItem);
            Assert.False(badItem);
            Dfs2FileRasterElevationFactory.GetRasterInfo(missing, 1, out _, out _, out _, out _, out _, out _, out _, out _, out bool noFile);
            Assert.False(noFile);
            EsriRasterASCII_DEMFactory.GetRasterInfo(missing, out _, out _, out _, out _, out _, out bool noAsc);
            Assert.False(noAsc);
            using (var reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("ncols x\nnrows 2\n"))))
            {
                // "x" is not a number, so the header read fails.
                EsriRasterASCII_DEMFactory.ReadHeader(reader, out _, out _, out _, out _, out _, out bool header);
                Assert.False(header);
            }

            // A failed header makes the full read return null as well as a false flag.
            Assert.Null(EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(WriteLines("ncols x", "nrows 2", "xllcorner 0", "yllcorner 0", "cellsize 1", "1 2"), out bool badHeader));
            Assert.False(badHeader);

            var shortGrid = WriteLines("ncols 2", "nrows 2", "xllcorner 0", "yllcorner 0", "cellsize 1", "1 2", "3");
            // Two by two cells need four values but only three are given. Assert.Throws requires
            // exactly Exception, not a subclass.
            Assert.Equal("Invalid number of pixels found.", Assert.Throws<Exception>(() => EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(shortGrid, out _)).Message);
        }
    }
}
