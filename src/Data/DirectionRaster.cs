using System.IO;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// D8 flow directions; U is towards j + 1, R towards i + 1.
    /// </summary>
    public class DirectionRaster : BaseRaster
    {
        /// <summary>The eight directions, counterclockwise from right, and NONE.</summary>
        public enum directionEnum
        {
            R,
            UR,
            U,
            UL,
            L,
            BL,
            B,
            BR,
            NONE,
        }

        /// <summary>Column step of each direction (index = (int)directionEnum).</summary>
        internal static readonly int[] StepX = { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>Row step of each direction.</summary>
        internal static readonly int[] StepY = { 0, 1, 1, 1, 0, -1, -1, -1 };

        /// <summary>The index of the neighbour of cell (i, j) in direction d on an nx x ny grid; -1 off the grid.</summary>
        internal static int Neighbour(int i, int j, int d, int nx, int ny)
        {
            i += StepX[d];
            j += StepY[d];
            return i < 0 || j < 0 || i >= nx || j >= ny ? -1 : i + j * nx;
        }

        private static readonly string[] _names =
        {
            "Right", "Up right", "Up", "Up left", "Left", "Down left", "Down", "Down right", "None",
        };

        private readonly byte[] _directions;

        /// <summary>A raster with no directions.</summary>
        internal DirectionRaster(BaseRaster grid)
            : this(grid, NewEmpty(grid.nx * grid.ny))
        {
        }

        /// <param name="directions">Per cell, (byte)directionEnum.</param>
        internal DirectionRaster(BaseRaster grid, byte[] directions)
            : base(grid)
        {
            this._directions = directions;
        }

        internal byte[] Directions => this._directions;

        public directionEnum GetDirection(int i, int j)
        {
            if (!this.IsInside(i, j))
            {
                return directionEnum.NONE;
            }

            return (directionEnum)this._directions[i + j * this.nx];
        }

        /// <summary>The flow direction of the cell as text for the map label.</summary>
        public string StepestDescentDirectionStr(int i, int j)
        {
            if (!this.IsInside(i, j))
            {
                return "outside";
            }

            return _names[this._directions[i + j * this.nx]];
        }

        /// <summary>The index of the cell the cell at index flows to; -1 for none or off the grid.</summary>
        internal int GetDownstreamIndex(int index)
        {
            int direction = this._directions[index];
            if (direction >= (int)directionEnum.NONE)
            {
                return -1;
            }

            return Neighbour(index % this.nx, index / this.nx, direction, this.nx, this.ny);
        }

        internal void Write(BinaryWriter writer)
        {
            PpddArrays.Write(writer, this._directions, sizeof(byte));
        }

        internal static DirectionRaster Read(BinaryReader reader, BaseRaster grid)
        {
            return new DirectionRaster(grid, PpddArrays.ReadBytes(reader));
        }

        internal static byte[] NewEmpty(int count)
        {
            var directions = new byte[count];
            for (int k = 0; k < count; k++)
            {
                directions[k] = (byte)directionEnum.NONE;
            }

            return directions;
        }
    }
}
