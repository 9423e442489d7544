/*
 * Tracks traced branches as a list of id-and-cells entries plus a per-cell counter. Adding a
 * branch increments the counter of each cell it lists, and removing it decrements them, so a cell
 * stays a branch cell until every branch over it is gone. Ids stay unique because AddBranch
 * removes any entry with the same id first. Only the entries are saved; Read rebuilds the counters
 * from them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The branches (traced rivers): each has an id and its cells in downstream order; each cell
    /// counts the branches over it (0 for none).
    /// </summary>
    public class BranchRaster : BaseRaster
    {
        /// <summary>
        /// The number of branch entries listing each cell, indexed i + j * nx. A cell listed twice
        /// in one branch counts twice.
        /// </summary>
        private readonly int[] _branchCounts;
        private readonly List<BranchEntry> _branches = new List<BranchEntry>();

        internal BranchRaster(BaseRaster grid)
            : base(grid)
        {
            this._branchCounts = new int[grid.nx * grid.ny];
        }

        public bool IsBranchPixel(int i, int j)
        {
            // IsInside is checked first, so an out-of-grid (i, j) returns false instead of reading
            // some other cell's counter.
            return this.IsInside(i, j) && this._branchCounts[i + j * this.nx] != 0;
        }

        internal bool IsBranchCell(int index)
        {
            // There is no bounds check here, so index must lie in 0 .. nx * ny - 1.
            return this._branchCounts[index] != 0;
        }

        /// <summary>Adds a branch over the cells (an existing branch with the id is replaced).</summary>
        internal void AddBranch(string id, IEnumerable<int> cells)
        {
            // Removing first keeps the counters exact. If branch "a" over cells 5 and 6 is
            // re-added over 6 and 7, the counters end as 5:0, 6:1, 7:1.
            this.RemoveBranch(id);
            this._AddBranch(new BranchEntry(id, cells.ToList()));
        }

        /// <summary>Removes the branch; false when there is none with the id.</summary>
        internal bool RemoveBranch(string id)
        {
            var entry = this._branches.FirstOrDefault(b => b.Id == id);
            if (entry == null)
            {
                return false;
            }

            this._branches.Remove(entry);
            foreach (int cell in entry.Cells)
            {
                // This mirrors the increments in _AddBranch.
                this._branchCounts[cell]--;
            }

            return true;
        }

        internal void Write(BinaryWriter writer)
        {
            // The layout is the count, then each entry's id and its cell array. The counters are
            // not stored.
            writer.Write(this._branches.Count);
            foreach (var entry in this._branches)
            {
                // A null id is stored as an empty string and reads back as "".
                writer.Write(entry.Id ?? string.Empty);
                PpddArrays.Write(writer, entry.Cells.ToArray(), sizeof(int));
            }
        }

        /// <summary>
        /// The grid must match the one used when writing, because the cell indices refer to it.
        /// </summary>
        internal static BranchRaster Read(BinaryReader reader, BaseRaster grid)
        {
            var raster = new BranchRaster(grid);
            int count = reader.ReadInt32();
            for (int k = 0; k < count; k++)
            {
                string id = reader.ReadString();
                // _AddBranch skips the id lookup and rebuilds the counters from each stored entry.
                raster._AddBranch(new BranchEntry(id, PpddArrays.ReadInts(reader).ToList()));
            }

            return raster;
        }

        private void _AddBranch(BranchEntry entry)
        {
            this._branches.Add(entry);
            foreach (int cell in entry.Cells)
            {
                this._branchCounts[cell]++;
            }
        }

        private class BranchEntry
        {
            public BranchEntry(string id, List<int> cells)
            {
                this.Id = id;
                this.Cells = cells;
            }

            public string Id { get; }

            public List<int> Cells { get; }
        }
    }
}
