using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The catchments: each has an id, a number (from 1) and an outlet cell; each cell carries the
    /// number of its catchment (0 for none).
    /// </summary>
    public class CatchmentRaster : BaseRaster
    {
        private readonly List<CatchmentEntry> _catchments = new List<CatchmentEntry>();

        internal CatchmentRaster(BaseRaster grid)
            : this(grid, new int[grid.nx * grid.ny])
        {
        }

        private CatchmentRaster(BaseRaster grid, int[] numbers)
            : base(grid)
        {
            this.Numbers = numbers;
        }

        /// <summary>The catchment number per cell, index i + j * nx.</summary>
        internal int[] Numbers { get; }

        internal IEnumerable<CatchmentEntry> Catchments => this._catchments;

        /// <summary>The number of the catchment holding the cell, 0 for none.</summary>
        public int GetCatchmentNumber(int i, int j)
        {
            return this.IsInside(i, j) ? this.Numbers[i + j * this.nx] : 0;
        }

        internal CatchmentEntry Find(string id)
        {
            return this._catchments.FirstOrDefault(c => c.Id == id);
        }

        internal CatchmentEntry FindByNumber(int number)
        {
            return this._catchments.FirstOrDefault(c => c.Number == number);
        }

        internal bool IsOutlet(int index)
        {
            return this._catchments.Any(c => c.OutletIndex == index);
        }

        /// <summary>Registers a catchment with the next free number; it holds no cells yet.</summary>
        internal CatchmentEntry Add(string id, int outletIndex)
        {
            int number = this._catchments.Count == 0 ? 1 : this._catchments.Max(c => c.Number) + 1;
            var entry = new CatchmentEntry(id, number, outletIndex);
            this._catchments.Add(entry);
            return entry;
        }

        /// <summary>Removes the catchment and frees its cells.</summary>
        internal void Remove(CatchmentEntry entry)
        {
            this.ClearCells(entry.Number);
            this._catchments.Remove(entry);
        }

        /// <summary>Sets the cells of the catchment number to 0.</summary>
        internal void ClearCells(int number)
        {
            for (int k = 0; k < this.Numbers.Length; k++)
            {
                if (this.Numbers[k] == number)
                {
                    this.Numbers[k] = 0;
                }
            }
        }

        internal void Write(BinaryWriter writer)
        {
            PpddArrays.Write(writer, this.Numbers, sizeof(int));
            writer.Write(this._catchments.Count);
            foreach (var entry in this._catchments)
            {
                writer.Write(entry.Id ?? string.Empty);
                writer.Write(entry.Number);
                writer.Write(entry.OutletIndex);
            }
        }

        internal static CatchmentRaster Read(BinaryReader reader, BaseRaster grid)
        {
            var raster = new CatchmentRaster(grid, PpddArrays.ReadInts(reader));
            int count = reader.ReadInt32();
            for (int k = 0; k < count; k++)
            {
                string id = reader.ReadString();
                int number = reader.ReadInt32();
                raster._catchments.Add(new CatchmentEntry(id, number, reader.ReadInt32()));
            }

            return raster;
        }

        /// <summary>One catchment's id, number and outlet cell index.</summary>
        internal class CatchmentEntry
        {
            public CatchmentEntry(string id, int number, int outletIndex)
            {
                this.Id = id;
                this.Number = number;
                this.OutletIndex = outletIndex;
            }

            public string Id { get; }

            public int Number { get; }

            public int OutletIndex { get; }
        }
    }
}
