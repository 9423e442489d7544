/*
 * Turns the cells of a number array that hold one number into a multipolygon. Trace crops those
 * cells to their bounding box plus a margin, labels 4-connected groups, and emits one directed
 * edge per cell side facing an outside cell, keeping the cell on its left. Walking the edges from
 * vertex to vertex, preferring the left turn, closes rings. Each ring's signed area makes it its
 * group's shell or one of its holes, and each group with a shell becomes one polygon, shell first.
 */
using System.Collections.Generic;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.Solutions.GISManager.Common;

namespace LANNOLOR.MHydro.CatchmentDelineation.Engine
{
    /// <summary>
    /// Traces the outline of a set of grid cells into polygons in map coordinates: one polygon per
    /// 4-connected group of cells, its outer ring counterclockwise, holes clockwise (in grid
    /// orientation). Rings never repeat a vertex; where cells or holes touch only at a corner,
    /// they become separate polygons or rings meeting at that point.
    /// </summary>
    internal static class CatchmentPolygonTracer
    {
        /// <summary>Vertex steps of the edge directions +x, +y, -x, -y.</summary>
        private static readonly int[] _edgeX = { 1, 0, -1, 0 };
        /// <summary>
        /// With _edgeX these give the offset from an edge's start vertex to its end for direction
        /// d; (d + 1) % 4 is the left turn of d.
        /// </summary>
        private static readonly int[] _edgeY = { 0, 1, 0, -1 };

