using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LANNOLOR.MHydro.CatchmentDelineation.GUI;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CatchmentDelineation.Tests
{
    /// <summary>
    /// Small DEMs written the way a user has them: an ESRI ASCII grid or a dfs2 file.
    /// The valley DEM: 20 x 14 cells of 10 m, lower-left corner (1000, 2000). Two valleys run south (to j = 0)
    /// along i = 5 and i = 14; a pit around cell (10, 9); cells (16..17, 10..11) are undefined.
    /// </summary>
    internal static class TestData
    {
        public const int Nx = 20;
        public const int Ny = 14;
        public const double Cell = 10.0;
        public const double Xll = 1000.0;
        public const double Yll = 2000.0;
        public const float DelVal = -9999f;

        public static float[] Valleys()
        {
            var z = new float[Nx * Ny];
            for (int j = 0; j < Ny; j++)
            {
                for (int i = 0; i < Nx; i++)
                {
                    float value = 100 + 2 * j + 3 * Math.Min(Math.Abs(i - 5), Math.Abs(i - 14));
                    int r2 = (i - 10) * (i - 10) + (j - 9) * (j - 9);
                    if (r2 <= 2)
                    {
                        value = 110 + r2;
                    }
                    if (i >= 16 && i <= 17 && j >= 10 && j <= 11)
                    {
                        value = DelVal;
                    }
                    z[i + j * Nx] = value;
                }
            }
            return z;
        }

        /// <summary>Centre of cell (i, j) in map coordinates.</summary>
        public static double X(int i) => Xll + (i + 0.5) * Cell;

        public static double Y(int j) => Yll + (j + 0.5) * Cell;

        public static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "cdtest_" + Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>An ESRI ASCII grid, rows from the top; the NODATA_value line only when asked.</summary>
        public static string WriteAsc(float[] z, int nx, int ny, bool nodataLine = true, double xll = Xll, double yll = Yll)
        {
            var text = new StringBuilder();
            text.AppendLine("ncols " + nx);
            text.AppendLine("nrows " + ny);
            text.AppendLine("xllcorner " + xll.ToString(CultureInfo.InvariantCulture));
            text.AppendLine("yllcorner " + yll.ToString(CultureInfo.InvariantCulture));
            text.AppendLine("cellsize " + Cell.ToString(CultureInfo.InvariantCulture));
            if (nodataLine)
            {
                text.AppendLine("NODATA_value " + DelVal.ToString(CultureInfo.InvariantCulture));
            }
            for (int j = ny - 1; j >= 0; j--)
            {
                text.AppendLine(string.Join(" ", Enumerable.Range(0, nx).Select(i => z[i + j * nx].ToString(CultureInfo.InvariantCulture))));
            }
            var path = TempFile(".asc");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// A one-item dfs2, by default with no projection and the origin at the lower-left corner; with a
        /// projection the origin is the first cell's centre in longitude/latitude.
        /// </summary>
        public static string WriteDfs2(float[] z, string projection = "NON-UTM", double x0 = Xll, double y0 = Yll)
        {
            var path = TempFile(".dfs2");
            Dfs2FileRasterElevationFactory.WriteDfs2File(path, Nx, Ny, Cell, Cell, x0, y0, projection, 0.0, DelVal, "Elevation", (float[])z.Clone());
            return path;
        }
    }

    /// <summary>
    /// Opens the DelineateForm as the example host does and drives it through its own handlers and the map
    /// control's mouse input.
    /// </summary>
    internal sealed class FormDriver : IDisposable
    {
        public readonly Collection<Feature> Branches = new Collection<Feature>();
        public readonly Collection<Feature> Catchments = new Collection<Feature>();
        public readonly Collection<Feature> Outlets = new Collection<Feature>();
        public readonly DelineateForm Form;
        private readonly Timer _messageBoxCloser = new Timer { Interval = 100 };

        public FormDriver(bool riverTracingOnly = false)
        {
            this.Form = new DelineateForm(this.Branches, this.Catchments, this.Outlets);
            this.Form.RiverTracingOnly = riverTracingOnly;
            this.Form.Show();
            // A message box waits for a click: it is closed, so that a test goes on and fails instead of hanging.
            this._messageBoxCloser.Tick += (sender, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    box.Close();
                }
            };
            this._messageBoxCloser.Start();
        }

        public WinformsMap Map => this.Get<WinformsMap>("map");

        public CatchmentDelineationManager Manager => this.Get<CatchmentDelineationManager>("_catchmentDelineationManager");

        public T Get<T>(string field)
        {
            return (T)typeof(DelineateForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.Form);
        }

        /// <summary>Calls one of the form's event handlers (or other private methods) by name.</summary>
        public object Call(string method, params object[] args)
        {
            try
            {
                return typeof(DelineateForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(this.Form, args.Length == 0 ? new object[] { this, EventArgs.Empty } : args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public void Click(string handler)
        {
            this.Call(handler, this, EventArgs.Empty);
        }

        /// <summary>Picks the raster format and types the DEM path, as the user does.</summary>
        public void ChooseDem(DelineateForm.RasterFormat.rasterFormatType type, string path)
        {
            var combo = this.Get<ComboBox>("comboBox_RasterFormat");
            combo.SelectedIndex = (int)type;
            this.Get<TextBox>("textBox_DEM").Text = path;
        }

        /// <summary>Preprocesses (or loads) the chosen DEM with the Preprocess button's handler.</summary>
        public void Preprocess()
        {
            this.Click("button_PrepareForDelineation_Click");
        }

        private System.Drawing.Point Screen(double x, double y)
        {
            var extent = this.Map.CurrentExtent;
            return new System.Drawing.Point(
                (int)Math.Round((x - extent.UpperLeftPoint.X) * this.Map.Width / extent.Width),
                (int)Math.Round((extent.UpperLeftPoint.Y - y) * this.Map.Height / extent.Height));
        }

        private void Mouse(string method, double x, double y, int clicks)
        {
            var p = this.Screen(x, y);
            var args = new MouseEventArgs(clicks == 0 ? MouseButtons.None : MouseButtons.Left, clicks, p.X, p.Y, 0);
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.Map, new object[] { args });
        }

        /// <summary>Moves the mouse over the map to the world point.</summary>
        public void MoveTo(double x, double y)
        {
            this.Mouse("OnMouseMove", x, y, 0);
        }

        /// <summary>A left click on the map at the world point.</summary>
        public void ClickAt(double x, double y)
        {
            this.Mouse("OnMouseDown", x, y, 1);
            this.Mouse("OnMouseUp", x, y, 1);
            this.Mouse("OnMouseClick", x, y, 1);
        }

        /// <summary>The second press of a double click at the world point.</summary>
        public void DoubleClickAt(double x, double y)
        {
            this.Mouse("OnMouseDown", x, y, 2);
            this.Mouse("OnMouseUp", x, y, 2);
        }

        public void Dispose()
        {
            this._messageBoxCloser.Dispose();
            this.Form.Dispose();
        }
    }
}
