/*
 * Drives a two-page window for catchment delineation. The setup page chooses an elevation raster
 * (ESRI ASCII grid, a dfs2 item or a preprocessed file), an optional work-area crop, a resampling
 * factor and a coordinate system. button_PrepareForDelineation_Click builds a
 * CatchmentDelineationManager from that raster and registers again the branch, catchment and
 * outlet features the caller passed in. It then calls ConfigureThinkGeoMap, which rebuilds every
 * map overlay on top of those same feature collections. On the map page a single cursor state,
 * switched through ChangeCursorState, decides what map_MouseMove highlights and what
 * TrackOverlay_MapMouseClick or TrackOverlay_TrackEnded do; each edit goes to the manager and to
 * the shared collections before the overlay is redrawn. Preprocessing progress arrives through
 * PreProcessEvent, whose handler pumps the message loop so the cancel button can be clicked during
 * a run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Generic.DfsSelection.Constraints;
using LANNOLOR.Generic.DfsSelection.GUI;
using LANNOLOR.Generic.MikeZero.MzFC;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.MHydro.CatchmentDelineation.Engine;
using LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties;
using LANNOLOR.MapSuite.Core;
using LANNOLOR.Solutions.GISManager.Common;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    public partial class DelineateForm : Form
    {
        /// <summary>
        /// Percentages handed to the map's ZoomIn and ZoomOut. The two directions use different
        /// amounts, so one zoom in followed by one zoom out need not return to the scale the view
        /// started at.
        /// </summary>
        const int c_iZoomInFactor = 60;  // 60%
        const int c_iZoomOutFactor = 20;  // 20%
        /// <summary>
        /// Share of the current view that each arrow button moves the map in Pan, so two clicks in
        /// the same direction move it by a whole view.
        /// </summary>
        const int c_iPanPercentage = 50;  // 50%

        /// <summary>
        /// Keys for the overlays and layers added in ConfigureThinkGeoMap. The click and mouse-move
        /// handlers find the same overlays and layers again through these constants, so lookups
        /// must go through them and not through literal strings.
        /// </summary>
        private const string staticBranchOverlayName = "staticBranchOverlay";
        private const string staticCatchmentOverlayName = "staticCatchmentOverlay";
        private const string highlightOverlayName = "HighlightOverlay";
        private const string highlightLayerName = "HighlightLayer";
        private const string branchFeatureLayerName = "branchFeatureLayer";
        private const string catchmentFeatureLayerName = "catchmentFeatureLayer";
        private const string catchmentOutletLayerName = "catchmentOutletLayer";

        /// <summary>
        /// Number of the item inside a dfs2 file that holds elevation. It starts at 1 and is
        /// replaced by the first item picked in the dfs2 selection dialog, and both the header read
        /// and the full read use it.
        /// </summary>
        private int _itemNoDfs = 1;

        /// <summary>
        /// Shapefile layers handed in through AddShapeFileFeatureLayer. They reach the map only
        /// when ConfigureThinkGeoMap next runs, where each one may get a new projection.
        /// </summary>
        private Collection<ShapeFileFeatureLayer> _shapeFileOverlays;
        /// <summary>
        /// Replaced by a new instance on every raw-raster preprocessing run and set to null after a
        /// failed or canceled run, so code that reads DelineationData can find it unprepared or
        /// null.
        /// </summary>
        private CatchmentDelineationManager _catchmentDelineationManager;
        /// <summary>
        /// The branch, catchment and outlet collections are the caller's instances, not copies, so
        /// every add or remove made on the map is seen by the caller. The map layers built in
        /// ConfigureThinkGeoMap also read these same instances.
        /// </summary>
        private Collection<Feature> _branchFeatures;
        private Collection<Feature> _catchmentFeatures = new Collection<Feature>();
        private Collection<Feature> _catchmentOutletFeatures = new Collection<Feature>();
        /// <summary>
        /// Point on a branch found by map_MouseMove in delineation mode. A click uses it only while
        /// _SnappingState is SNAPPING, and an older value can stay here after snapping is lost.
        /// </summary>
        private PointShape _SnappingPointAtBranch;
        /// <summary>
        /// Set by the cancel button and read in UpdatePreProcessProgressBar after each progress
        /// event of a run.
        /// </summary>
        private bool _cancelPreproccessingFlag;
        /// <summary>
        /// Guards button_PrepareForDelineation_Click against starting a second run. That can happen
        /// because progress updates call Application.DoEvents, which lets further clicks through
        /// while a run is still going.
        /// </summary>
        private bool _preprocessingInProgress;

        /// <summary>
        /// Read only in DelineateForm_Load, so it must be set before the form is shown. When true,
        /// the delineate button is hidden and the form is titled for river tracing.
        /// </summary>
        public bool RiverTracingOnly;


        /// <summary>
        /// Keeps the caller's feature collections by reference. No raster is loaded here, and the
        /// manager made here is replaced as soon as a raw raster is preprocessed.
        /// </summary>
        public DelineateForm(Collection<Feature> branchFeatures, Collection<Feature> catchmentFeatures, 
                             Collection<Feature> catchmentOutletFeatures)
        {
            InitializeComponent();
            this._shapeFileOverlays = new Collection<ShapeFileFeatureLayer>();
            this._catchmentDelineationManager = new CatchmentDelineationManager();
            this._branchFeatures = branchFeatures;
            this._catchmentFeatures = catchmentFeatures;
            this._catchmentOutletFeatures = catchmentOutletFeatures;
        }

        /// <summary>
        /// Projection string of the caller's feature data. An empty value or "NON-UTM" hides the
        /// work-area coordinate labels, and in GetReprojection_FeatureToRaster it is the source
        /// side when work-area corners are converted to the raster's system.
        /// </summary>
        public string MapProjection_Feature { get; set; }
        /// <summary>
        /// Projection string of the elevation raster, filled from a dfs2 file header or from the
        /// projection dialog. An empty string means no raster projection is known.
        /// </summary>
        private string _mapProjection_SourceRaster = string.Empty;

        /// <summary>
        /// Get the Help Topic ID for the user manual
        /// </summary>
        public int HelpTopicID
        {
            // Gives the setup topic whenever the map page is not the selected tab, which includes
            // the time before the map tab has been added.
            get
            {
                // Catchment delineation and pre-processing
                if (tabPageMap != tabControl.SelectedTab)
                    return (int)HelpTopicDefinition.HelpTopicIDS.ID_CatchmentDelineation_SETUP;
                
                // Map for editing
                return (int)HelpTopicDefinition.HelpTopicIDS.ID_CatchmentDelineation_MAP;
            }
        }

        private void DelineateForm_Load(object sender, EventArgs e)
        {
            // The order of this list sets the order in the combo box, and the ASCII entry at index
            // 0 becomes the first selection.
            var kildeTypeItems = new List<RasterFormat>
            {
                new RasterFormat(RasterFormat.rasterFormatType.esriACSII, 
                                 LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_Raster_ESRI_ASC),
                new RasterFormat(RasterFormat.rasterFormatType.preprocessedDEM, 
                                 LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_Raster_Preprocessed),
                new RasterFormat(RasterFormat.rasterFormatType.dfs2, 
                                 LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_Raster_DFS2),  
            };
            // DisplayMember and ValueMember name RasterFormat properties by string, so renaming
            // those properties breaks the binding without a compile error.
            this.comboBox_RasterFormat.DataSource = kildeTypeItems;
            this.comboBox_RasterFormat.DisplayMember = "Name";
            this.comboBox_RasterFormat.ValueMember = "Value";
            this.comboBox_RasterFormat.SelectedItem = kildeTypeItems[0];

            // The map page is taken out at load and only added again by ShowMapTabPage after a
            // raster has been prepared, so the map controls cannot be reached before the first
            // successful run.
            this.tabControl.TabPages.Remove(this.tabPageMap);

            // River tracing only when this flag is set
            if (this.RiverTracingOnly)
            {
                // Only the delineate button is hidden; the trace, digitize, update and remove
                // buttons stay visible.
                this.btn_CatchmentDelineate.Visible = false;
                this.Text = "River tracing";
                this.toolStripButtonUndo.ToolTipText = "Remove the last added branch";
            }
        }

        private void toolStripButtonPan_Click(object sender, EventArgs e)
        {
            // Pan mode goes through ChangeCursorState, so leaving digitize mode also unsubscribes
            // its TrackEnded handler and stops polygon tracking.
            ChangeCursorState(cursorStateEnum.NONE);
        }

        private void toolStripButtonZoomIn_Click(object sender, EventArgs e)
        {
            this.map.ZoomIn(c_iZoomInFactor);
            this.map.Refresh();
        }

        private void toolStripButtonZoomOut_Click(object sender, EventArgs e)
        {
            this.map.ZoomOut(c_iZoomOutFactor);
            this.map.Refresh();
        }

        /// <summary>
        /// Fits the view to the elevation raster. The cursor is restored in finally, and any
        /// failure, such as data not being prepared, is shown in a message box.
        /// </summary>
        private void toolStripButtonFullExtent_Click(object sender, EventArgs e)
        {
            var prevCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // X values come from the left and right edges and Y values from the bottom and top
                // edges of the raster's extent.
                var Xll = this._catchmentDelineationManager.DelineationData.ElevationRaster.Extent.UpperLeftPoint.X;
                var Xur = this._catchmentDelineationManager.DelineationData.ElevationRaster.Extent.UpperRightPoint.X;
                var Yll = this._catchmentDelineationManager.DelineationData.ElevationRaster.Extent.LowerRightPoint.Y;
                var Yur = this._catchmentDelineationManager.DelineationData.ElevationRaster.Extent.UpperRightPoint.Y;

                // RectangleShape takes the upper-left corner (Xll, Yur) and then the lower-right
                // corner (Xur, Yll). For x from 500000 to 510000 and y from 6200000 to 6210000
                // that is (500000, 6210000, 510000, 6200000).
                var extent = new RectangleShape(Xll, Yur, Xur, Yll);
                // SetMapExtent snaps this rectangle to a zoom level, so the shown area can be a
                // little larger than the raster.
                this.SetMapExtent(extent);
                this.map.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.Cursor = prevCursor;
            }
        }

        private void toolStripButtonUp_Click(object sender, EventArgs e)
        {
            this.Pan(PanDirection.Up);
        }

        private void toolStripButtonDown_Click(object sender, EventArgs e)
        {
            this.Pan(PanDirection.Down);
        }

        private void toolStripButtonLeft_Click(object sender, EventArgs e)
        {
            this.Pan(PanDirection.Left);
        }

        private void toolStripButtonRight_Click(object sender, EventArgs e)
        {
            this.Pan(PanDirection.Right);
        }

        /// <summary>
        /// Shared by the four arrow buttons. It moves the view by c_iPanPercentage of its size in
        /// the given direction and shows any failure in a message box instead of throwing.
        /// </summary>
        private void Pan(PanDirection direction)
        {
            var prevCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                this.map.Pan(direction, c_iPanPercentage);
                this.map.Refresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.Cursor = prevCursor;
            }
        }

        private void toolStripButtonUndo_Click(object sender, EventArgs e)
        {
            throw new NotImplementedException("Undo not supported");
        }

        /// <summary>
        /// Editing mode of the map page. Only one is active at a time, and it decides what mouse
        /// moves highlight and what clicks do.
        /// </summary>
        private enum cursorStateEnum
        {
            NONE,
            RIVER_TRACE,
            CATCHMENT_DELINEATE,
            CATCHMENT_DIGITIZE,
            CATCHMENT_UPDATE,
            CATCHMENT_REMOVE
        }

        /// <summary>
        /// Changed through ChangeCursorState, and also reset to NONE directly by
        /// ConfigureThinkGeoMap when the map is rebuilt.
        /// </summary>
        private cursorStateEnum _cursorState = cursorStateEnum.NONE;

        /// <summary>
        /// Whether the last mouse move in delineation mode found a branch point where a catchment
        /// may be added. It is UNKNOWN until the first such move after the map is built.
        /// </summary>
        enum snappingState
        {
            UNKNOWN,
            NOT_SNAPPING,
            SNAPPING
        }
        snappingState _SnappingState = snappingState.UNKNOWN;


        /// <summary>
        /// Switches the editing mode. Asking for the mode that is already active turns editing off
        /// (NONE), so each start button also acts as its own stop button.
        /// </summary>
        private void ChangeCursorState(cursorStateEnum newState)
        {
            // Leaving digitize mode unsubscribes TrackEnded and drops any half-drawn polygon. This
            // runs before the toggle test, so pressing Digitize again while digitizing also cleans
            // up and then ends in NONE.
            if (this._cursorState == cursorStateEnum.CATCHMENT_DIGITIZE)
            {
                // need to clean up on exiting CATCHMENT_DIGITIZE state
                this.map.TrackOverlay.TrackEnded -= this.TrackOverlay_TrackEnded;
                this.map.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
                this.map.Refresh(this.map.TrackOverlay);
            }
            
            if (this._cursorState == newState)
                newState = cursorStateEnum.NONE;

            // Every editing mode uses the cross cursor, but only digitizing turns on polygon
            // tracking. In the other modes map clicks therefore arrive as single points at
            // TrackOverlay_MapMouseClick.
            if (newState == cursorStateEnum.RIVER_TRACE)
            {
                this.Cursor = Cursors.Cross;
                this.map.TrackOverlay.TrackMode = TrackMode.None;
            }
            else if (newState == cursorStateEnum.CATCHMENT_DELINEATE)
            {
                this.Cursor = Cursors.Cross;
                this.map.TrackOverlay.TrackMode = TrackMode.None;
            }
            else if (newState == cursorStateEnum.CATCHMENT_DIGITIZE)
            {
                this.Cursor = Cursors.Cross;
                this.map.TrackOverlay.TrackMode = TrackMode.Polygon;
                // Paired with the removal at the top of this method, which runs when digitize mode
                // is left.
                this.map.TrackOverlay.TrackEnded += this.TrackOverlay_TrackEnded;
            }
            else if (newState == cursorStateEnum.CATCHMENT_REMOVE)
            {
                this.Cursor = Cursors.Cross;
                this.map.TrackOverlay.TrackMode = TrackMode.None;
            }
            else if (newState == cursorStateEnum.CATCHMENT_UPDATE)
            {
                this.Cursor = Cursors.Cross;
                this.map.TrackOverlay.TrackMode = TrackMode.None;
            }
            else
            {
                this.Cursor = Cursors.Default;
                this.map.TrackOverlay.TrackMode = TrackMode.None;
            }

            // The button texts are read from _cursorState, so the new state must be stored before
            // SetTracingButtonTexts runs.
            this._cursorState = newState;
            this.SetTracingButtonTexts();
        }

        /// <summary>
        /// The five mode buttons differ only in the state they pass; errors are shown in a message
        /// box instead of leaving the click handler.
        /// </summary>
        private void btn_BranchTrace_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCursorState(cursorStateEnum.RIVER_TRACE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_CatchmentDelineate_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCursorState(cursorStateEnum.CATCHMENT_DELINEATE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_CatchmentDigitize_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCursorState(cursorStateEnum.CATCHMENT_DIGITIZE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_CatchmentUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCursorState(cursorStateEnum.CATCHMENT_UPDATE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_CatchmentRemove_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCursorState(cursorStateEnum.CATCHMENT_REMOVE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns every polygon drawn in digitize mode into a catchment. The polygon's first vertex
        /// becomes its outlet point, both features get new GUID ids, and the catchment's OutletId
        /// column links it to the outlet feature before the manager is given the catchment under
        /// the same id.
        /// </summary>
        private void TrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            foreach (var feature in this.map.TrackOverlay.TrackShapeLayer.InternalFeatures)
            {
                var catchmentPolygon = feature.GetShape() as PolygonShape;

                // Polygons without outer-ring vertices are skipped and leave nothing behind in the
                // collections or the manager.
                if (catchmentPolygon.OuterRing != null && catchmentPolygon.OuterRing.Vertices.Count > 0)
                {
                    var outletPoint = new PointShape(catchmentPolygon.OuterRing.Vertices[0]);
                    // Wrapped as a multipolygon because AddNewCatchmentFromPolygon takes a
                    // MultipolygonShape, which matches how catchments are read back in
                    // button_PrepareForDelineation_Click.
                    var catchment = new MultipolygonShape();
                    catchment.Polygons.Add(catchmentPolygon);
                    var outletFeature = new Feature(outletPoint);
                    outletFeature.Id = Guid.NewGuid().ToString();
                    this._catchmentOutletFeatures.Add(outletFeature);
                    var catchmentFeature = new Feature(catchment);
                    catchmentFeature.Id = Guid.NewGuid().ToString();
                    catchmentFeature.ColumnValues["OutletId"] = outletFeature.Id;
                    this._catchmentFeatures.Add(catchmentFeature);
                    this._catchmentDelineationManager.AddNewCatchmentFromPolygon(catchment, outletPoint, catchmentFeature.Id);
                }
            }

            // Clearing the track layer removes the drawn outline, and the catchment overlay is
            // redrawn so the new catchment appears from _catchmentFeatures.
            this.map.TrackOverlay.TrackShapeLayer.InternalFeatures.Clear();
            this.map.Refresh(this.map.TrackOverlay);
            this.map.Refresh(this.map.Overlays[staticCatchmentOverlayName]);
        }

        /// <summary>
        /// Handles single clicks on the map according to _cursorState; in NONE and digitize modes
        /// no branch here matches and the click does nothing. The clicked world position comes from
        /// the interaction arguments, not from screen pixels.
        /// </summary>
        private void TrackOverlay_MapMouseClick(object sender, MapMouseClickInteractiveOverlayEventArgs e)
        {
            var prevCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                var extentX = e.InteractionArguments.WorldX;
                var extentY = e.InteractionArguments.WorldY;
                var extent_point = new PointShape(extentX, extentY);

                // River tracing: the manager traces a branch from the clicked upstream point. The
                // feature is added only when the manager reports success, but the branch overlay
                // is redrawn either way.
                if (this._cursorState == cursorStateEnum.RIVER_TRACE)
                {
                    var branchId = System.Guid.NewGuid().ToString();
                    LineShape branch;
                    if (this._catchmentDelineationManager.AddNewBranchFromUpstreamPoint(extent_point, branchId, out branch))
                    {
                        var newBranchFeature = new Feature(branch);
                        this._branchFeatures.Add(newBranchFeature);
                    }

                    // Marks the branch overlay as changed so the following Refresh draws the new
                    // branch instead of what was drawn before.
                    this.map.Overlays[staticBranchOverlayName].Lock.IsDirty = true;
                    this.map.Refresh(this.map.Overlays[staticBranchOverlayName]);
                }
                else if (this._cursorState == cursorStateEnum.CATCHMENT_DELINEATE)
                {
                    // Clicks in delineation mode act only when the last mouse move found an
                    // allowed point on a branch; otherwise the click is ignored.
                    if (_SnappingState == snappingState.SNAPPING)
                    {
                        // SNAPPING is only set together with _SnappingPointAtBranch in
                        // map_MouseMove, so a null point here means that pairing was broken.
                        if (_SnappingPointAtBranch == null)
                        {
                            throw new Exception("Application programmer error\n Snapping point is undefined");
                        }
                        var catchmentId = System.Guid.NewGuid().ToString();
                        MultipolygonShape subCatchmentToAdd = null;
                        string updatedCatchmentId = null;
                        MultipolygonShape newUpdatedCatchmentJA = null;
                        // Holding Ctrl while clicking passes false, turning off the flow-direction
                        // correction for this one catchment.
                        bool bCorrectErrorInFlowDirectionMatrix = (Control.ModifierKeys != Keys.Control);
                        // Besides the new sub-catchment, the manager may return the id and new
                        // geometry of one existing catchment it changed; a null or empty id means
                        // no other catchment changed.
                        this._catchmentDelineationManager.AddNewCatchmentFromOutletPoint(this._SnappingPointAtBranch, 
                                                                                         bCorrectErrorInFlowDirectionMatrix, 
                                                                                         catchmentId, 
                                                                                         out subCatchmentToAdd, 
                                                                                         out updatedCatchmentId,
                                                                                         out newUpdatedCatchmentJA);
                        var newOutletFeature = new Feature(this._SnappingPointAtBranch);
                        newOutletFeature.Id = Guid.NewGuid().ToString();
                        this._catchmentOutletFeatures.Add(newOutletFeature);

                        // The feature is built from well-known binary with catchmentId as its id,
                        // the same id given to the manager, so later update and remove clicks can
                        // match map features with manager catchments.
                        var newAddedCatchmentFeature = new Feature(subCatchmentToAdd.GetWellKnownBinary(), catchmentId);
                        newAddedCatchmentFeature.ColumnValues["OutletId"] = newOutletFeature.Id;
                        this._catchmentFeatures.Add(newAddedCatchmentFeature);
                        if (!string.IsNullOrEmpty(updatedCatchmentId))
                        {
                            // The changed catchment keeps its id and its OutletId; only the
                            // geometry is swapped, by removing the old feature and adding a new
                            // one. First throws if no feature in the collection has that id.
                            var updatedCatchmentFeature = this._catchmentFeatures.First(item => item.Id == updatedCatchmentId);
                            this._catchmentFeatures.Remove(updatedCatchmentFeature);
                            var newCatchmentfeature = new Feature(newUpdatedCatchmentJA.GetWellKnownBinary(), updatedCatchmentId);
                            newCatchmentfeature.ColumnValues["OutletId"] = updatedCatchmentFeature.ColumnValues["OutletId"];
                            this._catchmentFeatures.Add(newCatchmentfeature);
                        }

                        // The highlighted branch and snap point are cleared so they are not left
                        // drawn over the new catchment.
                        var highlightLayer = (InMemoryFeatureLayer)this.map.FindFeatureLayer(highlightLayerName);
                        highlightLayer.InternalFeatures.Clear();

                        this.map.Refresh(this.map.Overlays[highlightOverlayName]);
                        this.map.Refresh(this.map.Overlays[staticCatchmentOverlayName]);
                    }
                }
                else if (this._cursorState == cursorStateEnum.CATCHMENT_UPDATE)
                {
                    // Update mode: every catchment that contains the clicked point is recomputed
                    // by the manager.
                    var highlightLayer = (InMemoryFeatureLayer)this.map.FindFeatureLayer(highlightLayerName);
                    highlightLayer.InternalFeatures.Clear();

                    // Update catchment features
                    FeatureLayer catchmentLayer = this.map.FindFeatureLayer(catchmentFeatureLayerName);
                    catchmentLayer.Open();
                    // Get the X , Y values and find the shapes at that point.
                    Collection<Feature> catchmentFeatures = catchmentLayer.FeatureSource.SpatialQuery(extent_point, QueryType.Contains, new string[0]);
                    if (catchmentFeatures.Count > 0)
                    {
                        var catchmentIdList = new List<string>(catchmentFeatures.Count);
                        foreach (Feature catchmentFeature in catchmentFeatures)
                        {
                            catchmentIdList.Add(catchmentFeature.Id);
                        }

                        // The loop below pairs newCatchmentShapes[i] with catchmentIdList[i], so
                        // the manager's result has to keep the order of the id list it was given.
                        var newCatchmentShapes = this._catchmentDelineationManager.UpdateCatchmentShapes(catchmentIdList);

                        for (int i = 0; i < catchmentIdList.Count; i++)
                        {
                            // Each replacement keeps the old id and OutletId; the outlet feature
                            // itself is left as it was.
                            var updatedCatchmentFeature = this._catchmentFeatures.First(item => item.Id == catchmentIdList[i]);
                            this._catchmentFeatures.Remove(updatedCatchmentFeature);
                            var newCatchmentFeature = new Feature(newCatchmentShapes[i].GetWellKnownBinary(), catchmentIdList[i]);
                            newCatchmentFeature.ColumnValues["OutletId"] = updatedCatchmentFeature.ColumnValues["OutletId"];
                            this._catchmentFeatures.Add(newCatchmentFeature);
                        }
                    }

                    this.map.Refresh(this.map.Overlays[highlightOverlayName]);
                    this.map.Refresh(this.map.Overlays[staticCatchmentOverlayName]);
                }
                else if (this._cursorState == cursorStateEnum.CATCHMENT_REMOVE)
                {
                    // Remove mode: the same point query as in update mode, but the matching
                    // catchments are dropped from the manager and then from _catchmentFeatures.
                    var highlightLayer = (InMemoryFeatureLayer)this.map.FindFeatureLayer(highlightLayerName);
                    highlightLayer.InternalFeatures.Clear();

                    // Update catchment features
                    FeatureLayer catchmentLayer = this.map.FindFeatureLayer(catchmentFeatureLayerName);
                    catchmentLayer.Open();
                    // Get the X , Y values and find the shapes at that point.
                    Collection<Feature> catchmentFeatures = catchmentLayer.FeatureSource.SpatialQuery(extent_point, QueryType.Contains, new string[0]);
                    if (catchmentFeatures.Count > 0)
                    {
                        var catchmentIdList = new List<string>(catchmentFeatures.Count);
                        foreach (Feature catchmentFeature in catchmentFeatures)
                        {
                            catchmentIdList.Add(catchmentFeature.Id);
                        }

                        this._catchmentDelineationManager.RemoveCatchmentShapes(catchmentIdList);

                        for (int i = 0; i < catchmentIdList.Count; i++)
                        {
                            // Only catchment features are removed here; their outlet features stay
                            // in _catchmentOutletFeatures and keep being drawn on the outlet
                            // layer.
                            var removedCatchmentFeature = this._catchmentFeatures.First(item => item.Id == catchmentIdList[i]);
                            this._catchmentFeatures.Remove(removedCatchmentFeature);
                        }
                    }

                    this.map.Refresh(this.map.Overlays[highlightOverlayName]);
                    this.map.Refresh(this.map.Overlays[staticCatchmentOverlayName]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = prevCursor;
            }
        }

        /// <summary>
        /// Runs on every mouse move. It shows the world position and the raster cell under the
        /// cursor, then in delineation, update or remove mode refills the highlight layer. It reads
        /// the prepared manager's rasters, and any exception is shown in a message box.
        /// </summary>
        private void map_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Screen pixels are turned into world coordinates from the current extent and
                // control size; a 1000-pixel-wide map showing a 10000 m wide extent gives 10 m per
                // pixel.
                var extent_point = ExtentHelper.ToWorldCoordinate(this.map.CurrentExtent, e.X, e.Y, this.map.Width, this.map.Height);
                this.label_xy_worldcoord.Text = string.Format("({0:F1}, {1:F1})", extent_point.X, extent_point.Y);

                var pnt = new LANNOLOR.Solutions.GISManager.Common.Point(extent_point.X, extent_point.Y);
                // FloorX and FloorY give the whole-cell indices used for the lake and direction
                // lookups, while ix and iy are printed with one decimal.
                var pix = this._catchmentDelineationManager.DelineationData.ElevationRaster.MapToPixel(pnt);
                // Lake cells report their lake level; every other cell reports its
                // steepest-descent direction from the direction raster.
                if (this._catchmentDelineationManager.DelineationData.LakeRaster.IsLake(pix))
                {
                    double dz = this._catchmentDelineationManager.DelineationData.LakeRaster.GetLakeLevel(pix.FloorX, pix.FloorY);
                    label_ij_CellCoord.Text = string.Format("({0:F1}, {1:F1})  Z = {2}  Lake pixel. Lake level: {3}",
                        pix.ix, pix.iy,
                        this._catchmentDelineationManager.DelineationData.ElevationRaster.GetZValueStr(pix),
                        dz);
                }
                else
                {
                    label_ij_CellCoord.Text = string.Format("({0:F1}, {1:F1})  Z = {2}  Direction of stepest descent: {3}",
                        pix.ix, pix.iy,
                        this._catchmentDelineationManager.DelineationData.ElevationRaster.GetZValueStr(pix),
                        this._catchmentDelineationManager.DelineationData.DirectionRaster.StepestDescentDirectionStr(pix.FloorX, pix.FloorY));
                }

                if (this._cursorState == cursorStateEnum.CATCHMENT_DELINEATE)
                {
                    // The write lock on the highlight overlay is held while its in-memory features
                    // are cleared and refilled, and it is released in finally even if the query
                    // throws.
                    this.map.Overlays[highlightOverlayName].Lock.EnterWriteLock();
                    try
                    {
                        // Get shape information from branch layer
                        FeatureLayer branchLayer = this.map.FindFeatureLayer(branchFeatureLayerName);
                        // The snap tolerance is five screen pixels turned into map units. With a
                        // 10000 m wide extent in a 1000 pixel control, one pixel is 10 m and the
                        // tolerance is 50 m, so it shrinks as the user zooms in.
                        int pixel_tolerance = 5;
                        var tolerance = this.map.CurrentExtent.Width / this.map.Width * pixel_tolerance;

                        var highlightLayer = (InMemoryFeatureLayer)this.map.FindFeatureLayer(highlightLayerName);

                        branchLayer.Open();

                        // Clear previous search result
                        highlightLayer.InternalFeatures.Clear();

                        // Search for lines within specified distance 
                        Collection<Feature> branchFeatures = branchLayer.FeatureSource.GetFeaturesWithinDistanceOf(extent_point, GeographyUnit.Meter, DistanceUnit.Meter, tolerance, new string[0]);
                        // When several branches lie within the tolerance, only the first one
                        // returned is used.
                        if (branchFeatures.Count > 0)
                        {
                            Feature branchFeature = branchFeatures[0];
                            var branchShape = branchFeature.GetShape() as LineShape;

                            // The mouse position is replaced by the nearest point on that branch.
                            var projectedPoint = branchShape.GetClosestPointTo(extent_point, GeographyUnit.Meter);
                            var firstPoint = new PointShape(branchShape.Vertices[0].X, branchShape.Vertices[0].Y);
                            // dist1 is the projected point's distance to the line and dist2 its
                            // distance to the first vertex. When they are equal, for example both
                            // 0 m because the projection landed on that vertex, the point is
                            // replaced by the exact first-vertex coordinates.
                            var dist1 = projectedPoint.GetDistanceTo(branchShape, GeographyUnit.Meter, DistanceUnit.Meter);
                            var dist2 = projectedPoint.GetDistanceTo(firstPoint, GeographyUnit.Meter, DistanceUnit.Meter);
                            if (dist1 == dist2)
                            {
                                // snapping to the head of the feature
                                projectedPoint = firstPoint;
                            }

                            // The manager decides whether a catchment may start at this point.
                            // Only then is the point stored and the branch and point highlighted;
                            // otherwise the highlight layer stays empty.
                            bool bCanAddCatchment = this._catchmentDelineationManager.CanAddCatchmentAtPoint(projectedPoint);
                            if (bCanAddCatchment)
                            {
                                _SnappingPointAtBranch = projectedPoint;
                                highlightLayer.InternalFeatures.Add(branchFeatures[0]);
                                highlightLayer.InternalFeatures.Add(new Feature(this._SnappingPointAtBranch));
                                this._SnappingState = snappingState.SNAPPING;
                            }
                            else
                            {
                                this._SnappingState = snappingState.NOT_SNAPPING;
                            }
                        }
                        else
                        {
                            this._SnappingState = snappingState.NOT_SNAPPING;
                        }
                        // The branch layer opened for the query is closed again before the overlay
                        // is redrawn.
                        branchLayer.Close();

                        this.map.Refresh(this.map.Overlays[highlightOverlayName]);
                    }
                    finally
                    {
                        this.map.Overlays[highlightOverlayName].Lock.ExitWriteLock();
                    }
                }
                else if ((this._cursorState == cursorStateEnum.CATCHMENT_UPDATE)
                    || (this._cursorState == cursorStateEnum.CATCHMENT_REMOVE))
                {
                    // Update and remove share this preview: every catchment containing the cursor
                    // is copied into the highlight layer, showing which catchments a click would
                    // change.
                    this.map.Overlays[highlightOverlayName].Lock.EnterWriteLock();
                    try
                    {
                        // Get shape information from layer
                        FeatureLayer catchmentLayer = this.map.FindFeatureLayer(catchmentFeatureLayerName);

                        var highlightLayer = (InMemoryFeatureLayer)this.map.FindFeatureLayer(highlightLayerName);

                        catchmentLayer.Open();

                        // Clear previous search result
                        highlightLayer.InternalFeatures.Clear();
                        // Get the X , Y values and find the shapes at that point.                        
                        Collection<Feature> catchmentFeatures = catchmentLayer.FeatureSource.SpatialQuery(extent_point, QueryType.Contains, new string[0]);
                        foreach (Feature catchmentFeature in catchmentFeatures)
                        {
                            highlightLayer.InternalFeatures.Add(catchmentFeature);
                        }

                        catchmentLayer.Close();

                        this.map.Refresh(this.map.Overlays[highlightOverlayName]);
                    }
                    finally
                    {
                        this.map.Overlays[highlightOverlayName].Lock.ExitWriteLock();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Brings the setup controls in line with the chosen raster format, the cropping choice,
        /// the projection radio buttons and the feature projection. It reads no files and only sets
        /// control properties, so it can be called after every setup change.
        /// </summary>
        private void SetControlStates()
        {
            var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;
            // Cropping, resampling and coordinate-system choices are hidden for a preprocessed
            // file, since the preprocessed branch of button_PrepareForDelineation_Click reads none
            // of them.
            if (item.Value == RasterFormat.rasterFormatType.preprocessedDEM)
            {
                this.groupBox_Cropping.Visible = false;
                this.groupBox_Resampling.Visible = false;
                this.groupBox_CoordSys.Visible = false;
            }
            else
            {
                this.groupBox_Cropping.Visible = true;
                this.groupBox_Resampling.Visible = true;
                this.groupBox_CoordSys.Visible = true;
            }

            string demLabel = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_Digital_Elevation_Model;
            if (item.Value == RasterFormat.rasterFormatType.preprocessedDEM)
                demLabel = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_Preprocessed_Digital_Elevation_Model;
            this.label_DEM.Text = demLabel;

            // Saving is offered only for raw rasters, since the save writes the result of
            // preprocessing one.
            this.button_Save_PreProcesData.Visible = (item.Value != RasterFormat.rasterFormatType.preprocessedDEM);
            this.button_PrepareForDelineation.Text = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PreprocessAndStartEdit;
            if (item.Value == RasterFormat.rasterFormatType.preprocessedDEM)
                this.button_PrepareForDelineation.Text = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_LoadPPDemAndStartEdit;

            // The four corner boxes accept typing only while the work-area option is chosen.
            var bOpenRestrictedPart = this.radioButton_LoadPixelInWorkArea.Checked;
            this.textBox_LLX.ReadOnly = !bOpenRestrictedPart;
            this.textBox_LLY.ReadOnly = !bOpenRestrictedPart;
            this.textBox_URX.ReadOnly = !bOpenRestrictedPart;
            this.textBox_URY.ReadOnly = !bOpenRestrictedPart;

            // The browse button is enabled only for the explicit projection option. With no
            // projection the text is cleared; with either of the other options it shows the short
            // name of the stored raster projection, or nothing when none is stored.
            this.button_BrowseProjection.Enabled = this.radioButton_Projection.Checked;
            if (radioButton_NoProj.Checked)
            {
                this.textBox_Projection.Text = "";
            }
            else
            {
                if (!string.IsNullOrEmpty(this._mapProjection_SourceRaster))
                {
                    this.textBox_Projection.Text = MzPRJParser.ShortName(this._mapProjection_SourceRaster);
                }
                else
                {
                    this.textBox_Projection.Text = "";
                }
            }

            // "NON-UTM" is treated like an empty projection, so no work-area coordinate system is
            // shown for it.
            if (string.IsNullOrEmpty(this.MapProjection_Feature) || (this.MapProjection_Feature == "NON-UTM"))
            {
                this.label_WorkAreaCoordSys1.Visible = false;
                this.label_WorkAreaCoordSys2.Visible = false;
            }
            else
            {
                this.label_WorkAreaCoordSys1.Visible = true;
                this.label_WorkAreaCoordSys2.Visible = true;
                this.label_WorkAreaCoordSys2.Text = MzPRJParser.ShortName(this.MapProjection_Feature);
            }
        }

        /// <summary>
        /// Reads the projection from a dfs2 file header and, when one is found, selects the
        /// projection option and stores it as the raster projection. ASCII and preprocessed files
        /// leave all projection settings unchanged.
        /// </summary>
        public void SetProjectionControls()
        {
            var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;

            switch (item.Value)
            {
                case RasterFormat.rasterFormatType.esriACSII:
                case RasterFormat.rasterFormatType.preprocessedDEM:
                    break;

                case RasterFormat.rasterFormatType.dfs2:
                    int nx, ny;
                    double dx, dy, Rotation, Xll_DEM, Yll_DEM;
                    string strESRIProjection;
                    bool bSucces;
                    var source = this.textBox_DEM.Text;
                    Dfs2FileRasterElevationFactory.GetRasterInfo(source, _itemNoDfs, out nx, out ny, out dx, out dy, out Rotation, out Xll_DEM, out Yll_DEM, out strESRIProjection, out bSucces);
                    // A failed header read leaves every projection setting as it was.
                    if (bSucces)
                    {
                        // An empty or "NON-UTM" header clears the stored raster projection but
                        // keeps the current radio selection.
                        if (string.IsNullOrEmpty(strESRIProjection) || (strESRIProjection == "NON-UTM"))
                        {
                            this._mapProjection_SourceRaster = ""; 
                        }
                        else
                        {
                            // When this radio changes, its CheckedChanged runs SetControlStates
                            // with the old stored projection; the next two lines then put the new
                            // text and projection in place.
                            this.radioButton_Projection.Checked = true;
                            this.textBox_Projection.Text = MzPRJParser.ShortName(strESRIProjection);
                            this._mapProjection_SourceRaster = strESRIProjection;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the source size, the cropped size and the cropped-and-resampled size in cells for
        /// a raw raster, and shows the warning when the final grid is too large. Preprocessed files
        /// return at once.
        /// </summary>
        private void SetRasterDimensionControls()
        {
            // Convert.ToInt32 rounds the decimal value; the designer starts it at 1, which means
            // no resampling.
            int Resample = System.Convert.ToInt32(this.numericUpDown_ResamplingFactor.Value);

            var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;
            switch (item.Value)
            {
                case RasterFormat.rasterFormatType.esriACSII:
                case RasterFormat.rasterFormatType.dfs2:
                    break;

                case RasterFormat.rasterFormatType.preprocessedDEM:
                default:
                    return;
            }

            int nx, ny;
            double dx, dy, Rotation=0, Xll_DEM, Yll_DEM;
            string strESRIProjection;
            bool bSucces;
            var source = this.textBox_DEM.Text;
            if (item.Value == RasterFormat.rasterFormatType.dfs2)
            {
                Dfs2FileRasterElevationFactory.GetRasterInfo(source, _itemNoDfs, out nx, out ny, out dx, out dy, out Xll_DEM, out Yll_DEM, out Rotation, out strESRIProjection, out bSucces);
            }
            else
            {
                // An ESRI ASCII header gives one cell size, so dy is set equal to dx and the grid
                // is taken as unrotated.
                EsriRasterASCII_DEMFactory.GetRasterInfo(source, out nx, out ny, out dx, out Xll_DEM, out Yll_DEM, out bSucces);
                dy = dx;
                Rotation = 0.0;
            }

            if (bSucces)
            {
                this.label_Raster_Source_Dimen.Text = string.Format("({0},{1})", nx, ny);
                int nx_crop = nx;
                int ny_crop = ny;

                // With a work area, the corners are converted into the raster's projection and
                // then into cell indices. The cropped size is the difference of the floored
                // indices, so a lower-left column of 100 and an upper-right column of 600 give 500
                // columns.
                if (this.radioButton_LoadPixelInWorkArea.Checked)
                {
                    double Xll_crop = System.Convert.ToDouble(this.textBox_LLX.Text);
                    double Yll_crop = System.Convert.ToDouble(this.textBox_LLY.Text);
                    double Xur_crop = System.Convert.ToDouble(this.textBox_URX.Text);
                    double Yur_crop = System.Convert.ToDouble(this.textBox_URY.Text);

                    this.ReprojectWorkingAreaCoordinates(ref Xll_crop, ref Yll_crop, ref Xur_crop, ref Yur_crop);

                    var pll = BaseRaster.MapToPixel(Xll_crop, Yll_crop, dx, dy, Rotation, Xll_DEM, Yll_DEM);
                    var pur = BaseRaster.MapToPixel(Xur_crop, Yur_crop, dx, dy, Rotation, Xll_DEM, Yll_DEM);
                    nx_crop = pur.FloorX - pll.FloorX;
                    ny_crop = pur.FloorY - pll.FloorY;
                }
                
                this.label_Raster_Cropped_Dimen.Text = string.Format("({0},{1})", nx_crop, ny_crop);

                // Integer division drops partial cells, so 7001 columns with factor 2 become 3500.
                int nx_crop_resamle = nx_crop / Resample;
                int ny_crop_resamle = ny_crop / Resample;
                int N = nx_crop_resamle * ny_crop_resamle;
                var N_max = 25000000; //dvs 5000 x 5000 - see limitations in MZ raster class
                // A 7000 x 6000 crop at factor 1 gives 42,000,000 cells and shows the warning; at
                // factor 2 it gives 3500 x 3000 = 10,500,000 cells and hides it.
                bool bRasterIsToBig = (N > N_max);
                this.label_Raster_Crop_And_Resampled_Dimen.Text = string.Format("({0},{1})", nx_crop_resamle, ny_crop_resamle);
                this.textBox_Warning.Visible = bRasterIsToBig;
            }
            else
            {
                // When the header cannot be read, the two derived sizes show (0,0) while the
                // source size and the warning keep their earlier state.
                this.label_Raster_Cropped_Dimen.Text = string.Format("({0},{1})", 0, 0);
                this.label_Raster_Crop_And_Resampled_Dimen.Text = string.Format("({0},{1})", 0, 0);
            }
        }

        /// <summary>
        /// Converts both work-area corners in place from the feature projection to the raster
        /// projection. When GetReprojection_FeatureToRaster returns null the values stay as typed;
        /// otherwise the projection is opened for the two conversions and closed afterwards.
        /// </summary>
        private void ReprojectWorkingAreaCoordinates(ref double Xll_crop, ref double Yll_crop, ref double Xur_crop, ref double Yur_crop)
        {
            PrjProjection crs = this.GetReprojection_FeatureToRaster();
            if (crs != null)
            {
                if (crs != null)
                {
                    crs.Open();
                }
                var pp = crs.ConvertToExternalProjection(Xll_crop, Yll_crop);
                Xll_crop = pp.X;
                Yll_crop = pp.Y;

                var pp2 = crs.ConvertToExternalProjection(Xur_crop, Yur_crop);
                Xur_crop = pp2.X;
                Yur_crop = pp2.Y;
                crs.Close();
            }
        }

        /// <summary>
        /// A format change only updates visibility and labels; the size labels and the projection
        /// are refreshed when a file is browsed.
        /// </summary>
        private void comboBox_RasterFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetControlStates();
        }

        /// <summary>
        /// Both cropping radios refresh the controls and the sizes, since the choice decides which
        /// corner boxes are editable and what the cropped size is.
        /// </summary>
        private void radioButton_LoadPixelInWorkArea_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStates();
            SetRasterDimensionControls();
        }

        private void radioButton_LoadAllPixels_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStates();
            SetRasterDimensionControls();
        }

        private void numericUpDown_ResamplingFactor_ValueChanged(object sender, EventArgs e)
        {
            SetRasterDimensionControls();
        }

        /// <summary>
        /// Corner edits are applied when the box loses focus, not on every keystroke.
        /// </summary>
        private void textBox_LLX_Leave(object sender, EventArgs e)
        {
            SetRasterDimensionControls();
        }

        private void textBox_LLY_Leave(object sender, EventArgs e)
        {
            SetRasterDimensionControls();
        }

        private void textBox_URX_Leave(object sender, EventArgs e)
        {
            SetRasterDimensionControls();
        }

        private void textBox_URY_Leave(object sender, EventArgs e)
        {
            SetRasterDimensionControls();
        }

        /// <summary>
        /// Opens the file picker that fits the selected format, then refreshes sizes, projection
        /// and control states whether or not a file was chosen.
        /// </summary>
        private void button_Browse_DEM_Click(object sender, EventArgs e)
        {
            var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;
            switch (item.Value)
            {
                case RasterFormat.rasterFormatType.esriACSII:
                    var dialog_DEM = new OpenFileDialog();
                    dialog_DEM.Filter = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_ASC_Filter;

                    if (dialog_DEM.ShowDialog() == DialogResult.OK)
                    {
                        this.textBox_DEM.Text = dialog_DEM.FileName;
                    }
                    break;

                case RasterFormat.rasterFormatType.preprocessedDEM:
                    var dialog_PPDD = new OpenFileDialog();
                    dialog_PPDD.Filter = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PPDD_Filter;
                    if (dialog_PPDD.ShowDialog() == DialogResult.OK)
                    {
                        this.textBox_DEM.Text = dialog_PPDD.FileName;
                    }
                    break;

                // For dfs2 the dialog asks for a two-dimensional item, and the first selected item
                // number becomes the elevation item.
                case RasterFormat.rasterFormatType.dfs2:
                    var dfsConstraints = new Constraints();
                    var dfsItemRequest = dfsConstraints.AddItemRequest();
                    dfsItemRequest.Dimensions = 2;
                    dfsItemRequest.SelectionDescr = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_DEM;
                    var selectDfsFileDialog = new SelectDfsFileDialog(dfsConstraints);
                    selectDfsFileDialog.Filter = "Elevation files(*.dfs2)|*.dfs2|All files(*.*)|*.*|";

                    if (selectDfsFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        this._itemNoDfs = selectDfsFileDialog.ItemNumbers[0];
                        this.textBox_DEM.Text = selectDfsFileDialog.FileName;
                    }
                    break;
            }

            // SetControlStates runs last so the projection text shows any projection that
            // SetProjectionControls has just read from the file.
            SetRasterDimensionControls();
            SetProjectionControls();
            SetControlStates();
        }

        /// <summary>
        /// A projection chosen in the dialog becomes the raster projection and its short name is
        /// shown; canceling leaves both unchanged.
        /// </summary>
        private void button_BrowseProjection_Click(object sender, EventArgs e)
        {
            var pr = new MzMapProjectionsDlg();

            if (pr.ShowDialog() == DialogResult.OK)
            {
                this.textBox_Projection.Text = MzPRJParser.ShortName(pr.MapProjection);
                _mapProjection_SourceRaster = pr.MapProjection;
            }
        }

        private void radioButton_NoProj_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStates();
        }

        private void radioButton_Projection_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStates();
        }

        /// <summary>
        /// Loads the chosen raster, preprocesses it in a new manager, registers the existing
        /// features again, builds the map and switches to the map page. Progress events pump
        /// messages during the run so the cancel button can still be used.
        /// </summary>
        private void button_PrepareForDelineation_Click(object sender, EventArgs e)
        {
            var prevCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;

                // A click that arrives through Application.DoEvents while a run is already going
                // is ignored.
                if (_preprocessingInProgress)
                    return;

                _preprocessingInProgress = true;

                // Cancel is offered only for raw rasters, whose runs report progress to
                // UpdatePreProcessProgressBar, where the cancel flag is read.
                if (item.Value == RasterFormat.rasterFormatType.preprocessedDEM)
                    this.button_CancelPreproccessing.Visible = false;
                else
                    this.button_CancelPreproccessing.Visible = true;
                // Refresh paints the button at once, since the long run below holds up normal
                // painting until progress events pump messages.
                this.button_CancelPreproccessing.Refresh();

                // The flag is cleared before each run so a cancel from an earlier run does not
                // stop this one.
                _cancelPreproccessingFlag = false;

                try
                {
                    bool isMetric;
                    switch (item.Value)
                    {
                        case RasterFormat.rasterFormatType.esriACSII:
                        case RasterFormat.rasterFormatType.dfs2:
                            ElevationRaster raster_DEM = null;

                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_ReadingDem;
                            this.preprocessProgressBar.Refresh();

                            //  Elevation dfs2-raster file + itemNo as input
                            if (item.Value == RasterFormat.rasterFormatType.dfs2)
                            {
                                raster_DEM = Dfs2FileRasterElevationFactory.OpenDfs2File(this.textBox_DEM.Text, this._itemNoDfs, out isMetric);
                            }
                            else
                            {
                                // Elevation ArcInfo Asci-raster file as input
                                raster_DEM = EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(this.textBox_DEM.Text, out isMetric);
                            }

                            // Four cases follow: crop then resample, crop only, resample only, or
                            // the raster as read. Cropping always comes before resampling.
                            bool bOpenRestrictedPart = this.radioButton_LoadPixelInWorkArea.Checked;
                            int Resample = System.Convert.ToInt32(this.numericUpDown_ResamplingFactor.Value);
                            // A factor of 1 means the raster is used at its own cell size.
                            bool bResample = Resample >= 2;

                            if (bOpenRestrictedPart)
                            {
                                double Xll_crop = System.Convert.ToDouble(this.textBox_LLX.Text);
                                double Yll_crop = System.Convert.ToDouble(this.textBox_LLY.Text);
                                double Xur_crop = System.Convert.ToDouble(this.textBox_URX.Text);
                                double Yur_crop = System.Convert.ToDouble(this.textBox_URY.Text);

                                this.ReprojectWorkingAreaCoordinates(ref Xll_crop, ref Yll_crop, ref Xur_crop, ref Yur_crop);

                                var p_ll = new LANNOLOR.Solutions.GISManager.Common.Point(Xll_crop, Yll_crop);
                                var p_ur = new LANNOLOR.Solutions.GISManager.Common.Point(Xur_crop, Yur_crop);

                                if (bResample)
                                {
                                    this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_CroppingDem;
                                    this.preprocessProgressBar.Refresh();
                                    var croppedRaster_DEM = raster_DEM.Cropping(p_ll, p_ur);

                                    this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_ResamplingDem;
                                    this.preprocessProgressBar.Refresh();
                                    var croppedResampledRaster_DEM = croppedRaster_DEM.Resample(Resample);

                                    bool bAdjustToHydroClosedPolygons = true;
                                    // A new manager for each run drops the branches and catchments
                                    // registered before; they are added again from the feature
                                    // collections below. The progress handler is attached before
                                    // PrepareForDelineation so its progress display and cancel
                                    // check apply to this run.
                                    this._catchmentDelineationManager = new CatchmentDelineationManager();
                                    this._catchmentDelineationManager.PreProcessEvent += _delineationEngine_PreProcessEvent;
                                    this._catchmentDelineationManager.PrepareForDelineation(croppedResampledRaster_DEM, bAdjustToHydroClosedPolygons);
                                }
                                else
                                {
                                    this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_CroppingDem;
                                    this.preprocessProgressBar.Refresh();
                                    var croppedRaster_DEM = raster_DEM.Cropping(p_ll, p_ur);

                                    bool bAdjustToHydroClosedPolygons = true;
                                    this._catchmentDelineationManager = new CatchmentDelineationManager();
                                    this._catchmentDelineationManager.PreProcessEvent += _delineationEngine_PreProcessEvent;
                                    this._catchmentDelineationManager.PrepareForDelineation(croppedRaster_DEM, bAdjustToHydroClosedPolygons);
                                }
                            }
                            else
                            {
                                if (bResample)
                                {
                                    this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_ResamplingDem;
                                    this.preprocessProgressBar.Refresh();
                                    var resampledRaster_DEM = raster_DEM.Resample(Resample);

                                    bool bAdjustToHydroClosedPolygons = true;
                                    this._catchmentDelineationManager = new CatchmentDelineationManager();
                                    this._catchmentDelineationManager.PreProcessEvent += _delineationEngine_PreProcessEvent;
                                    this._catchmentDelineationManager.PrepareForDelineation(resampledRaster_DEM, bAdjustToHydroClosedPolygons);
                                }
                                else
                                {
                                    bool adjustToClosedPolygons = true;
                                    this._catchmentDelineationManager = new CatchmentDelineationManager();
                                    this._catchmentDelineationManager.PreProcessEvent += _delineationEngine_PreProcessEvent;
                                    this._catchmentDelineationManager.PrepareForDelineation(raster_DEM, adjustToClosedPolygons);
                                }
                            }

                            // The geography unit comes from the radio buttons: the geographic
                            // option gives GEOGRAFICAL, while the no-projection and projection
                            // options both give UTM.
                            if (this.radioButton_Geographical.Checked)
                            {
                                this._catchmentDelineationManager.DelineationData.GeographyUnit = DelineationData.GeographyUnitEnum.GEOGRAFICAL;
                            }
                            else
                            {
                                this._catchmentDelineationManager.DelineationData.GeographyUnit = DelineationData.GeographyUnitEnum.UTM;
                            }

                            // ConfigureThinkGeoMap and GetReprojection_FeatureToRaster read this
                            // value back from DelineationData when working from a preprocessed
                            // file.
                            if (!string.IsNullOrEmpty(_mapProjection_SourceRaster))
                            {
                                this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster = _mapProjection_SourceRaster;
                            }
                            else
                            {
                                this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster = string.Empty;
                            }

                            // Every branch from the caller is given to the new manager under its
                            // existing id.
                            foreach (var branchfeature in this._branchFeatures)
                            {
                                this._catchmentDelineationManager.AddNewBranchFromShape(branchfeature.GetShape() as LineShape, branchfeature.Id);
                            }

                            // Add catchment shape
                            foreach (var catchmentfeature in this._catchmentFeatures)
                            {
                                // A catchment is registered only when an outlet feature with its
                                // OutletId exists; one without a matching outlet stays in the
                                // collection and on the map but is unknown to the manager.
                                var outletId = catchmentfeature.ColumnValues["OutletId"];
                                if (this._catchmentOutletFeatures.Any(outlet => outlet.Id == outletId))
                                {
                                    var outletFeature = this._catchmentOutletFeatures.First(outlet => outlet.Id == outletId);
                                    if (outletFeature != null)
                                    {
                                        this._catchmentDelineationManager.AddNewCatchmentFromPolygon(catchmentfeature.GetShape() as MultipolygonShape, outletFeature.GetShape() as PointShape, catchmentfeature.Id);
                                    }
                                }
                            }


                            // The map page is added before ConfigureThinkGeoMap runs and is
                            // selected only after the map has been configured.
                            this.ShowMapTabPage();
                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PreparingGraphics;
                            this.preprocessProgressBar.Refresh();
                            bool bAfterLoadPPDD = false;
                            this.ConfigureThinkGeoMap(bAfterLoadPPDD);

                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PreprocessingCompleted;
                            // The bar is set to full so the completed message shows a full bar
                            // whatever the last progress event set.
                            this.preprocessProgressBar.Maximum = 100; 
                            this.preprocessProgressBar.Value = 100;
                            this.preprocessProgressBar.Refresh();

                            this.NavigateToMapTabPage();
                            this.WindowState = FormWindowState.Maximized;
                            break;

                        case RasterFormat.rasterFormatType.preprocessedDEM:
                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_LoadingPPDD;
                            this.preprocessProgressBar.Refresh();
                            // A preprocessed file is loaded into the existing manager, or a new one
                            // after a failed or canceled run. Its own geography unit and projection
                            // are used instead of the radio buttons.
                            if (this._catchmentDelineationManager == null)
                                this._catchmentDelineationManager = new CatchmentDelineationManager();
                            // Unlike the raw-raster case, the caller's branch and catchment
                            // features are not passed to the manager here.
                            this._catchmentDelineationManager.OpenPreprocessedDelineationFile(this.textBox_DEM.Text);
                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PreparingGraphics;
                            this.preprocessProgressBar.Refresh();

                            this.ShowMapTabPage();
                            this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineteForm_Completed;
                            this.preprocessProgressBar.Refresh();
                            // True makes ConfigureThinkGeoMap choose shapefile projections from
                            // the loaded data's geography unit and projection instead of the radio
                            // buttons.
                            bAfterLoadPPDD = true;
                            this.ConfigureThinkGeoMap(bAfterLoadPPDD);
                            this.NavigateToMapTabPage();
                            this.WindowState = FormWindowState.Maximized;
                            break;
                    }
                }
                catch (CanceledByUserException)
                {
                    // The manager is set to null after a cancel. Loading a preprocessed file
                    // makes a new one; saving shows an error until preprocessing succeeds again.
                    this._catchmentDelineationManager = null;
                    this.preprocessProgressBar.MyText = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PP_CanceledByUser;
                    this.preprocessProgressBar.Value = 0;
                }
                catch (Exception ex)
                {
                    // Any other failure is shown, the manager is dropped and the error text is
                    // left on the progress bar.
                    MessageBox.Show(ex.Message);
                    this._catchmentDelineationManager = null;
                    this.preprocessProgressBar.MyText = ex.Message;
                    this.preprocessProgressBar.Value = 0;
                }

                // Reached after success, cancel or error, resetting the run flags so another run
                // can start.
                this.button_CancelPreproccessing.Visible = false;
                _cancelPreproccessingFlag = false;
                _preprocessingInProgress = false;
            }
            finally
            {
                this.Cursor = prevCursor;
            }
        }

        /// <summary>
        /// Suggests a .ppdd file next to the elevation file, so dem.asc becomes dem.ppdd, but only
        /// when the text box names a file that exists.
        /// </summary>
        private void button_Save_PreProcesData_Click(object sender, EventArgs e)
        {
            var dialog_SavePreProcessingData = new SaveFileDialog();
            if (!string.IsNullOrEmpty(this.textBox_DEM.Text) && File.Exists(this.textBox_DEM.Text))
            {
                var str = this.textBox_DEM.Text;
                str = Path.ChangeExtension(str, ".ppdd");
                dialog_SavePreProcessingData.FileName = str;
            }
            dialog_SavePreProcessingData.Filter = LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_PPDD_Filter;
            if (dialog_SavePreProcessingData.ShowDialog() == DialogResult.OK)
            {
                var prevCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    var myPPDDfile = dialog_SavePreProcessingData.FileName;
                    // Saving needs a successfully prepared manager. If it is null or not prepared,
                    // the exception is shown in a message box.
                    this._catchmentDelineationManager.DelineationData.SavePreprocessedDelineationData(myPPDDfile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "MIKE HYDRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = prevCursor;
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the running preprocessing sees it at its next progress event.
        /// </summary>
        private void button_CancelPreproccessing_Click(object sender, EventArgs e)
        {
            _cancelPreproccessingFlag = true;
        }

        private void _delineationEngine_PreProcessEvent(DelineationEventInfo delineationEventInfo)
        {
            this.UpdatePreProcessProgressBar(delineationEventInfo);
        }

        /// <summary>
        /// Applies whichever of maximum, message, value and increment the event carries, in that
        /// order, so a new maximum is in place before a value that would exceed the old one.
        /// </summary>
        private void UpdatePreProcessProgressBar(DelineationEventInfo delineationEventInfo)
        {
            //ProgressBar_MaxValue
            if (delineationEventInfo.ProgressBar_MaxValue.HasValue)
            {
                this.preprocessProgressBar.Maximum = delineationEventInfo.ProgressBar_MaxValue.Value;
            }

            if (!string.IsNullOrEmpty(delineationEventInfo.ProgressBar_Message))
            {
                this.preprocessProgressBar.MyText = delineationEventInfo.ProgressBar_Message;
            }

            if (delineationEventInfo.ProgressBar_Value.HasValue)
            {
                this.preprocessProgressBar.Value = delineationEventInfo.ProgressBar_Value.Value;
            }

            if (delineationEventInfo.ProgressBar_IncrementValue.HasValue)
            {
                this.preprocessProgressBar.Increment(delineationEventInfo.ProgressBar_IncrementValue.Value);
            }

            this.preprocessProgressBar.Refresh();
            // DoEvents handles pending clicks and painting, so a cancel click can set
            // _cancelPreproccessingFlag before the check below. Other clicks get through too,
            // which the _preprocessingInProgress guard deals with.
            Application.DoEvents();

            // Cancellation is reported back by setting cancelOperation on the event object passed
            // in by the manager.
            if (_cancelPreproccessingFlag)
            {
                delineationEventInfo.cancelOperation = true;
            }
        }

        /// <summary>
        /// Rebuilds the whole map from the current manager. It clears all overlays, sets the map
        /// unit, adds the raster and the extent, then adds shapefile, branch, catchment with
        /// outlet, and highlight overlays in that order before reconnecting the click handler;
        /// bAfterLoadPPDD picks whether shapefile projections follow the loaded data or the setup
        /// radio buttons.
        /// </summary>
        private void ConfigureThinkGeoMap(bool bAfterLoadPPDD)
        {
            // Cleare previous
            this.map.Overlays.Clear();
            this.map.AdornmentOverlay.Layers.Clear();
            // The click handler is removed here and added again at the end, so repeated rebuilds
            // keep a single subscription.
            this.map.TrackOverlay.MapMouseClick -= this.TrackOverlay_MapMouseClick;

            // Editing starts over after a rebuild, and snapping has to be found again by a mouse
            // move.
            _cursorState = cursorStateEnum.NONE;
            _SnappingState = snappingState.UNKNOWN;

            // Map units follow the delineation data: GEOGRAFICAL gives decimal degrees, UTM gives
            // meters, and any other value keeps the previous unit.
            if (_catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.GEOGRAFICAL)
            {
                this.map.MapUnit = GeographyUnit.DecimalDegree;
            }
            else if (_catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.UTM)
            {
                this.map.MapUnit = GeographyUnit.Meter;
            }
            this.map.AdornmentOverlay.ShowLogo = false;


            // Make Map Overlay.Rasterlayer
            var chart = new LANNOLOR.Generic.MikeZero.MzChart.MzChartWrapper();
            // The elevation grid is drawn through a chart layer built from the raster's size, cell
            // size, rotation, lower-left corner, values and delete value.
            var dem = this._catchmentDelineationManager.DelineationData.ElevationRaster;
            var layer1 = new LANNOLOR.Generic.MikeZero.MzChart.OrthoRotatedGridLayer(
                dem.nx, dem.ny, dem.dx, dem.dy, dem.Rotation,
                dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y, dem.fArrar, dem.DelVal);
            layer1.ShadingType = LANNOLOR.Generic.MikeZero.MzChart.EnumShadingType.TSM_USER;
            layer1.IsolineType = LANNOLOR.Generic.MikeZero.MzChart.EnumIsolineType.TSMI_NONE;
            chart.AddLayer(layer1);

            var overlay1 = new LANNOLOR.Generic.MikeZero.MzChart.Thinkgeo.MzChartThinkgeoOverlay(chart, layer1.ID, 0);
            this.map.Overlays.Add("Layer1", overlay1);
            // The raster overlay goes to the bottom so every vector overlay draws over it.
            this.map.Overlays.MoveToBottom(overlay1);

            // The extent is given as the upper-left (X0, Y1) and lower-right (X1, Y0) corners of
            // the grid layer.
            var mapExtent = new RectangleShape(layer1.Extent.X0,
                layer1.Extent.Y1,
                layer1.Extent.X1,
                layer1.Extent.Y0);

            // For grid and Map to work together
            chart.Create(System.IntPtr.Zero,
                LANNOLOR.Generic.MikeZero.MzChart.MzPlotType.MzPT_SPATIAL_GRID,
                0.0, 0.0, 100.0, 100.0,
                "",
                "",
                false, false);

            // This sets the extent
            this.SetMapExtent(mapExtent);

            // * Open FeatureLayers 
            var shapefileOverlay = new LayerOverlay();
            // Layers are keyed shpLayer_1, shpLayer_2 and so on, in the order they were added.
            int cnt = 1;
            foreach (ShapeFileFeatureLayer shpLayer in this._shapeFileOverlays)
            {
                // After loading a preprocessed file the target projection comes from the loaded
                // data: the Google map parameters for geographic data, none with a warning when
                // the raster projection is unknown, or else the stored raster projection.
                if (bAfterLoadPPDD)
                {
                    if (_catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.GEOGRAFICAL)
                    {
                        if (shpLayer.FeatureSource.Projection != null)
                        {
                            var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                            if (prj.IsOpen)
                            {
                                prj.Close();
                            }

                            // A new projection is built from the layer's own source parameters and
                            // the new target. The old one is closed first, and the new one is
                            // opened before it replaces it.
                            var str_int = prj.InternalProjectionParametersString;
                            var prj2 = new LANNOLOR.MapSuite.Core.PrjProjection(str_int, PrjProjection.GetGoogleMapParametersString());
                            prj2.Open();
                            shpLayer.FeatureSource.Projection = prj2;
                        }
                    }
                    else if (string.IsNullOrEmpty(this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster))
                    {
                        MessageBox.Show("The coordinate system for the digital elevation is undefined.\n" +
                                        "Shapefile overlay features will not be reprojected!",
                                          "Warning");

                        var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                        if (prj != null && prj.IsOpen)
                        {
                            prj.Close();
                        }

                        shpLayer.FeatureSource.Projection = null;
                    }
                    else if (shpLayer.FeatureSource.Projection != null)
                    {
                        var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                        if (prj.IsOpen)
                        {
                            prj.Close();
                        }

                        var str_int = prj.InternalProjectionParametersString;
                        var prj2 = new LANNOLOR.MapSuite.Core.PrjProjection(str_int, this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster);
                        prj2.Open();
                        shpLayer.FeatureSource.Projection = prj2;
                    }
                }
                else
                {
                    // For a raw raster only layers that already have a projection are changed, and
                    // the setup radio buttons pick the target: none, the raster projection, or the
                    // Google map parameters.
                    if (shpLayer.FeatureSource.Projection != null)
                    {
                        if (this.radioButton_NoProj.Checked)
                        {
                            if (shpLayer.FeatureSource.Projection != null)
                            {
                                var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                                if (prj.IsOpen)
                                {
                                    prj.Close();
                                }

                                shpLayer.FeatureSource.Projection = null;
                            }
                        }
                        else if (this.radioButton_Projection.Checked)
                        {
                            // Without a known raster projection the layer is drawn without
                            // projection after a warning, shown once for each such layer.
                            if (string.IsNullOrEmpty(this._mapProjection_SourceRaster))
                            {
                                MessageBox.Show("The coordinate system for the digital elevation is undefined.\n" +
                                                "Shapefile overlay features will not be reprojected!",
                                                 "Warning");

                                var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                                if (prj.IsOpen)
                                {
                                    prj.Close();
                                }

                                shpLayer.FeatureSource.Projection = null;
                            }
                            else
                            {
                                var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                                if (prj.IsOpen)
                                {
                                    prj.Close();
                                }

                                var str_int = prj.InternalProjectionParametersString;
                                var prj2 = new LANNOLOR.MapSuite.Core.PrjProjection(str_int, this._mapProjection_SourceRaster);
                                prj2.Open();
                                shpLayer.FeatureSource.Projection = prj2;
                            }
                        }
                        else if (this.radioButton_Geographical.Checked)
                        {
                            var prj = shpLayer.FeatureSource.Projection as LANNOLOR.MapSuite.Core.PrjProjection;
                            if (prj.IsOpen)
                            {
                                prj.Close();
                            }

                            var str_int = prj.InternalProjectionParametersString;
                            var prj2 = new LANNOLOR.MapSuite.Core.PrjProjection(str_int, PrjProjection.GetGoogleMapParametersString());
                            prj2.Open();
                            shpLayer.FeatureSource.Projection = prj2;
                        }
                    }
                }

                // RequireIndex is turned off so the layer does not need a spatial index to be
                // drawn.
                shpLayer.RequireIndex = false;
                shapefileOverlay.Layers.Add("shpLayer_" + cnt.ToString(), shpLayer);
                cnt++;
            }

            this.map.Overlays.Add("ShapeFilerOverlays", shapefileOverlay);

            // *Static branch layer ************************
            var staticBranchOverlay = new LayerOverlay();
            this.map.Overlays.Add(staticBranchOverlayName, staticBranchOverlay);

            // Branch, catchment and outlet layers are built on the shared feature collections, so
            // changes to those collections appear when the overlay is refreshed.
            var staticBranch = new BranchFeatureLayer(this._branchFeatures);
            // The style applies from zoom level 1 up to level 20, so the branches look the same at
            // every zoom level.
            staticBranch.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            LineStyle branch_Zoom1_Style = new LineStyle(new GeoPen(GeoColor.FromArgb(255, 0, 10, 10), 2));  // Setting the style
            staticBranch.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(branch_Zoom1_Style);

            staticBranchOverlay.Layers.Add(branchFeatureLayerName, staticBranch);

            var staticCatchmentOverlay = new LayerOverlay();
            this.map.Overlays.Add(staticCatchmentOverlayName, staticCatchmentOverlay);

            var staticCatchment = new CatchmentFeatureLayer(this._catchmentFeatures);
            staticCatchment.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            AreaStyle catchment_Zoom1_Style = new AreaStyle();
            catchment_Zoom1_Style.OutlinePen = new GeoPen(GeoColor.FromArgb(100, GeoColor.StandardColors.Black), 2);  // Setting the style
            catchment_Zoom1_Style.FillSolidBrush = new GeoSolidBrush(GeoColor.FromArgb(180, 211, 255, 190));  // Setting the style
            staticCatchment.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(catchment_Zoom1_Style);

            staticCatchmentOverlay.Layers.Add(catchmentFeatureLayerName, staticCatchment);

            var catchmentOutlet = new CatchmentOutletFeatureLayer(this._catchmentOutletFeatures);
            catchmentOutlet.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            catchmentOutlet.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(PointSymbolType.Circle,
                                                                                        new GeoSolidBrush(new GeoColor(0, 0, 0)),
                                                                                        5);  // Setting the style

            // Outlets share the catchment overlay, so refreshing staticCatchmentOverlay redraws
            // catchments and outlets together.
            staticCatchmentOverlay.Layers.Add(catchmentOutletLayerName, catchmentOutlet);

            // *In memory layer for SEARCHING / EDITING process ********
            var highlightFeatures = new InMemoryFeatureLayer();
            highlightFeatures.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle =
                new AreaStyle(new GeoPen(GeoColor.FromArgb(100, GeoColor.StandardColors.LightBlue), 3),
                              new GeoSolidBrush(GeoColor.FromArgb(180, GeoColor.StandardColors.LightBlue)));
            highlightFeatures.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            highlightFeatures.ZoomLevelSet.ZoomLevel01.DefaultLineStyle =
                new LineStyle(new GeoPen(GeoColor.FromArgb(255, 0, 0, 255), 5));
            highlightFeatures.ZoomLevelSet.ZoomLevel01.DefaultPointStyle =
                new PointStyle(PointSymbolType.Circle,
                               new GeoSolidBrush(new GeoColor(0, 255, 255)),
                               15);
            var highlightOverlay = new LayerOverlay();
            highlightOverlay.Layers.Add(highlightLayerName, highlightFeatures);
            this.map.Overlays.Add(highlightOverlayName, highlightOverlay);

            var scaleLineAdorments = new ScaleLineAdornmentLayer();
            this.map.AdornmentOverlay.Layers.Add("ScaleLineAdornmentLayer", scaleLineAdorments);

            // Button texts are reset to match the NONE state set above.
            this.SetTracingButtonTexts();
            this.map.TrackOverlay.MapMouseClick += this.TrackOverlay_MapMouseClick;
            map.Refresh();
        }

        /// <summary>
        /// Set the texts of the tracing and editing buttons. Either Start or Stop version of each button
        /// </summary>
        private void SetTracingButtonTexts()
        {
            this.btn_CatchmentDelineate.Text = this.CatchmentDelineateButtonText;
            this.btn_BranchTrace.Text = this.BranchTraceButtonText;
            this.btn_CatchmentDigitize.Text = this.CatchmentDigitizeButtonText;
            this.btn_CatchmentUpdate.Text = this.CatchmentUpdateButtonText;
            this.btn_CatchmentRemove.Text = this.CatchmentRemoveButtonText;
        }

        #region Properties for the Start or Stop version of the pair of buttons

        /// <summary>
        /// Start or Stop version of catchment delineation button
        /// </summary>
        private string CatchmentDelineateButtonText
        {
            // Every state other than CATCHMENT_DELINEATE gives the start text.
            get
            {
                switch (_cursorState)
                {
                    case cursorStateEnum.CATCHMENT_DELINEATE:
                        return LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_StopCatchmentDelineation;
                    case cursorStateEnum.NONE:
                    case cursorStateEnum.RIVER_TRACE:
                    default:
                        return LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_StartCatchmentDelineation;
                }
            }
        }
        /// <summary>
        /// Start or Stop version of catchment digitizing button
        /// </summary>
        private string CatchmentDigitizeButtonText
        {
            // Every state other than CATCHMENT_DIGITIZE gives the start text.
            get
            {
                switch (_cursorState)
                {
                    case cursorStateEnum.CATCHMENT_DIGITIZE:
                        return "Stop digitizing";
                    case cursorStateEnum.NONE:
                    default:
                        return "Digitize catchment";
                }
            }
        }
        /// <summary>
        /// Start or Stop version of catchment update button
        /// </summary>
        private string CatchmentUpdateButtonText
        {
            get
            {
                switch (_cursorState)
                {
                    case cursorStateEnum.CATCHMENT_UPDATE:
                        return "Stop update";
                    case cursorStateEnum.NONE:
                    default:
                        return "Update catchment";
                }
            }
        }
        /// <summary>
        /// Start or Stop version of catchment removal button
        /// </summary>
        private string CatchmentRemoveButtonText
        {
            get
            {
                switch (_cursorState)
                {
                    case cursorStateEnum.CATCHMENT_REMOVE:
                        return "Stop remove catchment";
                    case cursorStateEnum.NONE:
                    default:
                        return "Remove catchment";
                }
            }
        }
        /// <summary>
        /// Start or Stop version of river tracing button
        /// </summary>
        private string BranchTraceButtonText
        {
            // Every state other than RIVER_TRACE gives the start text.
            get
            {
                switch (_cursorState)
                {
                    case cursorStateEnum.RIVER_TRACE:
                        return LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_StopBranchTracing;
                    case cursorStateEnum.NONE:
                    default:
                        return LANNOLOR.MHydro.CatchmentDelineation.GUI.Properties.Resources.DelineateForm_StartBranchTracing;
                }
            }
        }
        #endregion Properties for the Start or Stop version of the pair of buttons

        /// <summary>
        /// Fits the requested extent to the control's proportions, then snaps its scale with
        /// GetHigherZoomLevelScale and zooms to that scale so the view sits on a zoom level of the
        /// map's set. Meters are used unless the delineation data is geographic.
        /// </summary>
        private void SetMapExtent(RectangleShape extent)
        {
            GeographyUnit mapUnit = GeographyUnit.Meter;
            if (this._catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.GEOGRAFICAL)
                mapUnit = GeographyUnit.DecimalDegree;

            extent = ExtentHelper.GetDrawingExtent(extent, this.map.Width, this.map.Height);

            double scale = ExtentHelper.GetScale(extent, this.map.Width, mapUnit);
            scale = ZoomLevelSet.GetHigherZoomLevelScale(scale, this.map.ZoomLevelSet);
            extent = ExtentHelper.ZoomToScale(scale, extent, mapUnit, this.map.Width, this.map.Height);

            var zoomlevel = this.map.ZoomLevelSet.GetZoomLevel(extent, this.map.Width, mapUnit);
            zoomlevel.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            this.map.CurrentExtent = extent;
            this.map.Refresh();
        }

        #region TabPage Map
        /// <summary>
        /// A TabCount of 1 means only the setup page is present; the map page is added once and
        /// kept afterwards.
        /// </summary>
        protected void ShowMapTabPage()
        {
            if (tabControl.TabCount == 1)
            {
                tabControl.TabPages.Add(this.tabPageMap);
            }
        }

        protected void NavigateToMapTabPage()
        {
            if (tabControl.TabCount == 1)
            {
                ShowMapTabPage();
            }
            // Index 1 is the map page, since it is always added after the setup page.
            tabControl.SelectTab(1);
        }
        #endregion

        /// <summary>
        /// Fills the four work-area boxes without refreshing the size labels. The values are only
        /// used when the work-area option is chosen, and are converted to the raster's projection
        /// only when one applies.
        /// </summary>
        public void SetWorkingArea(double xll, double yll, double xur, double yur)
        {
            this.textBox_LLX.Text = xll.ToString();
            this.textBox_LLY.Text = yll.ToString();
            this.textBox_URX.Text = xur.ToString();
            this.textBox_URY.Text = yur.ToString();
        }

        /// <summary>
        /// Builds the conversion from the feature projection (internal) to the raster projection
        /// (external), or returns null when the no-projection option is chosen or a needed string
        /// is empty. For a preprocessed file the geography unit and projection come from the loaded
        /// data, so the manager must exist. The returned projection is not opened; the caller opens
        /// and closes it.
        /// </summary>
        public PrjProjection GetReprojection_FeatureToRaster()
        {
            var item = (RasterFormat)this.comboBox_RasterFormat.SelectedItem;

            switch (item.Value)
            {
                case RasterFormat.rasterFormatType.esriACSII:
                case RasterFormat.rasterFormatType.dfs2:
         
                    if (this.radioButton_NoProj.Checked)
                    {
                        return null;
                    }
                    else if (this.radioButton_Projection.Checked)
                    {
                        PrjProjection retfeature = null;
                        if (!string.IsNullOrEmpty(this._mapProjection_SourceRaster) && !string.IsNullOrEmpty(this.MapProjection_Feature))
                        {
                            retfeature = new PrjProjection();
                            retfeature.ExternalProjectionParametersString = this._mapProjection_SourceRaster;
                            retfeature.InternalProjectionParametersString = this.MapProjection_Feature;
                        }
                        return retfeature;
                    }
                    else if (this.radioButton_Geographical.Checked)
                    {
                        PrjProjection retfeature = null;
                        if (!string.IsNullOrEmpty(this.MapProjection_Feature))
                        {
                            retfeature = new PrjProjection();
                            retfeature.ExternalProjectionParametersString = LANNOLOR.MapSuite.Core.PrjProjection.GetGoogleMapParametersString();
                            retfeature.InternalProjectionParametersString = this.MapProjection_Feature;
                        }
                        return retfeature;
                    }

                    else
                    {
                        // Reached only when none of the three coordinate-system radios is checked.
                        throw new NotImplementedException("Coord system not supported");
                    }

                case RasterFormat.rasterFormatType.preprocessedDEM:
                    if (this._catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.UTM)
                    {
                        PrjProjection retfeature = null;
                        if (!string.IsNullOrEmpty(this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster) && !string.IsNullOrEmpty(this.MapProjection_Feature))
                        {
                            retfeature = new PrjProjection();
                            retfeature.ExternalProjectionParametersString = this._catchmentDelineationManager.DelineationData.mapProjection_SourceRaster;
                            retfeature.InternalProjectionParametersString = this.MapProjection_Feature;
                        }
                        return retfeature;
                    }
                    else if (this._catchmentDelineationManager.DelineationData.GeographyUnit == DelineationData.GeographyUnitEnum.GEOGRAFICAL)
                    {
                        PrjProjection retfeature = null;
                        if (!string.IsNullOrEmpty(this.MapProjection_Feature))
                        {
                            retfeature = new PrjProjection();
                            retfeature.ExternalProjectionParametersString = LANNOLOR.MapSuite.Core.PrjProjection.GetGoogleMapParametersString();
                            retfeature.InternalProjectionParametersString = this.MapProjection_Feature;
                        }
                        return retfeature;
                    }
                    else
                    {
                        throw new NotImplementedException("GeographyUnit not supported");
                    }
                default:
                    throw new NotImplementedException("Raster format not supported");
            }
        }

        /// <summary>
        /// A layer added here appears on the map only after the next ConfigureThinkGeoMap call.
        /// </summary>
        public void AddShapeFileFeatureLayer(ShapeFileFeatureLayer shapeFileFeatureLayer)
        {
            this._shapeFileOverlays.Add(shapeFileFeatureLayer);
        }

        /// <summary>
        /// Writes the current manager's delineation data, so a raster must have been prepared
        /// first.
        /// </summary>
        public void WritePreprocessedDelineationDataInDfs2Format(string dfs2File)
        {
            var delineationData = this._catchmentDelineationManager.DelineationData;
            Dfs2FileRasterElevationFactory.WritePreprocessedDelineationDataInDfs2Format(delineationData, dfs2File);

        }

        #region MikeZeroDFS Help sytem
        /// <summary>
        /// Raises HelpRequested with an empty point, so a HelpRequested subscriber can choose the
        /// page through HelpTopicID.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.HelpEventArgs hlpevent = new System.Windows.Forms.HelpEventArgs(new System.Drawing.Point());
            this.OnHelpRequested(hlpevent);
        }
        #endregion

        /// <summary>
        /// Raster format entry of the format selection list
        /// </summary>
        public class RasterFormat
        {
            /// <summary>
            /// Name is the text shown in the combo box through DisplayMember, and Value is the
            /// format read back through ValueMember.
            /// </summary>
            public RasterFormat(rasterFormatType type, string name)
            {
                this.Value = type;
                this.Name = name;
            }

            public rasterFormatType Value { get; internal set; }

            public string Name { get; internal set; }

            /// <summary>
            /// The order here does not set the combo order; the list built in DelineateForm_Load
            /// does.
            /// </summary>
            public enum rasterFormatType
            {
                esriACSII,
                preprocessedDEM,
                dfs2
            }
        }
    }
}
