/*
 * Tests the delineation engine mostly through CatchmentDelineationManager prepared from small
 * in-memory grids: the valley grid, radial cones and a seeded random field. Helpers walk the
 * DirectionRaster by hand with the Sx/Sy step tables, so upstream cell counts are found apart from
 * the engine and compared with catchment sizes and polygon areas (10 m cells, 100 m² each). Other
 * tests cover branch editing, lakes, cropping and resampling, rotated grids, the ppdd round trip
 * and progress events, and two tests go through the dialog to check dfs2 output and working-area
 * reprojection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.MHydro.CatchmentDelineation.Engine;
using LANNOLOR.MHydro.CatchmentDelineation.GUI;
using ThinkGeo.MapSuite.Core;
using Xunit;
using GPoint = LANNOLOR.Solutions.GISManager.Common.Point;
using T = CatchmentDelineation.Tests.TestData;

namespace CatchmentDelineation.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Direction code d steps by (Sx[d], Sy[d]): 0 is +x, 2 is +y, 4 is -x and 6 is -y, with
        /// diagonals between; codes of 8 or more have no step.
        /// </summary>
        private static readonly int[] Sx = { 1, 1, 0, -1, -1, -1, 0, 1 };
        private static readonly int[] Sy = { 0, 1, 1, 1, 0, -1, -1, -1 };

        /// <summary>
        /// Builds an unrotated grid with the shared corner, square cells of T.Cell and T.DelVal as
        /// the undefined value.
        /// </summary>
        private static ElevationRaster Dem(float[] z, int nx, int ny) => new ElevationRaster(new GPoint(T.Xll, T.Yll), nx, ny, T.Cell, T.Cell, 0, T.DelVal, z);

        private static CatchmentDelineationManager Prepare(float[] z, int nx, int ny, bool asLakes = true)
        {
            var m = new CatchmentDelineationManager();
            m.PrepareForDelineation(Dem(z, nx, ny), asLakes);
            return m;
        }

        private static CatchmentDelineationManager Valleys() => Prepare(T.Valleys(), T.Nx, T.Ny);

        /// <summary>z = sign * distance from the centre cell.</summary>
        private static float[] Radial(int n, float sign) => Enumerable.Range(0, n * n)
            .Select(k => sign * (float)Math.Sqrt(Math.Pow(k % n - n / 2, 2) + Math.Pow(k / n - n / 2, 2))).ToArray();

        private static PointShape At(int i, int j) => new PointShape(T.X(i), T.Y(j));

        private static LineShape Line(int i, int j0, int j1)
        {
            var line = new LineShape();
            line.Vertices.Add(new Vertex(T.X(i), T.Y(j0)));
            line.Vertices.Add(new Vertex(T.X(i), T.Y(j1)));
            return line;
        }

        /// <summary>
        /// Y of the last vertex of a trace from cell (i, j), that is, where the trace stopped.
        /// </summary>
        private static double EndY(CatchmentDelineationManager m, int i, int j) => m.TraceBranchShapeFromUpstreamPoint(At(i, j)).Vertices.Last().Y;

        /// <summary>The positions along the flow directions from (i, j); the last is off the grid or has none.</summary>
        private static List<int[]> Path(DirectionRaster d, int i, int j)
        {
            var path = new List<int[]> { new[] { i, j } };
            // The step cap of nx*ny ends the walk if directions form a loop, so a path never has
            // more than nx*ny + 1 positions, which the random-field test asserts.
            for (int k = 0, dir; k <= d.nx * d.ny && (dir = (int)d.GetDirection(i, j)) < 8; k++)
            {
                path.Add(new[] { i += Sx[dir], j += Sy[dir] });
            }

            return path;
        }

        /// <summary>
        /// Counts the cells whose own path passes through (ti, tj), including that cell, so this is
        /// the size of the full upstream area.
        /// </summary>
        private static int Upstream(DirectionRaster d, int ti, int tj) =>
            Enumerable.Range(0, d.nx * d.ny).Count(k => Path(d, k % d.nx, k / d.nx).Any(p => p[0] == ti && p[1] == tj));

        private static int Count(CatchmentDelineationManager m, int i, int j)
        {
            var c = m.DelineationData.CatchmentRaster;
            int number = c.GetCatchmentNumber(i, j);
            // A zero catchment number means the cell is in no catchment, so the count would be
            // meaningless.
            Assert.NotEqual(0, number);
            return Enumerable.Range(0, c.nx * c.ny).Count(k => c.GetCatchmentNumber(k % c.nx, k / c.nx) == number);
        }

        /// <summary>
        /// Area via NetTopologySuite; with 10 m cells a catchment of k cells has area 100k.
        /// </summary>
        private static double Area(BaseShape shape) => new NetTopologySuite.IO.WKBReader().Read(shape.GetWellKnownBinary()).Area;

        [Fact]
        public void FormWritesPreprocessedDataAsEightDfs2Items()
        {
            using (var driver = new FormDriver())
            {
                driver.ChooseDem(DelineateForm.RasterFormat.rasterFormatType.esriACSII, T.WriteAsc(T.Valleys(), T.Nx, T.Ny));
                driver.Preprocess();
                driver.Manager.AddNewBranchFromUpstreamPoint(At(5, 12), "b", out _);
                var path = T.TempFile(".dfs2");
                driver.Form.WritePreprocessedDelineationDataInDfs2Format(path);
                var file = DfsFileFactory.Dfs2FileOpen(path);
                Func<int, float[]> item = k => (float[])file.ReadItemTimeStep(k, 0).Data;
                Assert.Equal(8, file.ItemInfo.Count);
                Assert.Equal(T.Valleys(), item(1));
                // Item 2 holds lake levels: 120 at the pit cell and the undefined value outside
                // lakes.
                Assert.Equal(new[] { 120f, T.DelVal }, new[] { item(2)[10 + 9 * T.Nx], item(2)[5 + 5 * T.Nx] });
                // Item 3 is 1 at exactly two cells; (12, 7) is the pit's outlet in the lake test.
                Assert.Equal(new[] { 12 + 7 * T.Nx, 15 + 9 * T.Nx }, Enumerable.Range(0, T.Nx * T.Ny).Where(k => item(3)[k] == 1));
                // Items 4 and 5 are the x and y components of flow: (0, -1) at (5, 5) and (0.7,
                // -0.7) diagonally beside it.
                Assert.Equal(new[] { 0f, -1f, 0.7f, -0.7f }, new[] { item(4)[5 + 5 * T.Nx], item(5)[5 + 5 * T.Nx], item(4)[4 + 5 * T.Nx], item(5)[4 + 5 * T.Nx] });
                // The branch traced from row 12 to row 0 covers 13 cells.
                Assert.Equal(13, item(6).Count(v => v == 1));
            }
        }

        [Fact]
        public void WorkingAreaInFeatureCoordinatesIsReprojectedToTheRaster()
        {
            var path = T.TempFile(".dfs2");
            Dfs2FileRasterElevationFactory.WriteDfs2File(path, T.Nx, T.Ny, T.Cell, T.Cell, 9, 0, ReaderTests.Utm32, 0, T.DelVal, "Elevation", T.Valleys());
            using (var driver = new FormDriver())
            {
                driver.ChooseDem(DelineateForm.RasterFormat.rasterFormatType.dfs2, path);
                driver.Form.MapProjection_Feature = ReaderTests.Wgs84;
                // The reprojection exists only once the projection controls have been set from the
                // raster's projection.
                Assert.Null(driver.Form.GetReprojection_FeatureToRaster());
                driver.Form.SetProjectionControls();
                var prj = driver.Form.GetReprojection_FeatureToRaster();
                prj.Open();
                var origin = prj.ConvertToExternalProjection(9, 0);
                Assert.Equal(500000, origin.X, 3);
                Assert.Equal(0, origin.Y, 3);
                // The grid's lower-left corner is (499995, -5), half a cell from the origin, so
                // the corners are 2.5 and 9.5 cells across and 3.5 and 8.5 up; floor gives 9 - 2 =
                // 7 by 8 - 3 = 5.
                var ll = prj.ConvertToInternalProjection(499995 + 25, -5 + 35);
                var ur = prj.ConvertToInternalProjection(499995 + 95, -5 + 85);
                driver.Form.SetWorkingArea(ll.X, ll.Y, ur.X, ur.Y);
                driver.Get<RadioButton>("radioButton_LoadPixelInWorkArea").Checked = true;
                Assert.Equal("(7,5)", driver.Get<Label>("label_Raster_Cropped_Dimen").Text);
            }
        }

        [Fact]
        public void TraceJoinsABranchAndReachesTheBorderOnceTheBranchIsRemoved()
        {
            var m = Valleys();
            Assert.True(m.AddNewBranchFromUpstreamPoint(At(5, 6), "b1", out LineShape b1));
            Assert.Equal(7, b1.Vertices.Count);
            var joined = m.TraceBranchShapeFromUpstreamPoint(At(5, 12));
            // With b1 covering rows 6 to 0, a trace from row 12 stops where it meets b1, giving
            // the seven rows 12 down to 6.
            Assert.Equal(Enumerable.Range(6, 7).Reverse().Select(T.Y), joined.Vertices.Select(v => v.Y));
            Assert.All(joined.Vertices, v => Assert.Equal(T.X(5), v.X, 9));
            m.RemoveBranch("b1");
            Assert.Equal(Enumerable.Range(0, 13).Reverse().Select(T.Y), m.TraceBranchShapeFromUpstreamPoint(At(5, 12)).Vertices.Select(v => v.Y));
        }

        [Fact]
        public void ChangedMergedAndCutBranchesStopLaterTraces()
        {
            var m = Valleys();
            m.AddNewBranchFromUpstreamPoint(At(5, 6), "b1", out _);
            m.AddNewBranchFromShape(Line(14, 8, 0), "b2");
            // b2 occupies column 14 from row 8, so a trace from row 12 there stops at row 8.
            Assert.Equal(T.Y(8), EndY(m, 14, 12));
            m.ChangeBranchGeometry("b1", Line(5, 3, 0));
            Assert.Equal(T.Y(3), EndY(m, 5, 12));
            // The merged line lies in column 5 only, so column 14 no longer holds branch cells and
            // its trace runs to row 0.
            m.MergeBranches("b1", "b2", Line(5, 2, 0));
            Assert.Equal(T.Y(0), EndY(m, 14, 12));
            Assert.Equal(T.Y(2), EndY(m, 5, 12));
            // The cut keeps rows 9 to 8 and 1 to 0; a trace from row 12 stops at 9, and one from
            // row 7 falls through the gap to row 1.
            m.CutBranch("b1", "c1", "c2", Line(5, 9, 8), Line(5, 1, 0));
            Assert.Equal(T.Y(9), EndY(m, 5, 12));
            Assert.Equal(T.Y(1), EndY(m, 5, 7));
        }

        [Fact]
        public void CutPartsInFeatureCoordinatesAreReprojectedToTheGrid()
        {
            var m = Valleys();
            m.DelineationData.mapProjection_SourceRaster = ReaderTests.Utm32;
            var path = T.TempFile(".ppdd");
            m.DelineationData.SavePreprocessedDelineationData(path);
            var r = new CatchmentDelineationManager { FeatureProjection = ReaderTests.Wgs84 };
            r.OpenPreprocessedDelineationFile(path);
            var toFeature = new LANNOLOR.MapSuite.Core.PrjProjection(ReaderTests.Utm32, ReaderTests.Wgs84);
            // The branch lines are given in longitude and latitude, as the dialog would pass them,
            // so the manager must convert them back to grid cells.
            Func<int, int, int, LineShape> line = (i, j0, j1) => (LineShape)toFeature.ConvertToExternalProjection(Line(i, j0, j1));
            r.AddNewBranchFromShape(line(5, 6, 0), "b1");
            r.CutBranch("b1", "c1", "c2", line(5, 9, 8), line(5, 1, 0));
            var branches = r.DelineationData.BranchRaster;
            // Cells of both cut parts stay branch cells, while row 4, between them, is cleared.
            Assert.Equal(new[] { true, true, false, true }, new[] { 9, 8, 4, 1 }.Select(j => branches.IsBranchPixel(5, j)));
        }

        [Fact]
        public void TracingStopsBesideAnUndefinedCellAndRefusesBadStarts()
        {
            var z = Radial(5, 1);
            // Index 12 is the centre cell (2, 2) of the 5 by 5 pit, made undefined with lakes not
            // assumed.
            z[12] = T.DelVal;
            var m = Prepare(z, 5, 5, false);
            // The trace from the top edge stops at (2, 3), beside the undefined centre.
            Assert.Equal(new[] { T.Y(4), T.Y(3) }, m.TraceBranchShapeFromUpstreamPoint(At(2, 4)).Vertices.Select(v => v.Y));
            // Starting on the undefined cell or outside the grid yields no shape.
            Assert.Null(m.TraceBranchShapeFromUpstreamPoint(At(2, 2)));
            Assert.Null(m.TraceBranchShapeFromUpstreamPoint(At(9, 2)));
            Assert.True(m.AddNewBranchFromUpstreamPoint(At(2, 4), "b", out _));
            // A second branch over the same cells is refused.
            Assert.False(m.AddNewBranchFromUpstreamPoint(At(2, 4), "b2", out _));
        }

        [Fact]
        public void PitBecomesALakeAtItsSpillLevelWithTheOutletBesideIt()
        {
            var lakes = Valleys().DelineationData.LakeRaster;
            var pit = lakes.GetLakePixel(10, 9);
            var cells = Enumerable.Range(0, T.Nx * T.Ny).Where(k => lakes.GetLakePixel(k % T.Nx, k / T.Nx) == pit).ToList();
            // The pit at (10, 9) fills nine cells, all at the spill level 120, and its outlet (12,
            // 7) is itself not part of the lake.
            Assert.Equal(9, cells.Count);
            Assert.All(cells, k => Assert.Equal(120f, lakes.GetLakeLevel(k % T.Nx, k / T.Nx)));
            Assert.Equal(new[] { 12, 7 }, new[] { pit.outletPixel.FloorX, pit.outletPixel.FloorY });
            Assert.False(lakes.IsLake(12, 7));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InteriorUndefinedAreaIsALakeOnlyWhenAssumed(bool asLakes)
        {
            var lakes = Prepare(T.Valleys(), T.Nx, T.Ny, asLakes).DelineationData.LakeRaster;
            Assert.Equal(asLakes, lakes.IsLake(16, 10));
            // Without the lake assumption, the undefined area gets no lake level, read as NaN.
            Assert.Equal(asLakes ? 121f : float.NaN, lakes.GetLakeLevel(17, 11));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FlowPathsEndOffTheGridOrInAnUndefinedCellWithoutLoops(bool asLakes)
        {
            var rnd = new Random(7);
            const int n = 30;
            // Seed 7 makes the field repeatable; about one cell in eight is undefined and the
            // heights 0 to 4 leave many flats and pits to resolve.
            var z = Enumerable.Range(0, n * n).Select(k => rnd.Next(8) == 0 ? T.DelVal : rnd.Next(5)).ToArray();
            var d = Prepare(z, n, n, asLakes).DelineationData.DirectionRaster;
            for (int k = 0; k < n * n; k++)
            {
                if (z[k] == T.DelVal)
                {
                    continue;
                }

                var path = Path(d, k % n, k / n);
                var end = path.Last();
                Assert.True(path.Count <= n * n + 1);
                // Each defined cell must drain off the grid or into an undefined cell, so no path
                // ends stuck on a flat or pit.
                Assert.True(end[0] < 0 || end[1] < 0 || end[0] >= n || end[1] >= n || z[end[0] + end[1] * n] == T.DelVal);
            }
        }

        [Fact]
        public void CatchmentTakesCellsUpToOtherOutletsAndASplitShrinksIt()
        {
            var m = Valleys();
            var d = m.DelineationData.DirectionRaster;
            int Up(int j) => Upstream(d, 14, j);
            Assert.True(m.AddNewCatchmentFromOutletPoint(At(14, 6), true, "up", out _, out _, out _));
            // The last out value is the Id of a catchment that was reduced; it is empty when none
            // was.
            Assert.True(m.AddNewCatchmentFromOutletPoint(At(14, 0), true, "down", out _, out string none, out _));
            Assert.Equal(string.Empty, none);
            // A catchment takes the cells upstream of its outlet but stops at other outlets, so
            // "down" gets Up(0) - Up(6).
            Assert.Equal(new[] { Up(6), Up(0) - Up(6) }, new[] { Count(m, 14, 6), Count(m, 14, 0) });
            Assert.False(m.CanAddCatchmentAtPoint(At(14, 0)));
            // The new middle outlet splits "down", which is reported as updated and returned as
            // its reduced shape.
            Assert.True(m.AddNewCatchmentFromOutletPoint(At(14, 3), true, "mid", out var mid, out string updated, out var down));
            Assert.Equal("down", updated);
            Assert.Equal(new[] { Up(3) - Up(6), Up(0) - Up(3) }, new[] { Count(m, 14, 3), Count(m, 14, 0) });
            Assert.Equal((Up(3) - Up(6)) * 100, Area(mid), 6);
            Assert.Equal((Up(0) - Up(3)) * 100, Area(down), 6);
            m.RemoveCatchmentShapes(new List<string> { "mid" });
            // An unknown Id yields a shape with no polygons rather than an error, and "down"
            // regrows over the cells freed by removing "mid".
            var shapes = m.UpdateCatchmentShapes(new List<string> { "down", "gone" });
            Assert.Equal(Up(0) - Up(6), Count(m, 14, 0));
            Assert.Equal((Up(0) - Up(6)) * 100, Area(shapes[0]), 6);
            Assert.Empty(shapes[1].Polygons);
            // A lake cell can take an outlet only while no catchment has its outlet there.
            Assert.True(m.CanAddCatchmentAtPoint(At(10, 9)));
            Assert.True(m.AddNewCatchmentFromOutletPoint(At(10, 9), true, "lake", out _, out _, out _));
            Assert.False(m.CanAddCatchmentAtPoint(At(10, 9)));
        }

        [Fact]
        public void CatchmentAroundAnotherIsTracedWithAHole()
        {
            // The negated cone makes the centre (3, 3) a peak draining outward, so its catchment
            // is only itself.
            var m = Prepare(Radial(7, -1), 7, 7);
            // The square spans cells 1 to 5 in both directions, 25 cells or 2500 m².
            var square = new MultipolygonShape(string.Format(CultureInfo.InvariantCulture, "MULTIPOLYGON((({0} {1},{2} {1},{2} {3},{0} {3},{0} {1})))",
                T.Xll + 10, T.Yll + 10, T.Xll + 60, T.Yll + 60));
            Assert.True(m.AddNewCatchmentFromPolygon(square, At(1, 1), "p"));
            Assert.True(m.AddNewCatchmentFromOutletPoint(At(3, 3), true, "top", out var top, out string updated, out var ring));
            Assert.Equal("p", updated);
            Assert.Equal(100, Area(top), 6);
            // Taking the 100 m² peak out of the square leaves 2400 m² as one polygon with a hole.
            Assert.Equal(2400, Area(ring), 6);
            Assert.Single(Assert.Single(ring.Polygons).InnerRings);
        }

        [Fact]
        public void CroppingAndResamplingKeepValuesAndOrigin()
        {
            var z = Enumerable.Range(0, 16).Select(k => (float)k).ToArray();
            foreach (int k in new[] { 0, 10, 11, 14, 15 })
            {
                z[k] = T.DelVal;
            }

            var dem = Dem(z, 4, 4);
            // From the corner, x runs 1.2 to 3.5 cells and y 1.5 to 3.8, so floor gives cells 1 to
            // 2 in both, a 2 by 2 crop starting at (10, 10).
            var crop = dem.Cropping(new GPoint(T.Xll + 12, T.Yll + 15), new GPoint(T.Xll + 35, T.Yll + 38));
            Assert.Equal(new[] { 2.0, 2, T.Xll + 10, T.Yll + 10 }, new[] { crop.nx, crop.ny, crop.LowerLeftCorner.X, crop.LowerLeftCorner.Y });
            // Values follow index i + j × nx: cells (1,1), (2,1) and (1,2) hold 5, 6 and 9, and
            // (2,2) is undefined.
            Assert.Equal(new[] { 5f, 6, 9, T.DelVal }, crop.fArrar);
            var coarse = dem.Resample(2);
            Assert.Equal(new[] { 2.0, 2, 20, 20, T.Xll, T.Yll }, new[] { coarse.nx, coarse.ny, coarse.dx, coarse.dy, coarse.LowerLeftCorner.X, coarse.LowerLeftCorner.Y });
            // Each 2 by 2 block averages its defined cells: (1 + 4 + 5)/3, (2 + 3 + 6 + 7)/4 and
            // (8 + 9 + 12 + 13)/4; an all-undefined block stays undefined.
            Assert.Equal(new[] { 10f / 3, 4.5f, 10.5f, T.DelVal }, coarse.fArrar);
        }

        [Fact]
        public void PixelAndMapCoordinatesAgreeOnARotatedGrid()
        {
            // Cells are 10 by 5 with the grid rotated 30 degrees about the lower-left corner (100,
            // 200).
            var dem = new ElevationRaster(new GPoint(100, 200), 6, 4, 10, 5, 30, T.DelVal, Enumerable.Range(0, 24).Select(k => (float)k).ToArray());
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            // 35 along the grid's x axis and 12.5 along its y axis is 3.5 and 2.5 cells, the
            // centre of cell (3, 2), whose value is 3 + 2 × 6 = 15.
            double x = 100 + 35 * c - 12.5 * s, y = 200 + 35 * s + 12.5 * c;
            var pixel = dem.MapToPixel(new GPoint(x, y));
            Assert.Equal(3.5, pixel.ix, 9);
            Assert.Equal(2.5, pixel.iy, 9);
            Assert.Equal(15f, pixel.Z);
            Assert.Equal(x, dem.CellCentreToMap(3, 2).X, 9);
            Assert.Equal(y, dem.CellCentreToMap(3, 2).Y, 9);
            // The upper-left corner is the top edge, 4 × 5 = 20 up the rotated y axis, so it moves
            // by (-20 sin, 20 cos).
            Assert.Equal(100 - 20 * s, dem.Extent.UpperLeftPoint.X, 9);
            Assert.Equal(200 + 20 * c, dem.Extent.UpperLeftPoint.Y, 9);
            Assert.Equal("outside", dem.GetZValueStr(dem.MapToPixel(new GPoint(x, y - 100))));
        }

        [Fact]
        public void PpddRoundTripKeepsDirectionsLakesBranchesAndCatchments()
        {
            var m = Valleys();
            m.AddNewBranchFromUpstreamPoint(At(5, 6), "b1", out _);
            m.AddNewCatchmentFromOutletPoint(At(14, 0), true, "c1", out _, out _, out _);
            m.DelineationData.GeographyUnit = DelineationData.GeographyUnitEnum.GEOGRAFICAL;
            m.DelineationData.mapProjection_SourceRaster = ReaderTests.Utm32;
            var path = T.TempFile(".ppdd");
            m.DelineationData.SavePreprocessedDelineationData(path);
            var r = new CatchmentDelineationManager();
            r.OpenPreprocessedDelineationFile(path);
            // Builds one string from the unit, the projection and every cell's elevation,
            // direction, lake data, branch flag and catchment number, so one comparison covers all
            // rasters.
            Func<DelineationData, string> state = data => data.GeographyUnit + data.mapProjection_SourceRaster + string.Join(";",
                Enumerable.Range(0, T.Nx * T.Ny).Select(k => new { i = k % T.Nx, j = k / T.Nx }).Select(p => string.Join(",",
                    data.ElevationRaster.fArrar[p.i + p.j * T.Nx], data.DirectionRaster.GetDirection(p.i, p.j), data.LakeRaster.GetLakeLevel(p.i, p.j),
                    data.LakeRaster.GetLakePixel(p.i, p.j)?.outletPixel.FloorX, data.BranchRaster.IsBranchPixel(p.i, p.j), data.CatchmentRaster.GetCatchmentNumber(p.i, p.j))));
            Assert.Equal(state(m.DelineationData), state(r.DelineationData));
            r.RemoveBranch("b1");
            Assert.Equal(T.Y(0), EndY(r, 5, 12));
            // Reporting "c1" as updated shows that catchment Ids and outlets survive the file, not
            // only the cell numbers.
            Assert.True(r.AddNewCatchmentFromOutletPoint(At(14, 6), true, "c2", out _, out string updated, out _));
            Assert.Equal("c1", updated);
        }

        [Fact]
        public void PreProcessEventReportsRisingProgressAndCancels()
        {
            var values = new List<int>();
            int? max = null;
            var m = new CatchmentDelineationManager();
            m.PreProcessEvent += e =>
            {
                // The maximum is sent on some events only, so the last one seen is kept.
                max = e.ProgressBar_MaxValue ?? max;
                values.AddRange(e.ProgressBar_Value.HasValue ? new[] { e.ProgressBar_Value.Value } : new int[0]);
            };
            m.PrepareForDelineation(Dem(T.Valleys(), T.Nx, T.Ny), true);
            Assert.True(values.Count > 3);
            // Progress values are asserted non-decreasing and ending at the maximum.
            Assert.Equal(values.OrderBy(v => v), values);
            Assert.Equal(max, values.Last());
            var seen = new List<int?>();
            var c = new CatchmentDelineationManager();
            c.PreProcessEvent += e =>
            {
                if (e.ProgressBar_Value > 0)
                {
                    seen.Add(e.ProgressBar_Value);
                    // Canceling at the first positive value must stop the run at once, so exactly
                    // one such value is seen and it is below the maximum.
                    e.cancelOperation = true;
                }
            };
            Assert.Throws<CanceledByUserException>(() => c.PrepareForDelineation(Dem(T.Valleys(), T.Nx, T.Ny), true));
            Assert.True(Assert.Single(seen) < max);
        }
    }
}
