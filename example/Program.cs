/*
 * Runs the delineation dialog as a stand-alone program. Main creates three empty feature
 * collections and hands them to the dialog. It then applies the command-line arguments to the
 * dialog in the order given, and treats each argument that is not an option as a shapefile to
 * overlay. Once the modal dialog closes, it prints how many features each collection holds.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using LANNOLOR.MapSuite.Core;
using LANNOLOR.MHydro.CatchmentDelineation.GUI;
using ThinkGeo.MapSuite.Core;

namespace DelineateExample
{
    /// <summary>
    /// A short host: it hands its branch, catchment and outlet collections to the delineation
    /// dialog, and prints what they hold when the dialog closes.
    /// Arguments: [--prj features.prj] [--river-tracing-only] [--area xll yll xur yur] [overlay.shp ...]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var branches = new Collection<Feature>();
            var catchments = new Collection<Feature>();
            var outlets = new Collection<Feature>();

            Application.EnableVisualStyles();
            var form = new DelineateForm(branches, catchments, outlets);
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prj":
                        // The path must follow --prj; ++i reads it and also makes the loop skip
                        // it.
                        form.MapProjection_Feature = File.ReadAllText(args[++i]);
                        break;
                    case "--river-tracing-only":
                        form.RiverTracingOnly = true;
                        break;
                    case "--area":
                        // The next four arguments are read as xll yll xur yur, and i += 4 skips
                        // them. For example, "--area 0 0 100 50" uses arguments i+1 through i+4.
                        form.SetWorkingArea(Number(args[i + 1]), Number(args[i + 2]), Number(args[i + 3]), Number(args[i + 4]));
                        i += 4;
                        break;
                    default:
                        // Any argument that is not a recognised option is taken as a shapefile
                        // path.
                        form.AddShapeFileFeatureLayer(ShapeFileLayer(args[i]));
                        break;
                }
            }

            // The handler is attached before ShowDialog, so it can fire while the dialog is open.
            form.HelpRequested += (sender, e) =>
                Console.WriteLine("Help: file {0}, topic {1}", HelpTopicDefinition.HelpFile, form.HelpTopicID);
            form.ShowDialog();

            // This line runs only after ShowDialog returns. It reports whatever the dialog has
            // left in the collections it was given.
            Console.WriteLine("Branches: {0}, catchments: {1}, outlets: {2}", branches.Count, catchments.Count, outlets.Count);
            return 0;
        }

        private static double Number(string text)
        {
            // The invariant culture makes "12.5" parse as twelve and a half under any system
            // locale.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An overlay in a plain style, with the projection of the .prj file beside it.
        /// </summary>
        private static ShapeFileFeatureLayer ShapeFileLayer(string path)
        {
            var layer = new ShapeFileFeatureLayer(path);
            var zoomLevel = layer.ZoomLevelSet.ZoomLevel01;
            zoomLevel.DefaultAreaStyle = new AreaStyle(new GeoPen(new GeoColor(90, 90, 90), 1), new GeoSolidBrush(GeoColor.FromArgb(60, 120, 120, 120)));
            zoomLevel.DefaultLineStyle = new LineStyle(new GeoPen(new GeoColor(90, 90, 90), 1));
            zoomLevel.DefaultPointStyle = new PointStyle(PointSymbolType.Circle, new GeoSolidBrush(new GeoColor(90, 90, 90)), 4);
            // The one style set on ZoomLevel01 applies through level 20.
            zoomLevel.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            // For example, "rivers.shp" becomes "rivers.prj" in the same folder.
            var prjFile = Path.ChangeExtension(path, ".prj");
            if (File.Exists(prjFile))
            {
                var wkt = File.ReadAllText(prjFile);
                // When no .prj file exists, the feature source's projection is left unchanged.
                layer.FeatureSource.Projection = new PrjProjection(wkt, wkt);
            }
            return layer;
        }
    }
}
