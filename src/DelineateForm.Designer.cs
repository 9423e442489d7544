namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    partial class DelineateForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DelineateForm));
            this.btn_Close = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageSetup = new System.Windows.Forms.TabPage();
            this.groupBox_Preprocessing = new System.Windows.Forms.GroupBox();
            this.button_CancelPreproccessing = new System.Windows.Forms.Button();
            this.preprocessProgressBar = new PreprocessProgressBar();
            this.button_PrepareForDelineation = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox_DEM = new System.Windows.Forms.GroupBox();
            this.label_RasterFormat = new System.Windows.Forms.Label();
            this.groupBox_CoordSys = new System.Windows.Forms.GroupBox();
            this.radioButton_Geographical = new System.Windows.Forms.RadioButton();
            this.radioButton_Projection = new System.Windows.Forms.RadioButton();
            this.radioButton_NoProj = new System.Windows.Forms.RadioButton();
            this.textBox_Projection = new System.Windows.Forms.TextBox();
            this.button_BrowseProjection = new System.Windows.Forms.Button();
            this.label_DEM = new System.Windows.Forms.Label();
            this.comboBox_RasterFormat = new System.Windows.Forms.ComboBox();
            this.textBox_DEM = new System.Windows.Forms.TextBox();
            this.button_Browse_DEM = new System.Windows.Forms.Button();
            this.groupBox_Resampling = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.textBox_Warning = new System.Windows.Forms.TextBox();
            this.label_Raster_Crop_And_Resampled_Dimen = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label_Raster_Cropped_Dimen = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label_Raster_Source_Dimen = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.numericUpDown_ResamplingFactor = new System.Windows.Forms.NumericUpDown();
            this.button_Save_PreProcesData = new System.Windows.Forms.Button();
            this.groupBox_Cropping = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_WorkAreaCoordSys2 = new System.Windows.Forms.Label();
            this.label_WorkAreaCoordSys1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_URX = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_LLX = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBox_LLY = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBox_URY = new System.Windows.Forms.TextBox();
            this.radioButton_LoadPixelInWorkArea = new System.Windows.Forms.RadioButton();
            this.radioButton_LoadAllPixels = new System.Windows.Forms.RadioButton();
            this.tabPageMap = new System.Windows.Forms.TabPage();
            this.btn_CatchmentUpdate = new System.Windows.Forms.Button();
            this.btn_CatchmentDigitize = new System.Windows.Forms.Button();
            this.map = new ThinkGeo.MapSuite.DesktopEdition.WinformsMap();
            this.label_ij_CellCoord = new System.Windows.Forms.Label();
            this.label_CellCoord = new System.Windows.Forms.Label();
            this.label_xy_worldcoord = new System.Windows.Forms.Label();
            this.label_WorldCoord = new System.Windows.Forms.Label();
            this.btn_CatchmentDelineate = new System.Windows.Forms.Button();
            this.btn_BranchTrace = new System.Windows.Forms.Button();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonPan = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonZoomIn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonZoomOut = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonFullExtent = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLeft = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRight = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUndo = new System.Windows.Forms.ToolStripButton();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.btn_CatchmentRemove = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tabPageSetup.SuspendLayout();
            this.groupBox_Preprocessing.SuspendLayout();
            this.groupBox_DEM.SuspendLayout();
            this.groupBox_CoordSys.SuspendLayout();
            this.groupBox_Resampling.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ResamplingFactor)).BeginInit();
            this.groupBox_Cropping.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabPageMap.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_Close
            // 
            resources.ApplyResources(this.btn_Close, "btn_Close");
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.tabPageSetup);
            this.tabControl.Controls.Add(this.tabPageMap);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // tabPageSetup
            // 
            resources.ApplyResources(this.tabPageSetup, "tabPageSetup");
            this.tabPageSetup.BackColor = System.Drawing.SystemColors.Control;
            this.tabPageSetup.Controls.Add(this.groupBox_Preprocessing);
            this.tabPageSetup.Controls.Add(this.groupBox_DEM);
            this.tabPageSetup.Controls.Add(this.groupBox_Resampling);
            this.tabPageSetup.Controls.Add(this.button_Save_PreProcesData);
            this.tabPageSetup.Controls.Add(this.groupBox_Cropping);
            this.tabPageSetup.Name = "tabPageSetup";
            // 
            // groupBox_Preprocessing
            // 
            this.groupBox_Preprocessing.Controls.Add(this.button_CancelPreproccessing);
            this.groupBox_Preprocessing.Controls.Add(this.preprocessProgressBar);
            this.groupBox_Preprocessing.Controls.Add(this.button_PrepareForDelineation);
            this.groupBox_Preprocessing.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox_Preprocessing, "groupBox_Preprocessing");
            this.groupBox_Preprocessing.Name = "groupBox_Preprocessing";
            this.groupBox_Preprocessing.TabStop = false;
            // 
            // button_CancelPreproccessing
            // 
            resources.ApplyResources(this.button_CancelPreproccessing, "button_CancelPreproccessing");
            this.button_CancelPreproccessing.Name = "button_CancelPreproccessing";
            this.button_CancelPreproccessing.UseVisualStyleBackColor = true;
            this.button_CancelPreproccessing.Click += new System.EventHandler(this.button_CancelPreproccessing_Click);
            // 
            // preprocessProgressBar
            // 
            resources.ApplyResources(this.preprocessProgressBar, "preprocessProgressBar");
            this.preprocessProgressBar.MyText = null;
            this.preprocessProgressBar.Name = "preprocessProgressBar";
            // 
            // button_PrepareForDelineation
            // 
            resources.ApplyResources(this.button_PrepareForDelineation, "button_PrepareForDelineation");
            this.button_PrepareForDelineation.Name = "button_PrepareForDelineation";
            this.button_PrepareForDelineation.UseVisualStyleBackColor = true;
            this.button_PrepareForDelineation.Click += new System.EventHandler(this.button_PrepareForDelineation_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // groupBox_DEM
            // 
            resources.ApplyResources(this.groupBox_DEM, "groupBox_DEM");
            this.groupBox_DEM.Controls.Add(this.label_RasterFormat);
            this.groupBox_DEM.Controls.Add(this.groupBox_CoordSys);
            this.groupBox_DEM.Controls.Add(this.label_DEM);
            this.groupBox_DEM.Controls.Add(this.comboBox_RasterFormat);
            this.groupBox_DEM.Controls.Add(this.textBox_DEM);
            this.groupBox_DEM.Controls.Add(this.button_Browse_DEM);
            this.groupBox_DEM.Name = "groupBox_DEM";
            this.groupBox_DEM.TabStop = false;
            // 
            // label_RasterFormat
            // 
            resources.ApplyResources(this.label_RasterFormat, "label_RasterFormat");
            this.label_RasterFormat.Name = "label_RasterFormat";
            // 
            // groupBox_CoordSys
            // 
            resources.ApplyResources(this.groupBox_CoordSys, "groupBox_CoordSys");
            this.groupBox_CoordSys.Controls.Add(this.radioButton_Geographical);
            this.groupBox_CoordSys.Controls.Add(this.radioButton_Projection);
            this.groupBox_CoordSys.Controls.Add(this.radioButton_NoProj);
            this.groupBox_CoordSys.Controls.Add(this.textBox_Projection);
            this.groupBox_CoordSys.Controls.Add(this.button_BrowseProjection);
            this.groupBox_CoordSys.Name = "groupBox_CoordSys";
            this.groupBox_CoordSys.TabStop = false;
            // 
            // radioButton_Geographical
            // 
            resources.ApplyResources(this.radioButton_Geographical, "radioButton_Geographical");
            this.radioButton_Geographical.Name = "radioButton_Geographical";
            this.radioButton_Geographical.TabStop = true;
            this.radioButton_Geographical.UseVisualStyleBackColor = true;
            // 
            // radioButton_Projection
            // 
            resources.ApplyResources(this.radioButton_Projection, "radioButton_Projection");
            this.radioButton_Projection.Name = "radioButton_Projection";
            this.radioButton_Projection.TabStop = true;
            this.radioButton_Projection.UseVisualStyleBackColor = true;
            this.radioButton_Projection.CheckedChanged += new System.EventHandler(this.radioButton_Projection_CheckedChanged);
            // 
            // radioButton_NoProj
            // 
            resources.ApplyResources(this.radioButton_NoProj, "radioButton_NoProj");
            this.radioButton_NoProj.Checked = true;
            this.radioButton_NoProj.Name = "radioButton_NoProj";
            this.radioButton_NoProj.TabStop = true;
            this.radioButton_NoProj.UseVisualStyleBackColor = true;
            this.radioButton_NoProj.CheckedChanged += new System.EventHandler(this.radioButton_NoProj_CheckedChanged);
            // 
            // textBox_Projection
            // 
            resources.ApplyResources(this.textBox_Projection, "textBox_Projection");
            this.textBox_Projection.Name = "textBox_Projection";
            // 
            // button_BrowseProjection
            // 
            resources.ApplyResources(this.button_BrowseProjection, "button_BrowseProjection");
            this.button_BrowseProjection.Name = "button_BrowseProjection";
            this.button_BrowseProjection.UseVisualStyleBackColor = true;
            this.button_BrowseProjection.Click += new System.EventHandler(this.button_BrowseProjection_Click);
            // 
            // label_DEM
            // 
            resources.ApplyResources(this.label_DEM, "label_DEM");
            this.label_DEM.Name = "label_DEM";
            // 
            // comboBox_RasterFormat
            // 
            this.comboBox_RasterFormat.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_RasterFormat, "comboBox_RasterFormat");
            this.comboBox_RasterFormat.Name = "comboBox_RasterFormat";
            this.comboBox_RasterFormat.SelectedIndexChanged += new System.EventHandler(this.comboBox_RasterFormat_SelectedIndexChanged);
            // 
            // textBox_DEM
            // 
            resources.ApplyResources(this.textBox_DEM, "textBox_DEM");
            this.textBox_DEM.Name = "textBox_DEM";
            // 
            // button_Browse_DEM
            // 
            resources.ApplyResources(this.button_Browse_DEM, "button_Browse_DEM");
            this.button_Browse_DEM.Name = "button_Browse_DEM";
            this.button_Browse_DEM.UseVisualStyleBackColor = true;
            this.button_Browse_DEM.Click += new System.EventHandler(this.button_Browse_DEM_Click);
            // 
            // groupBox_Resampling
            // 
            this.groupBox_Resampling.Controls.Add(this.groupBox5);
            this.groupBox_Resampling.Controls.Add(this.label16);
            this.groupBox_Resampling.Controls.Add(this.numericUpDown_ResamplingFactor);
            resources.ApplyResources(this.groupBox_Resampling, "groupBox_Resampling");
            this.groupBox_Resampling.Name = "groupBox_Resampling";
            this.groupBox_Resampling.TabStop = false;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.textBox_Warning);
            this.groupBox5.Controls.Add(this.label_Raster_Crop_And_Resampled_Dimen);
            this.groupBox5.Controls.Add(this.label18);
            this.groupBox5.Controls.Add(this.label_Raster_Cropped_Dimen);
            this.groupBox5.Controls.Add(this.label20);
            this.groupBox5.Controls.Add(this.label_Raster_Source_Dimen);
            this.groupBox5.Controls.Add(this.label22);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // textBox_Warning
            // 
            this.textBox_Warning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox_Warning, "textBox_Warning");
            this.textBox_Warning.ForeColor = System.Drawing.Color.Red;
            this.textBox_Warning.Name = "textBox_Warning";
            this.textBox_Warning.ReadOnly = true;
            // 
            // label_Raster_Crop_And_Resampled_Dimen
            // 
            resources.ApplyResources(this.label_Raster_Crop_And_Resampled_Dimen, "label_Raster_Crop_And_Resampled_Dimen");
            this.label_Raster_Crop_And_Resampled_Dimen.Name = "label_Raster_Crop_And_Resampled_Dimen";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label_Raster_Cropped_Dimen
            // 
            resources.ApplyResources(this.label_Raster_Cropped_Dimen, "label_Raster_Cropped_Dimen");
            this.label_Raster_Cropped_Dimen.Name = "label_Raster_Cropped_Dimen";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // label_Raster_Source_Dimen
            // 
            resources.ApplyResources(this.label_Raster_Source_Dimen, "label_Raster_Source_Dimen");
            this.label_Raster_Source_Dimen.Name = "label_Raster_Source_Dimen";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // numericUpDown_ResamplingFactor
            // 
            resources.ApplyResources(this.numericUpDown_ResamplingFactor, "numericUpDown_ResamplingFactor");
            this.numericUpDown_ResamplingFactor.Name = "numericUpDown_ResamplingFactor";
            this.numericUpDown_ResamplingFactor.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_ResamplingFactor.ValueChanged += new System.EventHandler(this.numericUpDown_ResamplingFactor_ValueChanged);
            // 
            // button_Save_PreProcesData
            // 
            resources.ApplyResources(this.button_Save_PreProcesData, "button_Save_PreProcesData");
            this.button_Save_PreProcesData.Name = "button_Save_PreProcesData";
            this.button_Save_PreProcesData.UseVisualStyleBackColor = true;
            this.button_Save_PreProcesData.Click += new System.EventHandler(this.button_Save_PreProcesData_Click);
            // 
            // groupBox_Cropping
            // 
            this.groupBox_Cropping.Controls.Add(this.groupBox3);
            this.groupBox_Cropping.Controls.Add(this.radioButton_LoadPixelInWorkArea);
            this.groupBox_Cropping.Controls.Add(this.radioButton_LoadAllPixels);
            resources.ApplyResources(this.groupBox_Cropping, "groupBox_Cropping");
            this.groupBox_Cropping.Name = "groupBox_Cropping";
            this.groupBox_Cropping.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label_WorkAreaCoordSys2);
            this.groupBox3.Controls.Add(this.label_WorkAreaCoordSys1);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.textBox_URX);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.textBox_LLX);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.textBox_LLY);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.textBox_URY);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label_WorkAreaCoordSys2
            // 
            resources.ApplyResources(this.label_WorkAreaCoordSys2, "label_WorkAreaCoordSys2");
            this.label_WorkAreaCoordSys2.Name = "label_WorkAreaCoordSys2";
            // 
            // label_WorkAreaCoordSys1
            // 
            resources.ApplyResources(this.label_WorkAreaCoordSys1, "label_WorkAreaCoordSys1");
            this.label_WorkAreaCoordSys1.Name = "label_WorkAreaCoordSys1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBox_URX
            // 
            resources.ApplyResources(this.textBox_URX, "textBox_URX");
            this.textBox_URX.Name = "textBox_URX";
            this.textBox_URX.Leave += new System.EventHandler(this.textBox_URX_Leave);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBox_LLX
            // 
            resources.ApplyResources(this.textBox_LLX, "textBox_LLX");
            this.textBox_LLX.Name = "textBox_LLX";
            this.textBox_LLX.Leave += new System.EventHandler(this.textBox_LLX_Leave);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // textBox_LLY
            // 
            resources.ApplyResources(this.textBox_LLY, "textBox_LLY");
            this.textBox_LLY.Name = "textBox_LLY";
            this.textBox_LLY.Leave += new System.EventHandler(this.textBox_LLY_Leave);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // textBox_URY
            // 
            resources.ApplyResources(this.textBox_URY, "textBox_URY");
            this.textBox_URY.Name = "textBox_URY";
            this.textBox_URY.Leave += new System.EventHandler(this.textBox_URY_Leave);
            // 
            // radioButton_LoadPixelInWorkArea
            // 
            resources.ApplyResources(this.radioButton_LoadPixelInWorkArea, "radioButton_LoadPixelInWorkArea");
            this.radioButton_LoadPixelInWorkArea.Name = "radioButton_LoadPixelInWorkArea";
            this.radioButton_LoadPixelInWorkArea.UseVisualStyleBackColor = true;
            this.radioButton_LoadPixelInWorkArea.CheckedChanged += new System.EventHandler(this.radioButton_LoadPixelInWorkArea_CheckedChanged);
            // 
            // radioButton_LoadAllPixels
            // 
            resources.ApplyResources(this.radioButton_LoadAllPixels, "radioButton_LoadAllPixels");
            this.radioButton_LoadAllPixels.Checked = true;
            this.radioButton_LoadAllPixels.Name = "radioButton_LoadAllPixels";
            this.radioButton_LoadAllPixels.TabStop = true;
            this.radioButton_LoadAllPixels.UseVisualStyleBackColor = true;
            this.radioButton_LoadAllPixels.CheckedChanged += new System.EventHandler(this.radioButton_LoadAllPixels_CheckedChanged);
            // 
            // tabPageMap
            // 
            resources.ApplyResources(this.tabPageMap, "tabPageMap");
            this.tabPageMap.BackColor = System.Drawing.SystemColors.Control;
            this.tabPageMap.Controls.Add(this.btn_CatchmentRemove);
            this.tabPageMap.Controls.Add(this.btn_CatchmentUpdate);
            this.tabPageMap.Controls.Add(this.btn_CatchmentDigitize);
            this.tabPageMap.Controls.Add(this.map);
            this.tabPageMap.Controls.Add(this.label_ij_CellCoord);
            this.tabPageMap.Controls.Add(this.label_CellCoord);
            this.tabPageMap.Controls.Add(this.label_xy_worldcoord);
            this.tabPageMap.Controls.Add(this.label_WorldCoord);
            this.tabPageMap.Controls.Add(this.btn_CatchmentDelineate);
            this.tabPageMap.Controls.Add(this.btn_BranchTrace);
            this.tabPageMap.Controls.Add(this.toolStrip1);
            this.tabPageMap.Name = "tabPageMap";
            // 
            // btn_CatchmentUpdate
            // 
            resources.ApplyResources(this.btn_CatchmentUpdate, "btn_CatchmentUpdate");
            this.btn_CatchmentUpdate.Name = "btn_CatchmentUpdate";
            this.btn_CatchmentUpdate.UseVisualStyleBackColor = true;
            this.btn_CatchmentUpdate.Click += new System.EventHandler(this.btn_CatchmentUpdate_Click);
            // 
            // btn_CatchmentDigitize
            // 
            resources.ApplyResources(this.btn_CatchmentDigitize, "btn_CatchmentDigitize");
            this.btn_CatchmentDigitize.Name = "btn_CatchmentDigitize";
            this.btn_CatchmentDigitize.UseVisualStyleBackColor = true;
            this.btn_CatchmentDigitize.Click += new System.EventHandler(this.btn_CatchmentDigitize_Click);
            // 
            // map
            // 
            resources.ApplyResources(this.map, "map");
            this.map.BackColor = System.Drawing.Color.White;
            this.map.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
            this.map.CurrentScale = 590591790D;
            this.map.DrawingQuality = ThinkGeo.MapSuite.Core.DrawingQuality.Default;
            this.map.MapFocusMode = ThinkGeo.MapSuite.DesktopEdition.MapFocusMode.Default;
            this.map.MapResizeMode = ThinkGeo.MapSuite.Core.MapResizeMode.PreserveScale;
            this.map.MapUnit = ThinkGeo.MapSuite.Core.GeographyUnit.DecimalDegree;
            this.map.MaximumScale = 80000000000000D;
            this.map.MinimumScale = 200D;
            this.map.Name = "map";
            this.map.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            this.map.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.map.ThreadingMode = ThinkGeo.MapSuite.DesktopEdition.MapThreadingMode.Default;
            this.map.ZoomLevelSnapping = ThinkGeo.MapSuite.DesktopEdition.ZoomLevelSnappingMode.Default;
            this.map.MouseMove += new System.Windows.Forms.MouseEventHandler(this.map_MouseMove);
            // 
            // label_ij_CellCoord
            // 
            resources.ApplyResources(this.label_ij_CellCoord, "label_ij_CellCoord");
            this.label_ij_CellCoord.Name = "label_ij_CellCoord";
            // 
            // label_CellCoord
            // 
            resources.ApplyResources(this.label_CellCoord, "label_CellCoord");
            this.label_CellCoord.Name = "label_CellCoord";
            // 
            // label_xy_worldcoord
            // 
            resources.ApplyResources(this.label_xy_worldcoord, "label_xy_worldcoord");
            this.label_xy_worldcoord.Name = "label_xy_worldcoord";
            // 
            // label_WorldCoord
            // 
            resources.ApplyResources(this.label_WorldCoord, "label_WorldCoord");
            this.label_WorldCoord.Name = "label_WorldCoord";
            // 
            // btn_CatchmentDelineate
            // 
            resources.ApplyResources(this.btn_CatchmentDelineate, "btn_CatchmentDelineate");
            this.btn_CatchmentDelineate.Name = "btn_CatchmentDelineate";
            this.btn_CatchmentDelineate.UseVisualStyleBackColor = true;
            this.btn_CatchmentDelineate.Click += new System.EventHandler(this.btn_CatchmentDelineate_Click);
            // 
            // btn_BranchTrace
            // 
            resources.ApplyResources(this.btn_BranchTrace, "btn_BranchTrace");
            this.btn_BranchTrace.Name = "btn_BranchTrace";
            this.btn_BranchTrace.UseVisualStyleBackColor = true;
            this.btn_BranchTrace.Click += new System.EventHandler(this.btn_BranchTrace_Click);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonPan,
            this.toolStripButtonZoomIn,
            this.toolStripButtonZoomOut,
            this.toolStripButtonFullExtent,
            this.toolStripSeparator3,
            this.toolStripButtonUp,
            this.toolStripButtonDown,
            this.toolStripButtonLeft,
            this.toolStripButtonRight,
            this.toolStripSeparator4,
            this.toolStripButtonUndo});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // toolStripButtonPan
            // 
            this.toolStripButtonPan.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonPan, "toolStripButtonPan");
            this.toolStripButtonPan.Name = "toolStripButtonPan";
            this.toolStripButtonPan.Click += new System.EventHandler(this.toolStripButtonPan_Click);
            // 
            // toolStripButtonZoomIn
            // 
            this.toolStripButtonZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonZoomIn, "toolStripButtonZoomIn");
            this.toolStripButtonZoomIn.Name = "toolStripButtonZoomIn";
            this.toolStripButtonZoomIn.Click += new System.EventHandler(this.toolStripButtonZoomIn_Click);
            // 
            // toolStripButtonZoomOut
            // 
            this.toolStripButtonZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonZoomOut, "toolStripButtonZoomOut");
            this.toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
            this.toolStripButtonZoomOut.Click += new System.EventHandler(this.toolStripButtonZoomOut_Click);
            // 
            // toolStripButtonFullExtent
            // 
            this.toolStripButtonFullExtent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonFullExtent, "toolStripButtonFullExtent");
            this.toolStripButtonFullExtent.Name = "toolStripButtonFullExtent";
            this.toolStripButtonFullExtent.Click += new System.EventHandler(this.toolStripButtonFullExtent_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripButtonUp
            // 
            this.toolStripButtonUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonUp, "toolStripButtonUp");
            this.toolStripButtonUp.Name = "toolStripButtonUp";
            this.toolStripButtonUp.Click += new System.EventHandler(this.toolStripButtonUp_Click);
            // 
            // toolStripButtonDown
            // 
            this.toolStripButtonDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonDown, "toolStripButtonDown");
            this.toolStripButtonDown.Name = "toolStripButtonDown";
            this.toolStripButtonDown.Click += new System.EventHandler(this.toolStripButtonDown_Click);
            // 
            // toolStripButtonLeft
            // 
            this.toolStripButtonLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonLeft, "toolStripButtonLeft");
            this.toolStripButtonLeft.Name = "toolStripButtonLeft";
            this.toolStripButtonLeft.Click += new System.EventHandler(this.toolStripButtonLeft_Click);
            // 
            // toolStripButtonRight
            // 
            this.toolStripButtonRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonRight, "toolStripButtonRight");
            this.toolStripButtonRight.Name = "toolStripButtonRight";
            this.toolStripButtonRight.Click += new System.EventHandler(this.toolStripButtonRight_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // toolStripButtonUndo
            // 
            this.toolStripButtonUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonUndo, "toolStripButtonUndo");
            this.toolStripButtonUndo.Name = "toolStripButtonUndo";
            this.toolStripButtonUndo.Click += new System.EventHandler(this.toolStripButtonUndo_Click);
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // btn_CatchmentRemove
            // 
            resources.ApplyResources(this.btn_CatchmentRemove, "btn_CatchmentRemove");
            this.btn_CatchmentRemove.Name = "btn_CatchmentRemove";
            this.btn_CatchmentRemove.UseVisualStyleBackColor = true;
            this.btn_CatchmentRemove.Click += new System.EventHandler(this.btn_CatchmentRemove_Click);
            // 
            // DelineateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_Close);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonHelp);
            this.Name = "DelineateForm";
            this.Load += new System.EventHandler(this.DelineateForm_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPageSetup.ResumeLayout(false);
            this.groupBox_Preprocessing.ResumeLayout(false);
            this.groupBox_Preprocessing.PerformLayout();
            this.groupBox_DEM.ResumeLayout(false);
            this.groupBox_DEM.PerformLayout();
            this.groupBox_CoordSys.ResumeLayout(false);
            this.groupBox_CoordSys.PerformLayout();
            this.groupBox_Resampling.ResumeLayout(false);
            this.groupBox_Resampling.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ResamplingFactor)).EndInit();
            this.groupBox_Cropping.ResumeLayout(false);
            this.groupBox_Cropping.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tabPageMap.ResumeLayout(false);
            this.tabPageMap.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btn_Close;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageSetup;
        private System.Windows.Forms.TabPage tabPageMap;
        private ThinkGeo.MapSuite.DesktopEdition.WinformsMap map;
        private System.Windows.Forms.Label label_ij_CellCoord;
        private System.Windows.Forms.Label label_CellCoord;
        private System.Windows.Forms.Label label_xy_worldcoord;
        private System.Windows.Forms.Label label_WorldCoord;
        private System.Windows.Forms.Button btn_CatchmentDelineate;
        private System.Windows.Forms.Button btn_BranchTrace;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonPan;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomIn;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomOut;
        private System.Windows.Forms.ToolStripButton toolStripButtonFullExtent;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButtonUp;
        private System.Windows.Forms.ToolStripButton toolStripButtonDown;
        private System.Windows.Forms.ToolStripButton toolStripButtonLeft;
        private System.Windows.Forms.ToolStripButton toolStripButtonRight;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButtonUndo;
        private System.Windows.Forms.GroupBox groupBox_Preprocessing;
        private System.Windows.Forms.Button button_PrepareForDelineation;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button_Save_PreProcesData;
        private System.Windows.Forms.GroupBox groupBox_DEM;
        private System.Windows.Forms.Label label_RasterFormat;
        private System.Windows.Forms.GroupBox groupBox_CoordSys;
        private System.Windows.Forms.RadioButton radioButton_Projection;
        private System.Windows.Forms.RadioButton radioButton_NoProj;
        private System.Windows.Forms.TextBox textBox_Projection;
        private System.Windows.Forms.Button button_BrowseProjection;
        private System.Windows.Forms.Label label_DEM;
        private System.Windows.Forms.ComboBox comboBox_RasterFormat;
        private System.Windows.Forms.TextBox textBox_DEM;
        private System.Windows.Forms.Button button_Browse_DEM;
        private System.Windows.Forms.GroupBox groupBox_Resampling;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox textBox_Warning;
        private System.Windows.Forms.Label label_Raster_Crop_And_Resampled_Dimen;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label_Raster_Cropped_Dimen;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label_Raster_Source_Dimen;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown numericUpDown_ResamplingFactor;
        private System.Windows.Forms.GroupBox groupBox_Cropping;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox_URX;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBox_LLX;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBox_LLY;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBox_URY;
        private System.Windows.Forms.RadioButton radioButton_LoadPixelInWorkArea;
        private System.Windows.Forms.RadioButton radioButton_LoadAllPixels;
        private PreprocessProgressBar preprocessProgressBar;
        private System.Windows.Forms.Button button_CancelPreproccessing;
        private System.Windows.Forms.Label label_WorkAreaCoordSys2;
        private System.Windows.Forms.Label label_WorkAreaCoordSys1;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.RadioButton radioButton_Geographical;
        private System.Windows.Forms.Button btn_CatchmentUpdate;
        private System.Windows.Forms.Button btn_CatchmentDigitize;
        private System.Windows.Forms.Button btn_CatchmentRemove;
    }
}