        /// <summary>The cells of <paramref name="numbers"/> equal to <paramref name="number"/> as polygons.</summary>
        public static WellKnownMultiPolygon Trace(BaseRaster grid, int[] numbers, int number)
        {
            int nx = grid.nx;
            // Bounding box of the matching cells in grid columns and rows; for nx = 10, index k =
            // 23 is column 3, row 2. iMax stays -1 when no cell matches.
            int iMin = int.MaxValue, jMin = int.MaxValue, iMax = -1, jMax = -1;
            for (int k = 0; k < numbers.Length; k++)
            {
                if (numbers[k] == number)
                {
                    int i = k % nx;
                    int j = k / nx;
                    iMin = System.Math.Min(iMin, i);
                    iMax = System.Math.Max(iMax, i);
                    jMin = System.Math.Min(jMin, j);
                    jMax = System.Math.Max(jMax, j);
                }
            }

            var polygons = new List<List<List<Point>>>();
            if (iMax < 0)
            {
                return new WellKnownMultiPolygon(polygons);
            }

            // Local window with a margin of one empty cell around the cells.
            int w = iMax - iMin + 3;
            int h = jMax - jMin + 3;
            // Window cell (i, j) is grid cell (i - 1 + iMin, j - 1 + jMin); the margin keeps every
            // lookup of c - 1, c + 1, c - w and c + w inside the arrays.
            var component = new int[w * h];
            var inside = new bool[w * h];
            for (int j = 1; j < h - 1; j++)
            {
                for (int i = 1; i < w - 1; i++)
                {
                    inside[i + j * w] = numbers[(i - 1 + iMin) + (j - 1 + jMin) * nx] == number;
                }
            }

            int componentCount = _LabelComponents(inside, component, w, h);

            // Boundary edges, each with its cell on the left; vertices are (x, y) in the window,
            // key x + y * (w + 1).
            var edgeStart = new List<int>();
            var edgeDirection = new List<int>();
            var edgeComponent = new List<int>();
            var firstOut = new Dictionary<int, int>();
            var nextOut = new List<int>();
            // An exposed side becomes an edge directed to keep its cell on the left: bottom +x,
            // right +y, top -x, left -y, so a group's outline runs counterclockwise and a hole's
            // clockwise.
            for (int j = 1; j < h - 1; j++)
            {
                for (int i = 1; i < w - 1; i++)
                {
                    int c = i + j * w;
                    if (!inside[c])
                    {
                        continue;
                    }

                    if (!inside[c - w])
                    {
                        _AddEdge(i, j, 0, component[c], w, edgeStart, edgeDirection, edgeComponent, firstOut, nextOut);
                    }

                    if (!inside[c + 1])
                    {
                        _AddEdge(i + 1, j, 1, component[c], w, edgeStart, edgeDirection, edgeComponent, firstOut, nextOut);
                    }

                    if (!inside[c + w])
                    {
                        _AddEdge(i + 1, j + 1, 2, component[c], w, edgeStart, edgeDirection, edgeComponent, firstOut, nextOut);
                    }

                    if (!inside[c - 1])
                    {
                        _AddEdge(i, j + 1, 3, component[c], w, edgeStart, edgeDirection, edgeComponent, firstOut, nextOut);
                    }
                }
            }

            // Indexed by group number 1 to componentCount; slot 0 stays unused.
            var shells = new List<Point>[componentCount + 1];
            var holes = new List<List<Point>>[componentCount + 1];
            var used = new bool[edgeStart.Count];
            var path = new List<int>();
            var pathDirections = new List<int>();
            var positions = new Dictionary<int, int>();
            // Each walk starts at an unused edge and follows unused edges, cutting off a ring
            // whenever it reaches a vertex already on its path; it ends when no unused edge leaves
            // the current vertex.
            for (int e0 = 0; e0 < edgeStart.Count; e0++)
            {
                if (used[e0])
                {
                    continue;
                }

                path.Clear();
                pathDirections.Clear();
                positions.Clear();
                path.Add(edgeStart[e0]);
                positions[edgeStart[e0]] = 0;
                int edge = e0;
                while (edge >= 0)
                {
                    used[edge] = true;
                    int d = edgeDirection[edge];
                    // End vertex of the edge: the key moves by 1 per x step and by w + 1 per y
                    // step.
                    int v = edgeStart[edge] + _edgeX[d] + _edgeY[d] * (w + 1);
                    pathDirections.Add(d);
                    if (positions.TryGetValue(v, out int p))
                    {
                        // Back at a vertex of the path: cut the loop off as a ring.
                        var ring = _MakeRing(grid, path, pathDirections, p, w, iMin - 1, jMin - 1, out double area);
                        int comp = edgeComponent[edge];
                        // Positive area means counterclockwise, the group's outline; negative
                        // means clockwise, a hole in it.
                        if (area > 0)
                        {
                            shells[comp] = ring;
                        }
                        else
                        {
                            (holes[comp] ?? (holes[comp] = new List<List<Point>>())).Add(ring);
                        }

                        // Keep path[p], the vertex the walk goes on from, and drop the ring's
                        // later vertices and its directions, so pathDirections again has one entry
                        // fewer than path.
                        for (int k = p + 1; k < path.Count; k++)
                        {
                            positions.Remove(path[k]);
                        }

                        path.RemoveRange(p + 1, path.Count - p - 1);
                        pathDirections.RemoveRange(p, pathDirections.Count - p);
                    }
                    else
                    {
                        positions[v] = path.Count;
                        path.Add(v);
                    }

                    edge = _NextEdge(v, d, firstOut, nextOut, edgeDirection, used);
                }
            }

            // Groups are visited by label, that is by the row-major order of their first cell in
            // the window; a group without a shell adds no polygon.
            for (int comp = 1; comp <= componentCount; comp++)
            {
                if (shells[comp] == null)
                {
                    continue;
                }

                var rings = new List<List<Point>> { shells[comp] };
                if (holes[comp] != null)
                {
                    rings.AddRange(holes[comp]);
                }

                polygons.Add(rings);
            }

            return new WellKnownMultiPolygon(polygons);
        }

        /// <summary>Labels 4-connected groups of inside cells from 1; returns their count.</summary>
        private static int _LabelComponents(bool[] inside, int[] component, int w, int h)
        {
            // Breadth-first fill with the list as queue. Inside cells never lie on the window
            // border, so all four neighbours exist and c - 1 never wraps into another row.
            int count = 0;
            var queue = new List<int>();
            for (int start = 0; start < inside.Length; start++)
            {
                if (!inside[start] || component[start] != 0)
                {
                    continue;
                }

                count++;
                queue.Clear();
                queue.Add(start);
                component[start] = count;
                for (int head = 0; head < queue.Count; head++)
                {
                    int c = queue[head];
                    foreach (int m in new[] { c - 1, c + 1, c - w, c + w })
                    {
                        if (inside[m] && component[m] == 0)
                        {
                            component[m] = count;
                            queue.Add(m);
                        }
                    }
                }
            }

            return count;
        }

