using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// The lakes found by preprocessing: each lake cell carries its lake's number (0 for none).
    /// </summary>
    public class LakeRaster : BaseRaster
    {
        private readonly int[] _lakeNumbers;
        private readonly List<LakePixel> _lakes;

        /// <summary>A raster without lakes.</summary>
        internal LakeRaster(BaseRaster grid)
            : this(grid, new int[grid.nx * grid.ny], new List<LakePixel>())
        {
        }

        /// <param name="lakeNumbers">Per cell, 0 or the lake number; lake k is lakes[k - 1].</param>
        internal LakeRaster(BaseRaster grid, int[] lakeNumbers, List<LakePixel> lakes)
            : base(grid)
        {
            this._lakeNumbers = lakeNumbers;
            this._lakes = lakes;
        }

        public bool IsLake(int i, int j)
        {
            return this.IsInside(i, j) && this._lakeNumbers[i + j * this.nx] != 0;
        }

        public bool IsLake(Pixel pixel)
        {
            return this.IsLake(pixel.FloorX, pixel.FloorY);
        }

        /// <summary>The level of the lake holding the cell (NaN when none).</summary>
        public float GetLakeLevel(int i, int j)
        {
            var lake = this.GetLakePixel(i, j);
            return lake == null ? float.NaN : lake.LakeLevel;
        }

        /// <summary>The lake holding the cell, with its outlet; null when none.</summary>
        public LakePixel GetLakePixel(int i, int j)
        {
            if (!this.IsLake(i, j))
            {
                return null;
            }

            return this._lakes[this._lakeNumbers[i + j * this.nx] - 1];
        }

        /// <summary>
        /// The outlets of the lakes that spill over the grid border or into an undefined area, each
        /// with Z the lake level.
        /// </summary>
        public IEnumerable<Pixel> OutletOfInvalidLakes_DEBUG()
        {
            return this._lakes.Where(lake => lake.SpillsOffGrid).Select(lake => lake.outletPixel).ToList();
        }

        internal void Write(BinaryWriter writer)
        {
            PpddArrays.Write(writer, this._lakeNumbers, sizeof(int));
            writer.Write(this._lakes.Count);
            foreach (var lake in this._lakes)
            {
                writer.Write(lake.LakeLevel);
                writer.Write(lake.outletPixel.FloorX);
                writer.Write(lake.outletPixel.FloorY);
                writer.Write(lake.SpillsOffGrid);
            }
        }

        internal static LakeRaster Read(BinaryReader reader, BaseRaster grid)
        {
            var lakeNumbers = PpddArrays.ReadInts(reader);
            int count = reader.ReadInt32();
            var lakes = new List<LakePixel>(count);
            for (int k = 0; k < count; k++)
            {
                float level = reader.ReadSingle();
                int i = reader.ReadInt32();
                int j = reader.ReadInt32();
                lakes.Add(new LakePixel(level, i, j, reader.ReadBoolean()));
            }

            return new LakeRaster(grid, lakeNumbers, lakes);
        }
    }

    /// <summary>
    /// One lake: its level and its outlet, the cell beside the lake where it spills.
    /// </summary>
    public class LakePixel
    {
        internal LakePixel(float level, int outletI, int outletJ, bool spillsOffGrid)
        {
            this.LakeLevel = level;
            this.outletPixel = new Pixel(outletI + 0.5, outletJ + 0.5, level);
            this.SpillsOffGrid = spillsOffGrid;
        }

        /// <summary>The lake level (the spill elevation).</summary>
        public float LakeLevel { get; }

        /// <summary>The outlet cell (centre), with Z the lake level.</summary>
        public Pixel outletPixel { get; }

        /// <summary>True when the outlet lies on the grid border or beside an undefined cell.</summary>
        internal bool SpillsOffGrid { get; }
    }
}
