/*
 * Fills the depressions of an elevation grid and sets D8 flow directions, in three phases that
 * report progress up to 70, 85 and 100. A priority-flood starts from active cells on the border or
 * beside draining undefined cells. It raises each cell to the lowest level from which it can
 * spill, and records the processing order and the direction back to the cell each was reached
 * from. Connected cells raised above their elevation become numbered lakes, routed breadth-first
 * to their outlet. Every other active cell takes its steepest strictly descending neighbour on the
 * filled surface, or else leaves the grid or follows its flood parent.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.MHydro.CatchmentDelineation.Data;

namespace LANNOLOR.MHydro.CatchmentDelineation.Engine
{
    /// <summary>
    /// The preprocessing: a priority-flood from the drains (the grid border and the undefined
    /// areas that drain) turns depressions into lakes, then D8 flow directions are set on the
    /// lake-filled surface. O(n log n) for n cells.
    /// </summary>
    /// <remarks>
    /// No flow loops: a cell flows to a neighbour with a lower filled level, or, on a flat, to
    /// the neighbour it was flooded from (processed earlier); lake cells flow along shortest paths
    /// to the lake's outlet, which is processed before every cell of its lake.
    /// </remarks>
    internal static class DepressionFlooding
    {
        /// <summary>
        /// Value that the lake routing below treats as an unset direction.
        /// </summary>
        private const byte _none = (byte)DirectionRaster.directionEnum.NONE;

        /// <summary>Neighbour order for a drain: orthogonal first.</summary>
        private static readonly int[] _drainSearchOrder = { 0, 2, 4, 6, 1, 3, 5, 7 };

        /// <param name="interiorUndefinedAsLake">
        /// When true, undefined areas that do not touch the border are flooded as lake;
        /// when false every undefined cell drains.
        /// </param>
        /// <param name="reportProgress">Called with 0..100 now and then.</param>
        public static void Run(ElevationRaster dem, bool interiorUndefinedAsLake, Action<int> reportProgress,
                               out LakeRaster lakeRaster, out DirectionRaster directionRaster)
        {
            int nx = dem.nx;
            int ny = dem.ny;
            int n = nx * ny;
            // Progress stride shared by all three phases, about fifty reports each; for n = 1000
            // it is 20, and for n < 50 it is 1, so the modulo never divides by zero.
            int step = Math.Max(1, n / 50);

            // Active cells take part in the flooding; drains are the undefined cells that are not active.
            var active = new bool[n];
            var z = new float[n];
            for (int k = 0; k < n; k++)
            {
                active[k] = dem.IsDefined(k);
                // Undefined cells get negative infinity, so an interior undefined cell made active
                // later is always at or below its parent's level and ends up inside a lake.
                z[k] = active[k] ? dem.fArrar[k] : float.NegativeInfinity;
            }

            // Reused in turn as the drain queue, the flat/pit queue and the lake-cell list; n
            // entries suffice because each use enqueues a cell at most once.
            var buffer = new int[n];
            if (interiorUndefinedAsLake)
            {
                _MarkInteriorUndefinedActive(nx, ny, active, buffer);
            }

            // Seeds: active cells on the border or beside a drain.
            var fill = new float[n];
            var order = new int[n];
            var parentDirection = new byte[n];
            var visited = new bool[n];
            var seed = new bool[n];
            var heap = new MinHeap(n);
            for (int k = 0; k < n; k++)
            {
                if (!active[k])
                {
                    continue;
                }

                int i = k % nx;
                int j = k / nx;
                // Border cells are seeds outright; the neighbour loop only runs for interior
                // cells, so every neighbour index it reads is inside the grid.
                bool isSeed = i == 0 || j == 0 || i == nx - 1 || j == ny - 1;
                for (int d = 0; d < 8 && !isSeed; d++)
                {
                    isSeed = !active[DirectionRaster.Neighbour(i, j, d, nx, ny)];
                }

                if (isSeed)
                {
                    seed[k] = true;
                    // Marking cells visited when they are queued, not when processed, keeps each
                    // cell to a single push and bounds the heap and queue at n.
                    visited[k] = true;
                    fill[k] = z[k];
                    heap.Push(k, z[k]);
                }
            }

            // Priority-flood; cells flooded to their parent's level go through a plain queue.
            int[] pit = buffer;
            int pitHead = 0;
            int pitTail = 0;
            int processed = 0;
            while (pitHead < pitTail || heap.Count > 0)
            {
                // Queued cells carry the current minimum level, so draining the queue before the
                // heap keeps the processing order non-decreasing in level; order[] records that
                // rank for the outlet choice and for the flat rule.
                int c = pitHead < pitTail ? pit[pitHead++] : heap.Pop();
                order[c] = processed++;
                if (processed % step == 0)
                {
                    // The flood phase maps to 0..70; the long arithmetic avoids overflow of 70 *
                    // processed on large grids.
                    reportProgress((int)(70L * processed / n));
                }

                int ci = c % nx;
                int cj = c / nx;
                for (int d = 0; d < 8; d++)
                {
                    int m = DirectionRaster.Neighbour(ci, cj, d, nx, ny);
                    if (m < 0 || !active[m] || visited[m])
                    {
                        continue;
                    }

                    visited[m] = true;
                    // Stores the direction from m back to c, which assumes that adding 4 reverses
                    // a direction: a cell found through d = 1 points back with 5.
                    parentDirection[m] = (byte)((d + 4) % 8);
                    // Cells at or below the current level, including equal ones on flats, take
                    // that level and skip the heap. Only strictly lower cells end with fill above
                    // z and count as lake.
                    if (z[m] <= fill[c])
                    {
                        fill[m] = fill[c];
                        pit[pitTail++] = m;
                    }
                    else
                    {
                        fill[m] = z[m];
                        heap.Push(m, z[m]);
                    }
                }
            }

            // Lakes: 8-connected flooded cells (neighbouring flooded cells share one level).
            var directions = DirectionRaster.NewEmpty(n);

            // Lake numbers start at 1, so 0 means not a lake, and lake k is lakes[k - 1].
            var lakeNumbers = new int[n];
            var lakes = new List<LakePixel>();
            var lakeCells = buffer;
            var outletQueue = new int[n];
            for (int k = 0; k < n; k++)
            {
                if (k % step == 0)
                {
                    reportProgress(70 + (int)(15L * k / n));
                }

                // A cell starts a new lake only if it was raised and not yet numbered; the 15..85
                // progress band covers this scan.
                if (!active[k] || !(fill[k] > z[k]) || lakeNumbers[k] != 0)
                {
                    continue;
                }

                int number = lakes.Count + 1;
                float level = fill[k];
                int count = 0;
                int spill = -1;
                lakeNumbers[k] = number;
                lakeCells[count++] = k;
                // Breadth-first growth over 8-connected raised cells. Non-lake neighbours at
                // exactly the lake level are outlet candidates, and the one processed earliest
                // wins.
                for (int head = 0; head < count; head++)
                {
                    int c = lakeCells[head];
                    int ci = c % nx;
                    int cj = c / nx;
                    for (int d = 0; d < 8; d++)
                    {
                        int m = DirectionRaster.Neighbour(ci, cj, d, nx, ny);
                        if (m < 0 || !active[m])
                        {
                            continue;
                        }

                        if (fill[m] > z[m])
                        {
                            if (lakeNumbers[m] == 0)
                            {
                                lakeNumbers[m] = number;
                                lakeCells[count++] = m;
                            }
                        }
                        else if (fill[m] == level && (spill < 0 || order[m] < order[spill]))
                        {
                            spill = m;
                        }
                    }
                }

                // Every raised cell was reached from a cell at its level, so a lake without such a
                // neighbour breaks the flood's invariant.
                if (spill < 0)
                {
                    throw new InvalidOperationException("Preprocessing found a lake without an outlet.");
                }

                // Shortest 8-connected paths from every lake cell to the outlet.
                int qHead = 0;
                int qTail = 0;
                // The outlet is not a lake cell, so it keeps its own direction; each lake cell
                // reached from it points back along the search, giving shortest 8-connected paths.
                outletQueue[qTail++] = spill;
                while (qHead < qTail)
                {
                    int c = outletQueue[qHead++];
                    int ci = c % nx;
                    int cj = c / nx;
                    for (int d = 0; d < 8; d++)
                    {
                        int m = DirectionRaster.Neighbour(ci, cj, d, nx, ny);
                        // The unset check stops revisits, because lake cells get directions only
                        // here.
                        if (m >= 0 && lakeNumbers[m] == number && directions[m] == _none)
                        {
                            directions[m] = (byte)((d + 4) % 8);
                            outletQueue[qTail++] = m;
                        }
                    }
                }

                // The last argument tells whether the outlet is a seed, that is, on the border or
                // beside a drain.
                lakes.Add(new LakePixel(level, spill % nx, spill / nx, seed[spill]));
            }

            // Directions outside lakes: steepest descent on the filled surface.
            double diagonal = Math.Sqrt(dem.dx * dem.dx + dem.dy * dem.dy);
            var distance = new double[8];
            for (int d = 0; d < 8; d++)
            {
                // Odd directions are diagonals; 0 and 4 run along x with length dx, 2 and 6 along
                // y with dy. With dx = dy = 10 the diagonal is about 14.14.
                distance[d] = d % 2 == 1 ? diagonal : (d % 4 == 0 ? Math.Abs(dem.dx) : Math.Abs(dem.dy));
            }

            for (int c = 0; c < n; c++)
            {
                if (c % step == 0)
                {
                    reportProgress(85 + (int)(15L * c / n));
                }

                if (!active[c] || lakeNumbers[c] != 0)
                {
                    continue;
                }

                int ci = c % nx;
                int cj = c / nx;
                int best = -1;
                // Starting from zero keeps only strictly downhill neighbours; on equal slopes the
                // lowest d is kept.
                double bestSlope = 0;
                for (int d = 0; d < 8; d++)
                {
                    int m = DirectionRaster.Neighbour(ci, cj, d, nx, ny);
                    if (m < 0 || !active[m])
                    {
                        continue;
                    }

                    // The filled levels are used, so a cell beside a lower lake flows into it and
                    // flats on the filled surface have zero slope.
                    double slope = (fill[c] - fill[m]) / distance[d];
                    if (slope > bestSlope)
                    {
                        bestSlope = slope;
                        best = d;
                    }
                }

                // With no lower neighbour, a seed drains off the grid or into a drain. Any other
                // cell follows its flood parent, which sits at the same level and was processed
                // earlier, so no loop forms.
                if (best >= 0)
                {
                    directions[c] = (byte)best;
                }
                else if (seed[c])
                {
                    directions[c] = _OffGridDirection(ci, cj, nx, ny, active);
                }
                else
                {
                    directions[c] = parentDirection[c];
                }
            }

            lakeRaster = new LakeRaster(dem, lakeNumbers, lakes);
            directionRaster = new DirectionRaster(dem, directions);
        }

        /// <summary>
        /// Makes the undefined cells that are not 8-connected to the border through undefined cells
        /// active (they are flooded as lake).
        /// </summary>
        private static void _MarkInteriorUndefinedActive(int nx, int ny, bool[] active, int[] queue)
        {
            // Breadth-first search from undefined border cells through undefined cells marks
            // everything that drains.
            int n = nx * ny;
            var drain = new bool[n];
            int tail = 0;
            for (int k = 0; k < n; k++)
            {
                int i = k % nx;
                int j = k / nx;
                bool border = i == 0 || j == 0 || i == nx - 1 || j == ny - 1;
                if (border && !active[k])
                {
                    drain[k] = true;
                    queue[tail++] = k;
                }
            }

            for (int head = 0; head < tail; head++)
            {
                int c = queue[head];
                int ci = c % nx;
                int cj = c / nx;
                for (int d = 0; d < 8; d++)
                {
                    int m = DirectionRaster.Neighbour(ci, cj, d, nx, ny);
                    if (m >= 0 && !active[m] && !drain[m])
                    {
                        drain[m] = true;
                        queue[tail++] = m;
                    }
                }
            }

            // Whatever was not reached becomes active; defined cells are already active, so only
            // enclosed undefined cells change.
            for (int k = 0; k < n; k++)
            {
                if (!drain[k])
                {
                    active[k] = true;
                }
            }
        }

        /// <summary>The direction off the grid (border cell) or into a draining neighbour.</summary>
        private static byte _OffGridDirection(int i, int j, int nx, int ny, bool[] active)
        {
            // Returns the first orthogonal, then diagonal, neighbour that is off the grid or
            // inactive; _none if every neighbour is active.
            foreach (int d in _drainSearchOrder)
            {
                int m = DirectionRaster.Neighbour(i, j, d, nx, ny);
                if (m < 0 || !active[m])
                {
                    return (byte)d;
                }
            }

            return _none;
        }

        /// <summary>A binary min-heap of cell indices keyed by level.</summary>
        private class MinHeap
        {
            /// <summary>
            /// Parallel arrays, with _keys[i] the level of the cell _values[i]; the capacity is
            /// never exceeded because each cell is pushed at most once.
            /// </summary>
            private readonly float[] _keys;
            private readonly int[] _values;

            public MinHeap(int capacity)
            {
                this._keys = new float[Math.Max(1, capacity)];
                this._values = new int[Math.Max(1, capacity)];
            }

            public int Count { get; private set; }

            public void Push(int value, float key)
            {
                // Sift-up with a hole: parents with larger keys move down, and the new entry is
                // written once at its final slot. Equal keys stop the climb, so ties have no set
                // order.
                int k = this.Count++;
                while (k > 0)
                {
                    int parent = (k - 1) / 2;
                    if (this._keys[parent] <= key)
                    {
                        break;
                    }

                    this._keys[k] = this._keys[parent];
                    this._values[k] = this._values[parent];
                    k = parent;
                }

                this._keys[k] = key;
                this._values[k] = value;
            }

            public int Pop()
            {
                int result = this._values[0];
                // The last entry is sifted down from the root; last is also the new count, so
                // children at or past it are ignored. The caller checks Count before popping,
                // since an empty heap is not guarded here.
                int last = --this.Count;
                float key = this._keys[last];
                int value = this._values[last];
                int k = 0;
                while (true)
                {
                    int child = 2 * k + 1;
                    if (child >= last)
                    {
                        break;
                    }

                    if (child + 1 < last && this._keys[child + 1] < this._keys[child])
                    {
                        child++;
                    }

                    if (this._keys[child] >= key)
                    {
                        break;
                    }

                    this._keys[k] = this._keys[child];
                    this._values[k] = this._values[child];
                    k = child;
                }

                this._keys[k] = key;
                this._values[k] = value;
                return result;
            }
        }
    }
}
