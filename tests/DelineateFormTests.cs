/*
 * Drives the delineation dialog through a FormDriver the way a user does: choosing a DEM and its
 * format, preprocessing it, then tracing, delineating, digitizing, updating and removing on the
 * map page. Every test owns a driver in a using block, and Ready returns one that is already past
 * preprocessing of the valley grid. Private fields and methods of DelineateForm are reached by
 * name through reflection, so renaming them breaks these tests only when they run. Positions are
 * always cell centres from TestData.X and TestData.Y, and polygons are tested by reading their WKB
 * with NetTopologySuite.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.MapSuite.Core;
using LANNOLOR.MHydro.CatchmentDelineation.GUI;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using ThinkGeo.MapSuite.Core;
using Xunit;
using Format = LANNOLOR.MHydro.CatchmentDelineation.GUI.DelineateForm.RasterFormat.rasterFormatType;

namespace CatchmentDelineation.Tests
{
    /// <summary>One test per task of the dialog, driven as a user does, then the rules they rest on.</summary>
    public class DelineateFormTests
    {
        /// <summary>
        /// Geographic WGS 84 in WKT, used as the projection of overlays and working areas given in
        /// longitude and latitude.
        /// </summary>
        private const string Geo = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";

        /// <summary>
        /// UTM zone 32N built on Geo; with central meridian 9 and false easting 500000, longitude 9
        /// maps to easting 500000, which the dfs2 tests rely on.
        /// </summary>
        private const string Utm = "PROJCS[\"WGS 84 / UTM zone 32N\"," + Geo + ",PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],"
            + "PARAMETER[\"central_meridian\",9],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";

        /// <summary>
        /// Map x of the centre of grid column i, taken from TestData so every test shares one grid.
        /// </summary>
        private static double X(int i) => TestData.X(i);

        private static double Y(int j) => TestData.Y(j);

        /// <summary>
        /// Writes the valley grid as an ESRI ASCII file; the optional corners let projection tests
        /// move the grid to UTM coordinates such as (500000, 6000000).
        /// </summary>
        private static string Asc(double xll = TestData.Xll, double yll = TestData.Yll) => TestData.WriteAsc(TestData.Valleys(), TestData.Nx, TestData.Ny, true, xll, yll);

        /// <summary>The valley DEM preprocessed on the map page.</summary>
        private static FormDriver Ready(bool riverTracingOnly = false)
        {
            // Each driver is a new dialog, so tests share no state apart from the files that
            // TestData writes.
            var driver = new FormDriver(riverTracingOnly);
            driver.ChooseDem(Format.esriACSII, Asc());
            driver.Preprocess();
            return driver;
        }

        /// <summary>
        /// Sets a private field on the form by name; an unknown name makes GetField return null,
        /// and the test then fails with a NullReferenceException rather than at compile time.
        /// </summary>
        private static void Set(FormDriver driver, string field, object value)
        {
            typeof(DelineateForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(driver.Form, value);
        }

        /// <summary>
        /// Calls a private or public parameterless method by name, for steps that the form normally
        /// takes inside event handlers.
        /// </summary>
        private static void Run(FormDriver driver, string method)
        {
            typeof(DelineateForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(driver.Form, null);
        }

        private static string Text(FormDriver driver, string control) => driver.Get<Control>(control).Text;

        private static bool OnMapPage(FormDriver driver) => driver.Get<TabControl>("tabControl").SelectedTab == driver.Get<TabPage>("tabPageMap");

        /// <summary>
        /// The cell-centre point is tested with NetTopologySuite's Contains, which is false for
        /// points on the polygon boundary, so the cells chosen lie well inside or well outside.
        /// </summary>
        private static bool Covers(ThinkGeo.MapSuite.Core.Feature feature, int i, int j)
        {
            return new WKBReader().Read(feature.GetShape().GetWellKnownBinary()).Contains(new NetTopologySuite.Geometries.Point(X(i), Y(j)));
        }

        /// <summary>
        /// Asks the manager whether an outlet can still be placed on cell (i, j); it turns false
        /// once an outlet sits there.
        /// </summary>
        private static bool Free(FormDriver driver, int i, int j) => driver.Manager.CanAddCatchmentAtPoint(new PointShape(X(i), Y(j)));

        private static void Trace(FormDriver driver, int i, int j)
        {
            // The button handler is clicked first, so the map click that follows is read as a
            // trace start rather than a pan.
            driver.Click("btn_BranchTrace_Click");
            driver.ClickAt(X(i), Y(j));
        }

        /// <summary>Hovers over the branch at cell (i, j) in delineation mode and clicks there.</summary>
        private static void Outlet(FormDriver driver, int i, int j)
        {
            // The hover comes before the click because hovering over a branch is what moves the
            // form into the snapping state checked in the delineation test.
            driver.MoveTo(X(i), Y(j));
            driver.ClickAt(X(i), Y(j));
        }

        /// <summary>Digitizes a triangle whose first vertex, the outlet, is on cell (5, 3).</summary>
        private static void Digitize(FormDriver driver)
        {
            // The double click at the last vertex ends the sketch; the three single clicks place
            // the vertices.
            driver.Click("btn_CatchmentDigitize_Click");
            driver.ClickAt(X(5), Y(3));
            driver.ClickAt(X(8), Y(6));
            driver.ClickAt(X(2), Y(6));
            driver.DoubleClickAt(X(2), Y(6));
        }

        [Fact]
        public void StartShowsSetupPageWithThreeFormats()
        {
            using (var driver = new FormDriver())
            {
                var combo = driver.Get<ComboBox>("comboBox_RasterFormat");
                var formats = combo.Items.Cast<DelineateForm.RasterFormat>().Select(f => f.Value).ToArray();
                // The order matters elsewhere: the dfs2 test selects the format by casting the
                // enum to a combo index.
                Assert.Equal(new[] { Format.esriACSII, Format.preprocessedDEM, Format.dfs2 }, formats);
                Assert.Equal(0, combo.SelectedIndex);
                // The map tab is added only after a successful preprocessing, so a fresh dialog
                // shows one tab.
                Assert.Equal(1, driver.Get<TabControl>("tabControl").TabCount);
                Assert.False(driver.Get<TabControl>("tabControl").TabPages.Contains(driver.Get<TabPage>("tabPageMap")));
            }
        }

        [Fact]
        public void RasterInfoFollowsResamplingAndWarnsPastLimit()
        {
            using (var driver = new FormDriver())
            {
                var factor = driver.Get<NumericUpDown>("numericUpDown_ResamplingFactor");
                driver.ChooseDem(Format.esriACSII, Asc());
                // With factor 3, the 20 by 14 grid resamples to 20/3 and 14/3 rounded down, giving
                // (6,4).
                factor.Value = 3;
                Assert.Equal("(20,14)", Text(driver, "label_Raster_Source_Dimen"));
                Assert.Equal("(20,14)", Text(driver, "label_Raster_Cropped_Dimen"));
                Assert.Equal("(6,4)", Text(driver, "label_Raster_Crop_And_Resampled_Dimen"));
                Assert.False(driver.Get<TextBox>("textBox_Warning").Visible);

                var big = TestData.TempFile(".asc");
                // Only a header with no data rows is written, so the dimension labels come from
                // the header; setting the DEM text makes the form reread it.
                File.WriteAllText(big, "ncols 6000\nnrows 5000\nxllcorner 0\nyllcorner 0\ncellsize 10\n");
                driver.Get<TextBox>("textBox_DEM").Text = big;
                factor.Value = 1;
                // 6000 by 5000 cells shows the warning, while factor 2 (3000 by 2500) hides it, so
                // the limit lies between 7.5 and 30 million cells.
                Assert.Equal("(6000,5000)", Text(driver, "label_Raster_Crop_And_Resampled_Dimen"));
                Assert.True(driver.Get<TextBox>("textBox_Warning").Visible);
                factor.Value = 2;
                Assert.False(driver.Get<TextBox>("textBox_Warning").Visible);
            }
        }

        [Fact]
        public void PreprocessEsriCroppedAndResampled_MouseShowsLakeAndDirection()
        {
            using (var driver = new FormDriver())
            {
                driver.ChooseDem(Format.esriACSII, Asc());
                // The cropped count per axis is floor(end/cell) minus floor(start/cell) relative
                // to the corner: x gives 20 - 0 = 20 and y gives 14 - 2 = 12, which factor 2
                // halves to the asserted 10 by 6 at dx 20.
                driver.Form.SetWorkingArea(X(0), Y(2), TestData.Xll + 205, TestData.Yll + 145);
                driver.Get<RadioButton>("radioButton_LoadPixelInWorkArea").Checked = true;
                driver.Get<NumericUpDown>("numericUpDown_ResamplingFactor").Value = 2;
                driver.Preprocess();

                Assert.True(OnMapPage(driver));
                var dem = driver.Manager.DelineationData.ElevationRaster;
                Assert.Equal(new[] { 10, 6 }, new[] { dem.nx, dem.ny });
                Assert.Equal(new[] { 20.0, 1000, 2020 }, new[] { dem.dx, dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y });
                // The mouse position is in map coordinates, so cell (10, 9) of the source grid
                // still lands in the pit lake after cropping and resampling.
                driver.MoveTo(X(10), Y(9));
                Assert.Contains("Lake pixel. Lake level:", Text(driver, "label_ij_CellCoord"));
                driver.MoveTo(X(1), Y(6));
                Assert.EndsWith("Z = 126.5  Direction of stepest descent: Down right", Text(driver, "label_ij_CellCoord"));
            }
        }

        [Fact]
        public void PreprocessDfs2WithProjectionFromFile()
        {
            using (var driver = new FormDriver())
            {
                // Index equals the enum value only because the combo lists the formats in enum
                // order, as the start test asserts.
                driver.Get<ComboBox>("comboBox_RasterFormat").SelectedIndex = (int)Format.dfs2;
                driver.Get<TextBox>("textBox_DEM").Text = TestData.WriteDfs2(TestData.Valleys(), Utm, 9.0, 54.0);
                // Selecting the dfs2 item normally runs these three steps; they are repeated in
                // the same order here so that the dimension and projection controls reflect the
                // file.
                Set(driver, "_itemNoDfs", 1);
                Run(driver, "SetRasterDimensionControls");
                Run(driver, "SetProjectionControls");
                Run(driver, "SetControlStates");
                Assert.True(driver.Get<RadioButton>("radioButton_Projection").Checked);
                Assert.Equal("WGS 84 / UTM zone 32N", Text(driver, "textBox_Projection"));
                Assert.Equal("(20,14)", Text(driver, "label_Raster_Source_Dimen"));

                driver.Preprocess();
                Assert.True(OnMapPage(driver));
                var data = driver.Manager.DelineationData;
                Assert.Equal(Utm, data.mapProjection_SourceRaster);
                // The origin (9, 54) lies on the central meridian, so it projects to easting
                // 500000; the asserted corner is half a 10 m cell further west.
                Assert.Equal(499995.0, data.ElevationRaster.LowerLeftCorner.X, 3);
                Assert.True(data.LakeRaster.IsLake(10, 9));
            }
        }

        [Fact]
        public void CancelStopsPreprocessing()
        {
            using (var driver = new FormDriver())
            {
                driver.ChooseDem(Format.esriACSII, Asc());
                // BeginInvoke queues the cancel click on the form's message loop, so it runs while
                // Preprocess is pumping messages, not before preprocessing starts.
                driver.Form.BeginInvoke(new Action(() => driver.Click("button_CancelPreproccessing_Click")));
                driver.Preprocess();
                Assert.Equal("Preprocessing canceled by the user", driver.Get<PreprocessProgressBar>("preprocessProgressBar").MyText);
                // A canceled run leaves no manager and does not add the map tab.
                Assert.Null(driver.Manager);
                Assert.Equal(1, driver.Get<TabControl>("tabControl").TabCount);
            }
        }

        [Fact]
        public void SavedPreprocessedDataLoadsBackToMap()
        {
            var ppdd = TestData.TempFile(".ppdd");
            LANNOLOR.MHydro.CatchmentDelineation.Data.DelineationData saved;
            using (var driver = Ready())
            {
                saved = driver.Manager.DelineationData;
                // A projection is stored with the data so the reload path that handles projection
                // is exercised.
                saved.mapProjection_SourceRaster = Utm;
                saved.SavePreprocessedDelineationData(ppdd);
            }

            var shp = TestData.TempFile(".shp");
            var attributes = new NetTopologySuite.Features.AttributesTable { { "name", "a" } };
            // No projection is passed here, so the overlay has no .prj, unlike the reprojection
            // test.
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { new NetTopologySuite.Features.Feature(new NetTopologySuite.Geometries.Point(X(1), Y(1)), attributes) }, shp);
            using (var driver = new FormDriver())
            {
                // After a canceled run, with an overlay that has no projection.
                driver.Form.AddShapeFileFeatureLayer(new ShapeFileFeatureLayer(shp));
                driver.ChooseDem(Format.esriACSII, Asc());
                driver.Form.BeginInvoke(new Action(() => driver.Click("button_CancelPreproccessing_Click")));
                driver.Preprocess();
                driver.ChooseDem(Format.preprocessedDEM, ppdd);
                driver.Preprocess();
                Assert.True(OnMapPage(driver));
                var loaded = driver.Manager.DelineationData;
                // Elevations, a lake level at the pit and one flow direction are compared to show
                // that the file round-trips the preprocessed rasters.
                Assert.Equal(saved.ElevationRaster.fArrar, loaded.ElevationRaster.fArrar);
                Assert.Equal(saved.LakeRaster.GetLakeLevel(10, 9), loaded.LakeRaster.GetLakeLevel(10, 9));
                Assert.Equal(saved.DirectionRaster.GetDirection(3, 7), loaded.DirectionRaster.GetDirection(3, 7));
                Trace(driver, 5, 12);
                // The trace reaching row 0 shows that the reloaded directions carry the river down
                // column 5 to the grid edge.
                Assert.Equal(Y(0), ((LineShape)Assert.Single(driver.Branches).GetShape()).Vertices.Last().Y, 6);
            }
        }

        [Fact]
        public void MapNavigationZoomsPansAndReturnsToFullExtent()
        {
            using (var driver = Ready())
            {
                var full = driver.Map.CurrentExtent;
                driver.Click("toolStripButtonZoomIn_Click");
                // Zoom in scales the width by 0.4; zoom out then gives 0.48, which is 1.2 times
                // 0.4.
                Assert.Equal(0.4 * full.Width, driver.Map.CurrentExtent.Width, 6);
                driver.Click("toolStripButtonZoomOut_Click");
                Assert.Equal(0.48 * full.Width, driver.Map.CurrentExtent.Width, 6);
                driver.Click("toolStripButtonFullExtent_Click");
                Assert.Equal(full.UpperLeftPoint.X, driver.Map.CurrentExtent.UpperLeftPoint.X, 6);
                Assert.Equal(full.Width, driver.Map.CurrentExtent.Width, 6);
                driver.Click("toolStripButtonUp_Click");
                driver.Click("toolStripButtonLeft_Click");
                // Up and Left each pan by half the extent, so the upper-left corner moves by half
                // the height and half the width.
                Assert.Equal(full.UpperLeftPoint.Y + full.Height / 2, driver.Map.CurrentExtent.UpperLeftPoint.Y, 6);
                Assert.Equal(full.UpperLeftPoint.X - full.Width / 2, driver.Map.CurrentExtent.UpperLeftPoint.X, 6);

                driver.Click("toolStripButtonFullExtent_Click");
                driver.Click("btn_BranchTrace_Click");
                // Choosing the pan tool after the trace button ends trace mode, so the click adds
                // no branch.
                driver.Click("toolStripButtonPan_Click");
                driver.ClickAt(X(5), Y(12));
                Assert.Empty(driver.Branches);
            }
        }

        [Fact]
        public void TraceBranchFromClick()
        {
            using (var driver = Ready())
            {
                Trace(driver, 5, 12);
                var vertices = ((LineShape)Assert.Single(driver.Branches).GetShape()).Vertices;
                // One vertex per cell centre from row 12 down to row 0 gives 13 vertices, all on
                // column 5.
                Assert.Equal(13, vertices.Count);
                Assert.All(vertices, v => Assert.Equal(X(5), v.X, 6));
                Assert.Equal(Y(12), vertices[0].Y, 6);
                Assert.Equal(Y(0), vertices.Last().Y, 6);
            }
        }

        [Fact]
        public void DelineateAtSnappedOutlet_UpstreamOutletSplits()
        {
            using (var driver = Ready())
            {
                Trace(driver, 5, 12);
                driver.Click("btn_CatchmentDelineate_Click");
                driver.MoveTo(X(5), Y(3));
                // Hovering over the branch puts two features in the highlight layer and sets the
                // private snapping state, before anything is clicked.
                Assert.Equal(2, ((InMemoryFeatureLayer)driver.Map.FindFeatureLayer("HighlightLayer")).InternalFeatures.Count);
                Assert.Equal("SNAPPING", driver.Get<object>("_SnappingState").ToString());
                driver.ClickAt(X(5), Y(3));
                var first = Assert.Single(driver.Catchments);
                var outlet = Assert.Single(driver.Outlets);
                // A catchment is tied to its outlet through the OutletId column holding the outlet
                // feature's Id.
                Assert.Equal(outlet.Id, first.ColumnValues["OutletId"]);
                Assert.True(Covers(first, 5, 12));

                Outlet(driver, 5, 8);
                Assert.Equal(2, driver.Catchments.Count);
                Assert.Equal(2, driver.Outlets.Count);
                var reduced = driver.Catchments.Single(c => c.Id == first.Id);
                // The split keeps the Id of the downstream catchment but replaces its feature with
                // a new object whose polygon now stops at the new outlet: it still covers row 5
                // but no longer row 12.
                Assert.NotSame(first, reduced);
                Assert.Equal(outlet.Id, reduced.ColumnValues["OutletId"]);
                Assert.False(Covers(reduced, 5, 12));
                Assert.True(Covers(reduced, 5, 5));
                Assert.True(Covers(driver.Catchments.Single(c => c.Id != first.Id), 5, 12));
            }
        }

        [Fact]
        public void DigitizedPolygonBecomesCatchment()
        {
            using (var driver = Ready())
            {
                Digitize(driver);
                var catchment = Assert.Single(driver.Catchments);
                var outlet = (PointShape)Assert.Single(driver.Outlets).GetShape();
                Assert.Equal(driver.Outlets[0].Id, catchment.ColumnValues["OutletId"]);
                // Precision 0 allows the digitized outlet to be off the cell centre by up to half
                // a metre.
                Assert.Equal(X(5), outlet.X, 0);
                Assert.Equal(Y(3), outlet.Y, 0);
                // At row 5 the triangle spans columns 3 to 7, so cell (5, 5) lies inside it.
                Assert.True(Covers(catchment, 5, 5));
                Assert.False(Free(driver, 5, 3));
                // Finishing the sketch clears the track layer.
                Assert.Empty(driver.Map.TrackOverlay.TrackShapeLayer.InternalFeatures);
                driver.Click("toolStripButtonPan_Click");
                // After the pan tool is chosen, the same clicks and double click no longer
                // digitize a second catchment.
                driver.ClickAt(X(14), Y(3));
                driver.ClickAt(X(17), Y(6));
                driver.ClickAt(X(11), Y(6));
                driver.DoubleClickAt(X(11), Y(6));
                Assert.Single(driver.Catchments);
            }
        }

        [Fact]
        public void UpdateRecomputesCatchmentFromOutlet()
        {
            using (var driver = Ready())
            {
                Digitize(driver);
                var digitized = driver.Catchments[0];
                // The digitized triangle stops at row 6, so row 12 lies outside until the
                // catchment is recomputed from its outlet along the flow directions.
                Assert.False(Covers(digitized, 5, 12));
                driver.Click("btn_CatchmentUpdate_Click");
                driver.ClickAt(X(5), Y(5));
                var updated = Assert.Single(driver.Catchments);
                Assert.NotSame(digitized, updated);
                // Updating replaces the feature but keeps its Id and outlet link.
                Assert.Equal(digitized.Id, updated.Id);
                Assert.Equal(driver.Outlets[0].Id, updated.ColumnValues["OutletId"]);
                Assert.True(Covers(updated, 5, 12));
            }
        }

        [Fact]
        public void RemoveDropsCatchmentAndFreesOutlet()
        {
            using (var driver = Ready())
            {
                Digitize(driver);
                driver.Click("btn_CatchmentRemove_Click");
                // The click is inside the catchment, not on its outlet; removing the catchment
                // keeps the outlet feature and makes its cell free again.
                driver.ClickAt(X(5), Y(5));
                Assert.Empty(driver.Catchments);
                Assert.Single(driver.Outlets);
                Assert.True(Free(driver, 5, 3));
            }
        }

        [Fact]
        public void PreprocessAgainReplaysBranchesAndSplitCatchments()
        {
            using (var driver = Ready())
            {
                Trace(driver, 5, 12);
                driver.Click("btn_CatchmentDelineate_Click");
                Outlet(driver, 5, 3);
                Outlet(driver, 5, 8);
                Assert.All(driver.Catchments, c => Assert.Contains(c.ColumnValues["OutletId"], driver.Outlets.Select(o => o.Id)));

                // Preprocessing the same DEM again replays the branches and catchments into the
                // new rasters: both outlet cells stay taken, while cell (5, 5), inside a catchment
                // but not an outlet, is still free.
                driver.Preprocess();
                Assert.False(Free(driver, 5, 3));
                Assert.False(Free(driver, 5, 8));
                Assert.True(Free(driver, 5, 5));
                Trace(driver, 2, 12);
                var joined = ((LineShape)driver.Branches[1].GetShape()).Vertices.Last();
                Assert.Equal(X(5), joined.X, 6);
                // The new trace from column 2 stops on the replayed branch in column 5 well above
                // row 0, which shows that the branch was written back into the raster.
                Assert.True(joined.Y > Y(0) + 1);
            }
        }

        [Fact]
        public void ShapefileOverlayReprojectedToRasterProjection()
        {
            var shp = TestData.TempFile(".shp");
            var square = new GeometryFactory().CreatePolygon(new[]
            {
                new Coordinate(8.99, 54.14), new Coordinate(8.99, 54.16), new Coordinate(9.01, 54.16), new Coordinate(9.01, 54.14), new Coordinate(8.99, 54.14),
            });
            var attributes = new NetTopologySuite.Features.AttributesTable { { "name", "a" } };
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(new[] { new NetTopologySuite.Features.Feature(square, attributes) }, shp, Geo);
            var layer = new ShapeFileFeatureLayer(shp);
            var prj = File.ReadAllText(Path.ChangeExtension(shp, ".prj"));
            // Both projection strings are the geographic one, so the layer starts out unprojected
            // relative to itself.
            layer.FeatureSource.Projection = new PrjProjection(prj, prj);

            using (var driver = new FormDriver())
            {
                driver.Form.AddShapeFileFeatureLayer(layer);
                driver.ChooseDem(Format.esriACSII, Asc(500000, 6000000));
                // Setting the private raster projection stands for what the projection controls
                // would hold for a UTM grid.
                Set(driver, "_mapProjection_SourceRaster", Utm);
                driver.Get<RadioButton>("radioButton_Projection").Checked = true;
                driver.Preprocess();
                var projection = Assert.IsType<PrjProjection>(layer.FeatureSource.Projection);
                Assert.Equal(Utm, projection.ExternalProjectionParametersString);
                // After preprocessing, the layer's external projection is the raster's UTM, so a
                // UTM point inside the grid area finds the square drawn around longitude 9.
                Assert.Single(layer.FeatureSource.SpatialQuery(new PointShape(500100, 6000070), QueryType.Contains, new string[0]));
            }
        }

        [Fact]
        public void WorkingAreaReprojectedFromFeatureProjection()
        {
            using (var driver = new FormDriver())
            {
                driver.Form.MapProjection_Feature = Geo;
                driver.ChooseDem(Format.esriACSII, Asc(500000, 6000000));
                Set(driver, "_mapProjection_SourceRaster", Utm);
                driver.Get<RadioButton>("radioButton_Projection").Checked = true;
                // Cell centres (2, 2) and (15, 10) in longitude/latitude.
                driver.Form.SetWorkingArea(9.00038275, 54.14832880, 9.00237311, 54.14904779);
                driver.Get<RadioButton>("radioButton_LoadPixelInWorkArea").Checked = true;
                // Centres at 2.5 and 15.5 cells give floor values 2 and 15, so 13 columns; 2.5 and
                // 10.5 give 8 rows.
                Assert.Equal("(13,8)", Text(driver, "label_Raster_Cropped_Dimen"));

                driver.Preprocess();
                var dem = driver.Manager.DelineationData.ElevationRaster;
                // The crop starts at cell (2, 2), so its lower-left corner is 500000 + 2 × 10 and
                // 6000000 + 2 × 10.
                Assert.Equal(new[] { 13.0, 8, 500020, 6000020 }, new[] { dem.nx, dem.ny, dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y });
            }
        }

        [Fact]
        public void HelpRaisesHelpRequestedWithPageTopic()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MIKE_HOME_DIRECTORY")))
            {
                // The asserted help file path is built from this environment variable, so it is
                // given the temp directory when it is missing.
                Environment.SetEnvironmentVariable("MIKE_HOME_DIRECTORY", Path.GetTempPath());
            }

            using (var driver = new FormDriver())
            {
                var topics = new System.Collections.Generic.List<int>();
                // The handler records the topic at the time of each request, so the setup page and
                // the map page each add their own topic.
                driver.Form.HelpRequested += (sender, e) => topics.Add(driver.Form.HelpTopicID);
                driver.Click("buttonHelp_Click");
                driver.ChooseDem(Format.esriACSII, Asc());
                driver.Preprocess();
                driver.Click("buttonHelp_Click");
                Assert.Equal(new[] { 57480, 57481 }, topics);
                Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("MIKE_HOME_DIRECTORY"), "MIKEHydro.chm"), HelpTopicDefinition.HelpFile);
            }
        }

        [Fact]
        public void RiverTracingOnlyHidesDelineation()
        {
            using (var normal = Ready())
            using (var driver = Ready(true))
            {
                // River-tracing-only mode is seen in the title and in the visibility of the
                // delineation button, while the trace button stays visible.
                Assert.Equal("River tracing", driver.Form.Text);
                Assert.NotEqual("River tracing", normal.Form.Text);
                Assert.True(normal.Get<Button>("btn_CatchmentDelineate").Visible);
                Assert.False(driver.Get<Button>("btn_CatchmentDelineate").Visible);
                Assert.True(driver.Get<Button>("btn_BranchTrace").Visible);
            }
        }

        [Fact]
        public void CloseClosesForm()
        {
            using (var driver = new FormDriver())
            {
                bool closed = false;
                // FormClosed fires only if the close handler really closes the dialog.
                driver.Form.FormClosed += (sender, e) => closed = true;
                driver.Click("btn_Close_Click");
                Assert.True(closed);
            }
        }

        [Theory]
        [InlineData(Format.esriACSII)]
        [InlineData(Format.dfs2)]
        public void DimensionLabelsForWorkingArea(Format format)
        {
            using (var driver = new FormDriver())
            {
                // A lower-left y off the cell lines, so x and y mixed up gives other cell counts.
                double xll = TestData.Xll, yll = TestData.Yll + 3;
                // The dfs2 file gets a projection string that is not UTM, so both formats are
                // cropped in plain grid units.
                driver.ChooseDem(format, format == Format.dfs2 ? TestData.WriteDfs2(TestData.Valleys(), "NON-UTM", xll, yll) : Asc(xll, yll));
                driver.Form.SetWorkingArea(xll + 25, yll + 35, xll + 147, yll + 118);
                driver.Get<NumericUpDown>("numericUpDown_ResamplingFactor").Value = 3;
                driver.Get<RadioButton>("radioButton_LoadPixelInWorkArea").Checked = true;
                Assert.Equal("(20,14)", Text(driver, "label_Raster_Source_Dimen"));
                Assert.Equal("(12,8)", Text(driver, "label_Raster_Cropped_Dimen"));
                Assert.Equal("(4,2)", Text(driver, "label_Raster_Crop_And_Resampled_Dimen"));
            }
        }
    }
}
