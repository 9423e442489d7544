using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Engine
{
    /// <summary>
    /// Preprocesses an elevation raster (lakes and flow directions) and keeps the branches and
    /// catchments delineated on it. All geometry is in the raster's map coordinates.
    /// </summary>
    public class DelineationEngine
    {
        /// <summary>Opens a .ppdd file written by DelineationData.SavePreprocessedDelineationData.</summary>
        public DelineationEngine(string ppddPath)
        {
            this.DelineationData = DelineationData.ReadPreprocessedDelineationData(ppddPath);
        }

        /// <summary>An engine for the raster; PrepareForDelineation does the preprocessing.</summary>
        public DelineationEngine(ElevationRaster elevationRaster)
        {
            this.DelineationData = new DelineationData(elevationRaster);
        }

        /// <summary>Raised with progress during preprocessing; a handler may cancel.</summary>
        public event Action<DelineationEventInfo> PreProcessEvent;

        public DelineationData DelineationData { get; }

        private ElevationRaster _Dem => this.DelineationData.ElevationRaster;

        #region Preprocessing

        /// <summary>
        /// Fills depressions into lakes and sets the flow directions.
        /// </summary>
        /// <param name="assumeInternalUndefinedAreasAsLakes">
        /// True: undefined areas not touching the border are flooded as lake; false: they drain.
        /// </param>
        /// <param name="unused">Accepted as the caller passes it; it has no effect.</param>
        /// <exception cref="CanceledByUserException">A PreProcessEvent handler set cancelOperation.</exception>
        public void PrepareForDelineation(bool assumeInternalUndefinedAreasAsLakes, bool unused)
        {
            this._RaisePreProcessEvent(new DelineationEventInfo
            {
                ProgressBar_MaxValue = 100,
                ProgressBar_Message = "Preprocessing: filling depressions and computing flow directions",
                ProgressBar_Value = 0,
            });

            int lastValue = 0;
            DepressionFlooding.Run(this._Dem, assumeInternalUndefinedAreasAsLakes,
                value =>
                {
                    if (value != lastValue)
                    {
                        lastValue = value;
                        this._RaisePreProcessEvent(new DelineationEventInfo { ProgressBar_Value = value });
                    }
                },
                out LakeRaster lakeRaster, out DirectionRaster directionRaster);

            this.DelineationData.LakeRaster = lakeRaster;
            this.DelineationData.DirectionRaster = directionRaster;
            this._RaisePreProcessEvent(new DelineationEventInfo { ProgressBar_Value = 100 });
        }

        private void _RaisePreProcessEvent(DelineationEventInfo info)
        {
            this.PreProcessEvent?.Invoke(info);
            if (info.cancelOperation)
            {
                throw new CanceledByUserException();
            }
        }

        #endregion

        #region Branches

        /// <summary>
        /// Traces a branch downstream from the cell under the point until the border, an undefined
        /// cell or an existing branch (which it joins) and stores it with the id. False, and nothing
        /// stored, when the point is outside the grid, undefined or on a branch.
        /// </summary>
        public bool AddNewBranchFromUpStreamPoint(Point upstreamPoint, string id, ref WellKnownLineString branchLine)
        {
            if (!this._TraceBranch(upstreamPoint, out List<int> cells, out WellKnownLineString line))
            {
                return false;
            }

            this.DelineationData.BranchRaster.AddBranch(id, cells);
            branchLine = line;
            return true;
        }

        /// <summary>The branch AddNewBranchFromUpStreamPoint would add, nothing stored; null when none.</summary>
        public WellKnownLineString TraceBranchFromUpstreamPoint(Point upstreamPoint)
        {
            return this._TraceBranch(upstreamPoint, out _, out WellKnownLineString line) ? line : null;
        }

        /// <summary>Adds (or replaces) a branch over every cell the line passes through.</summary>
        public void AddNewBranchFromShape(string id, Geometry geometry)
        {
            var cells = this._LineCells(geometry);
            if (cells != null)
            {
                this.DelineationData.BranchRaster.AddBranch(id, cells);
            }
        }

        public void RemoveBranch(string id)
        {
            this.DelineationData.BranchRaster.RemoveBranch(id);
        }

        /// <summary>Branch id1 takes the new geometry; branch id2 is removed.</summary>
        public void MergeBranches(string id1, string id2, Geometry geometry)
        {
            this.DelineationData.BranchRaster.RemoveBranch(id2);
            this.ChangeBranchGeometry(id1, geometry);
        }

        public void ChangeBranchGeometry(string id, Geometry geometry)
        {
            this.DelineationData.BranchRaster.RemoveBranch(id);
            this.AddNewBranchFromShape(id, geometry);
        }

        /// <summary>
        /// Branch idCut is replaced by id1 and, when id2 is not empty, id2, with their geometries
        /// (a null geometry or empty id adds nothing).
        /// </summary>
        public void CutBranch(string idCut, string id1, string id2, Geometry geometry1, Geometry geometry2)
        {
            this.DelineationData.BranchRaster.RemoveBranch(idCut);
            if (!string.IsNullOrEmpty(id1) && geometry1 != null)
            {
                this.AddNewBranchFromShape(id1, geometry1);
            }

            if (!string.IsNullOrEmpty(id2) && geometry2 != null)
            {
                this.AddNewBranchFromShape(id2, geometry2);
            }
        }

        private bool _TraceBranch(Point upstreamPoint, out List<int> cells, out WellKnownLineString line)
        {
            cells = new List<int>();
            line = null;
            var dem = this._Dem;
            var branches = this.DelineationData.BranchRaster;
            var directions = this.DelineationData.DirectionRaster;
            int cell = dem.GetCellIndex(upstreamPoint);
            if (cell < 0 || !dem.IsDefined(cell) || branches.IsBranchCell(cell))
            {
                return false;
            }

            var points = new List<Point>();
            int n = dem.nx * dem.ny;
            while (cell >= 0 && cells.Count <= n)
            {
                cells.Add(cell);
                points.Add(dem.CellCentreToMap(cell % dem.nx, cell / dem.nx));
                int next = directions.GetDownstreamIndex(cell);
                if (next < 0 || directions.GetDownstreamIndex(next) < 0 && !dem.IsDefined(next))
                {
                    break;
                }

                if (branches.IsBranchCell(next))
                {
                    points.Add(dem.CellCentreToMap(next % dem.nx, next / dem.nx));
                    break;
                }

                cell = next;
            }

            if (points.Count < 2)
            {
                return false;
            }

            line = new WellKnownLineString(points);
            return true;
        }

        /// <summary>The cells a line geometry passes through, in order; null when it is no line.</summary>
        private List<int> _LineCells(Geometry geometry)
        {
            var line = geometry == null ? null : Geometry.ToWellKnownGeometry(geometry, true) as WellKnownLineString;
            if (line == null)
            {
                return null;
            }

            var dem = this._Dem;
            var cells = new List<int>();
            var pixels = line.Points
                .Select(dem.ToFractionalPixel)
                .ToList();
            if (pixels.Count == 1)
            {
                this._AddCell(pixels[0].FloorX, pixels[0].FloorY, cells);
            }

            for (int k = 0; k + 1 < pixels.Count; k++)
            {
                this._AddSegmentCells(pixels[k].ix, pixels[k].iy, pixels[k + 1].ix, pixels[k + 1].iy, cells);
            }

            return cells;
        }

        /// <summary>
        /// Adds the cells the segment passes through (a grid walk; a crossing exactly through a
        /// cell corner steps diagonally, leaving out the cells only touched at the corner).
        /// </summary>
        private void _AddSegmentCells(double x0, double y0, double x1, double y1, List<int> cells)
        {
            const double tolerance = 1e-9;
            int i = (int)Math.Floor(x0);
            int j = (int)Math.Floor(y0);
            int iEnd = (int)Math.Floor(x1);
            int jEnd = (int)Math.Floor(y1);
            int stepI = Math.Sign(x1 - x0);
            int stepJ = Math.Sign(y1 - y0);
            double tDeltaX = stepI != 0 ? 1.0 / Math.Abs(x1 - x0) : double.PositiveInfinity;
            double tDeltaY = stepJ != 0 ? 1.0 / Math.Abs(y1 - y0) : double.PositiveInfinity;
            double tMaxX = stepI > 0 ? (i + 1 - x0) * tDeltaX : stepI < 0 ? (x0 - i) * tDeltaX : double.PositiveInfinity;
            double tMaxY = stepJ > 0 ? (j + 1 - y0) * tDeltaY : stepJ < 0 ? (y0 - j) * tDeltaY : double.PositiveInfinity;
            this._AddCell(i, j, cells);
            int steps = Math.Abs(iEnd - i) + Math.Abs(jEnd - j);
            for (int s = 0; s < steps && (i != iEnd || j != jEnd); s++)
            {
                if (Math.Abs(tMaxX - tMaxY) < tolerance)
                {
                    i += stepI;
                    j += stepJ;
                    tMaxX += tDeltaX;
                    tMaxY += tDeltaY;
                }
                else if (tMaxX < tMaxY)
                {
                    i += stepI;
                    tMaxX += tDeltaX;
                }
                else
                {
                    j += stepJ;
                    tMaxY += tDeltaY;
                }

                this._AddCell(i, j, cells);
            }
        }

        private void _AddCell(int i, int j, List<int> cells)
        {
            var dem = this._Dem;
            if (dem.IsInside(i, j))
            {
                int cell = i + j * dem.nx;
                if (cells.Count == 0 || cells[cells.Count - 1] != cell)
                {
                    cells.Add(cell);
                }
            }
        }

        #endregion

        #region Catchments

        /// <summary>
        /// True when the cell under the point is on the grid, defined and not an outlet, and, for a lake
        /// cell, the lake's outlet (where an outlet in the lake is moved to) is not an outlet either.
        /// </summary>
        public bool CanAddCatchmentAtPoint(Point point)
        {
            var catchments = this.DelineationData.CatchmentRaster;
            int cell = this._Dem.GetCellIndex(point);
            return cell >= 0 && this._Dem.IsDefined(cell) && !catchments.IsOutlet(cell) && !catchments.IsOutlet(this._LakeOutlet(cell));
        }

        /// <summary>
        /// Adds the catchment of the cell under the point: every cell whose flow reaches it before
        /// any other outlet. With allowCatchmentOutletInLake, an outlet in a lake moves to the lake's
        /// outlet so the catchment holds the whole lake. A catchment the outlet lay in is reduced and
        /// returned as updatedId / updatedPolygon (else empty and null). False when the point is
        /// outside the grid, undefined or already an outlet.
        /// </summary>
        public bool AddCatchmentFromDownstreamPoint(Point point, string newId, bool allowCatchmentOutletInLake,
                                                    out WellKnownMultiPolygon newPolygon, out string updatedId,
                                                    out WellKnownMultiPolygon updatedPolygon)
        {
            newPolygon = null;
            updatedId = string.Empty;
            updatedPolygon = null;
            var dem = this._Dem;
            var catchments = this.DelineationData.CatchmentRaster;
            int outlet = dem.GetCellIndex(point);
            if (outlet < 0 || !dem.IsDefined(outlet))
            {
                return false;
            }

            if (allowCatchmentOutletInLake)
            {
                outlet = this._LakeOutlet(outlet);
            }

            if (catchments.IsOutlet(outlet))
            {
                return false;
            }

            this.RemoveCatchment(newId);

            var former = catchments.FindByNumber(catchments.Numbers[outlet]);
            var entry = catchments.Add(newId, outlet);
            foreach (int cell in this._UpstreamCells(outlet))
            {
                catchments.Numbers[cell] = entry.Number;
            }

            newPolygon = this._Polygon(entry.Number);
            if (former != null)
            {
                updatedId = former.Id;
                updatedPolygon = this._Polygon(former.Number);
            }

            return true;
        }

        /// <summary>
        /// Adds a user-drawn catchment: the cells whose centres lie inside the polygon take it (leaving
        /// their former catchment); its outlet is the cell under the point. False when the outlet is
        /// outside the grid.
        /// </summary>
        public bool AddNewCatchmentFromPolygon(WellKnownMultiPolygon polygon, Point outletPoint, string id)
        {
            var dem = this._Dem;
            var catchments = this.DelineationData.CatchmentRaster;
            int outlet = dem.GetCellIndex(outletPoint);
            if (polygon == null || outlet < 0)
            {
                return false;
            }

            this.RemoveCatchment(id);
            var entry = catchments.Add(id, outlet);
            foreach (int cell in this._CellsInside(polygon))
            {
                catchments.Numbers[cell] = entry.Number;
            }

            return true;
        }

        /// <summary>
        /// Recomputes the listed catchments from their outlets (cells no longer draining to them
        /// become 0; other catchments keep their cells) and returns one multipolygon per id, in the
        /// given order, an empty one for an unknown id.
        /// </summary>
        public IEnumerable<WellKnownMultiPolygon> UpdateCatchmentShapesByOutlet(List<string> catchmentIds)
        {
            var catchments = this.DelineationData.CatchmentRaster;
            var entries = catchmentIds.Select(catchments.Find).ToList();
            foreach (var entry in entries.Where(e => e != null).Distinct())
            {
                catchments.ClearCells(entry.Number);
            }

            foreach (var entry in entries.Where(e => e != null).Distinct())
            {
                foreach (int cell in this._UpstreamCells(entry.OutletIndex))
                {
                    if (catchments.Numbers[cell] == 0)
                    {
                        catchments.Numbers[cell] = entry.Number;
                    }
                }
            }

            return entries
                .Select(e => e == null ? new WellKnownMultiPolygon(new List<List<Point>>[0]) : this._Polygon(e.Number))
                .ToList();
        }

        /// <summary>Removes the catchment, freeing its cells and its outlet.</summary>
        public void RemoveCatchment(string id)
        {
            var catchments = this.DelineationData.CatchmentRaster;
            var entry = catchments.Find(id);
            if (entry != null)
            {
                catchments.Remove(entry);
            }
        }

        /// <summary>For a lake cell, the cell of its lake's outlet, where an outlet in the lake moves to; else the cell.</summary>
        private int _LakeOutlet(int cell)
        {
            var lake = this.DelineationData.LakeRaster.GetLakePixel(cell % this._Dem.nx, cell / this._Dem.nx);
            return lake == null ? cell : lake.outletPixel.FloorX + lake.outletPixel.FloorY * this._Dem.nx;
        }

        /// <summary>
        /// The outlet cell and every cell whose flow reaches it before any other catchment outlet.
        /// </summary>
        private List<int> _UpstreamCells(int outlet)
        {
            var dem = this._Dem;
            var directions = this.DelineationData.DirectionRaster.Directions;
            var otherOutlets = new HashSet<int>(this.DelineationData.CatchmentRaster.Catchments.Select(c => c.OutletIndex));
            otherOutlets.Remove(outlet);
            int nx = dem.nx;
            var cells = new List<int> { outlet };
            for (int head = 0; head < cells.Count; head++)
            {
                int c = cells[head];
                int ci = c % nx;
                int cj = c / nx;
                for (int d = 0; d < 8; d++)
                {
                    int m = DirectionRaster.Neighbour(ci, cj, d, nx, dem.ny);
                    if (m >= 0 && directions[m] == (d + 4) % 8 && !otherOutlets.Contains(m))
                    {
                        cells.Add(m);
                    }
                }
            }

            return cells;
        }

        /// <summary>The cells whose centres lie inside the multipolygon (even-odd over all rings).</summary>
        private List<int> _CellsInside(WellKnownMultiPolygon polygon)
        {
            var dem = this._Dem;
            var edges = new List<double[]>();
            foreach (var ring in polygon.Polygons.SelectMany(rings => rings))
            {
                var pixels = ring
                    .Select(dem.ToFractionalPixel)
                    .ToList();
                for (int k = 0; k < pixels.Count; k++)
                {
                    var a = pixels[k];
                    var b = pixels[(k + 1) % pixels.Count];
                    if (a.iy != b.iy)
                    {
                        edges.Add(new[] { a.ix, a.iy, b.ix, b.iy });
                    }
                }
            }

            var cells = new List<int>();
            if (edges.Count == 0)
            {
                return cells;
            }

            int jMin = Math.Max(0, (int)Math.Floor(edges.Min(e => Math.Min(e[1], e[3]))));
            int jMax = Math.Min(dem.ny - 1, (int)Math.Ceiling(edges.Max(e => Math.Max(e[1], e[3]))));
            var crossings = new List<double>();
            for (int j = jMin; j <= jMax; j++)
            {
                double y = j + 0.5;
                crossings.Clear();
                foreach (var e in edges)
                {
                    if ((e[1] <= y && y < e[3]) || (e[3] <= y && y < e[1]))
                    {
                        crossings.Add(e[0] + (y - e[1]) * (e[2] - e[0]) / (e[3] - e[1]));
                    }
                }

                crossings.Sort();
                for (int k = 0; k + 1 < crossings.Count; k += 2)
                {
                    int iFirst = Math.Max(0, (int)Math.Ceiling(crossings[k] - 0.5));
                    int iLast = Math.Min(dem.nx - 1, (int)Math.Ceiling(crossings[k + 1] - 0.5) - 1);
                    for (int i = iFirst; i <= iLast; i++)
                    {
                        cells.Add(i + j * dem.nx);
                    }
                }
            }

            return cells;
        }

        private WellKnownMultiPolygon _Polygon(int number)
        {
            return CatchmentPolygonTracer.Trace(this._Dem, this.DelineationData.CatchmentRaster.Numbers, number);
        }

        #endregion
    }
}