        private static void _AddEdge(int x, int y, int direction, int comp, int w, List<int> edgeStart, List<int> edgeDirection,
                                     List<int> edgeComponent, Dictionary<int, int> firstOut, List<int> nextOut)
        {
            // Vertex key in a grid w + 1 vertices wide, since w cells have w + 1 vertex columns.
            int key = x + y * (w + 1);
            int index = edgeStart.Count;
            edgeStart.Add(key);
            edgeDirection.Add(direction);
            edgeComponent.Add(comp);
            // Prepends the edge to the linked list of edges leaving this vertex: firstOut holds
            // the head, nextOut the following edge or -1.
            nextOut.Add(firstOut.TryGetValue(key, out int previous) ? previous : -1);
            firstOut[key] = index;
        }

        /// <summary>
        /// The unused edge leaving vertex v; where two leave (cells touching at a corner) the left
        /// turn, which stays with the same group of cells.
        /// </summary>
        private static int _NextEdge(int v, int incomingDirection, Dictionary<int, int> firstOut, List<int> nextOut,
                                     List<int> edgeDirection, bool[] used)
        {
            if (!firstOut.TryGetValue(v, out int e))
            {
                return -1;
            }

            int found = -1;
            for (; e >= 0; e = nextOut[e])
            {
                if (used[e])
                {
                    continue;
                }

                // Example: cells A at (0, 0) and B at (1, 1) touch at vertex (1, 1). Arriving up
                // A's right side (direction 1), A's top edge leaves with direction 2 and B's
                // bottom edge with 0; taking 2 closes A's ring without entering B.
                if (edgeDirection[e] == (incomingDirection + 1) % 4)
                {
                    return e;
                }

                // Without a left turn, any remaining unused edge: the last one found in the list.
                found = e;
            }

            return found;
        }

        /// <summary>
        /// The closed ring path[p..] in map coordinates, corners only; area is its signed area in
        /// cells (positive counterclockwise).
        /// </summary>
        private static List<Point> _MakeRing(BaseRaster grid, List<int> path, List<int> directions, int p, int w,
                                             int offsetI, int offsetJ, out double area)
        {
            // directions[p + k] leaves path[p + k], so the entering edge is the one before,
            // wrapping to the ring's last edge for k = 0. Only vertices where the direction
            // changes are kept, so the bottom of three cells in a row yields just its two end
            // corners.
            int count = path.Count - p;
            var corners = new List<int>();
            for (int k = 0; k < count; k++)
            {
                int incoming = directions[p + (k + count - 1) % count];
                int outgoing = directions[p + k];
                if (incoming != outgoing)
                {
                    corners.Add(path[p + k]);
                }
            }

            // Shoelace sum over the corners, unaffected by the window offset. One cell
            // counterclockwise, (1,1) (2,1) (2,2) (1,2), gives 0.5 × (-1 + 2 + 2 - 1) = 1.
            area = 0;
            var ring = new List<Point>(corners.Count + 1);
            for (int k = 0; k < corners.Count; k++)
            {
                int x0 = corners[k] % (w + 1);
                int y0 = corners[k] / (w + 1);
                int x1 = corners[(k + 1) % corners.Count] % (w + 1);
                int y1 = corners[(k + 1) % corners.Count] / (w + 1);
                area += 0.5 * ((double)x0 * y1 - (double)x1 * y0);
                // Window vertex x is grid vertex x + iMin - 1 (offsetI), and likewise for y, so
                // PixelToMap receives grid corner coordinates.
                ring.Add(grid.PixelToMap(x0 + offsetI, y0 + offsetJ));
            }

            // Repeats the first point as the last to close the ring.
            ring.Add(ring[0]);
            return ring;
        }
    }
}
