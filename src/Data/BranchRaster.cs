using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The branches (traced rivers): each has an id, a number and its cells in downstream order;
    /// each branch cell carries the number of the branch that first took it (0 for none).
    /// </summary>
    public class BranchRaster : BaseRaster
    {
        private readonly int[] _branchNumbers;
        private readonly List<BranchEntry> _branches = new List<BranchEntry>();
        private int _lastNumber;

        internal BranchRaster(BaseRaster grid)
            : base(grid)
        {
            this._branchNumbers = new int[grid.nx * grid.ny];
        }

        public bool IsBranchPixel(int i, int j)
        {
            return this.IsInside(i, j) && this._branchNumbers[i + j * this.nx] != 0;
        }

        internal bool IsBranchCell(int index)
        {
            return this._branchNumbers[index] != 0;
        }

        internal bool Contains(string id)
        {
            return this._branches.Any(b => b.Id == id);
        }

        /// <summary>Adds a branch over the cells (an existing branch with the id is replaced).</summary>
        internal void AddBranch(string id, IEnumerable<int> cells)
        {
            this.RemoveBranch(id);
            this._AddBranch(new BranchEntry(id, ++this._lastNumber, cells.ToList()));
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
                if (this._branchNumbers[cell] == entry.Number)
                {
                    this._branchNumbers[cell] = 0;
                }
            }

            // Cells shared with other branches go back to them.
            foreach (var other in this._branches)
            {
                this._Mark(other);
            }

            return true;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(this._lastNumber);
            writer.Write(this._branches.Count);
            foreach (var entry in this._branches)
            {
                writer.Write(entry.Id ?? string.Empty);
                writer.Write(entry.Number);
                PpddArrays.Write(writer, entry.Cells.ToArray(), sizeof(int));
            }
        }

        internal static BranchRaster Read(BinaryReader reader, BaseRaster grid)
        {
            var raster = new BranchRaster(grid);
            raster._lastNumber = reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int k = 0; k < count; k++)
            {
                string id = reader.ReadString();
                int number = reader.ReadInt32();
                raster._AddBranch(new BranchEntry(id, number, PpddArrays.ReadInts(reader).ToList()));
            }

            return raster;
        }

        private void _AddBranch(BranchEntry entry)
        {
            this._branches.Add(entry);
            this._Mark(entry);
        }

        private void _Mark(BranchEntry entry)
        {
            foreach (int cell in entry.Cells)
            {
                if (this._branchNumbers[cell] == 0)
                {
                    this._branchNumbers[cell] = entry.Number;
                }
            }
        }

        private class BranchEntry
        {
            public BranchEntry(string id, int number, List<int> cells)
            {
                this.Id = id;
                this.Number = number;
                this.Cells = cells;
            }

            public string Id { get; }

            public int Number { get; }

            public List<int> Cells { get; }
        }
    }
}
