// Stand-in for LANNOLOR.Generic.MikeZero.DFS.dfs123 (the maker's dfs2 file library, not to be had): building,
// writing and reading dfs2 files in a small binary format of the stand-in's own (the real format is not
// available).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using LANNOLOR.Generic.MikeZero.EUM;

namespace LANNOLOR.Generic.MikeZero.DFS.dfs123
{
    /// <summary>Collects the header of a new dfs2 file, then creates it.</summary>
    public class Dfs2Builder
    {
        private readonly List<DfsDynamicItemInfo> _items = new List<DfsDynamicItemInfo>();
        private DfsProjection _projection;
        private IDfsAxisEqD2 _spatialAxis;
        private Dfs2File _file;

        private Dfs2Builder(string fileTitle)
        {
            this.FileTitle = fileTitle;
        }

        public string FileTitle { get; }

        public float DeleteValueFloat { get; set; }

        /// <summary>Stored in the file, not otherwise used.</summary>
        public int DataType { get; set; }

        /// <summary>The application title and version are not stored.</summary>
        public static Dfs2Builder Create(string fileTitle, string applicationTitle, int applicationVersion)
        {
            return new Dfs2Builder(fileTitle);
        }

        public void SetGeographicalProjection(DfsProjection projection)
        {
            this._projection = projection;
        }

        /// <summary>The stand-in's files do not store the time axis.</summary>
        public void SetTemporalAxis(DfsTemporalAxis temporalAxis)
        {
        }

        public void SetSpatialAxis(IDfsAxisEqD2 spatialAxis)
        {
            this._spatialAxis = spatialAxis;
        }

        /// <summary>Only float items are stored; the value type is not.</summary>
        public void AddDynamicItem(string name, eumQuantity quantity, DfsSimpleType simpleType, DataValueType valueType)
        {
            this._items.Add(new DfsDynamicItemInfo(name, quantity));
        }

        /// <summary>Writes the header to the file; the data follow through GetFile().</summary>
        public void CreateFile(string fileName)
        {
            if (this._projection == null || this._spatialAxis == null)
            {
                throw new InvalidOperationException("Projection and spatial axis must be set before CreateFile.");
            }

            var fileInfo = new DfsFileInfo(this._projection, this.DeleteValueFloat);
            this._file = Dfs2File.Create(fileName, this.FileTitle, fileInfo, (DfsAxisEqD2)this._spatialAxis, this.DataType, this._items);
        }

        /// <summary>The file made by CreateFile, open for writing its data.</summary>
        public Dfs2File GetFile()
        {
            return this._file;
        }
    }

    /// <summary>
    /// A dfs2 file. Layout (BinaryWriter): magic string, version int, title string; projection WKT
    /// string, longitude, latitude, orientation doubles; axis unit, nx, ny ints, x0, dx, y0, dy
    /// doubles; delete value float; data type int; item count int and per item name string, eumItem
    /// and eumUnit ints; then per time step, per item, nx * ny floats (index i + j * nx; copied as a block, so in the
    /// machine's byte order, little-endian like the header on x86 and ARM).
    /// </summary>
    public class Dfs2File
    {
        private const string c_magic = "LANNOLOR stand-in dfs2";
        private const int c_version = 1;

        private readonly string _fileName;
        private readonly long _dataOffset;
        private BinaryWriter _writer;

        private Dfs2File(string fileName, DfsFileInfo fileInfo, IDfsAxisEqD2 spatialAxis, IList<DfsDynamicItemInfo> items, long dataOffset)
        {
            this._fileName = fileName;
            this.FileInfo = fileInfo;
            this.SpatialAxis = spatialAxis;
            this.ItemInfo = new ReadOnlyCollection<DfsDynamicItemInfo>(items);
            this._dataOffset = dataOffset;
        }

        public DfsFileInfo FileInfo { get; }

        public IDfsSpatialAxis SpatialAxis { get; }

        public IList<DfsDynamicItemInfo> ItemInfo { get; }

        private int CellCount
        {
            get
            {
                var axis = (IDfsAxisEqD2)this.SpatialAxis;
                return axis.XCount * axis.YCount;
            }
        }

        /// <summary>Writes the header and keeps the file open for the data.</summary>
        internal static Dfs2File Create(string fileName, string title, DfsFileInfo fileInfo, DfsAxisEqD2 axis, int dataType, IList<DfsDynamicItemInfo> items)
        {
            var writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
            try
            {
                writer.Write(c_magic);
                writer.Write(c_version);
                writer.Write(title ?? "");
                writer.Write(fileInfo.Projection.WKTString ?? "");
                writer.Write(fileInfo.Projection.Longitude);
                writer.Write(fileInfo.Projection.Latitude);
                writer.Write(fileInfo.Projection.Orientation);
                writer.Write((int)axis.AxisUnit);
                writer.Write(axis.XCount);
                writer.Write(axis.YCount);
                writer.Write(axis.X0);
                writer.Write(axis.Dx);
                writer.Write(axis.Y0);
                writer.Write(axis.Dy);
                writer.Write(fileInfo.DeleteValueFloat);
                writer.Write(dataType);
                writer.Write(items.Count);
                foreach (var item in items)
                {
                    writer.Write(item.Name ?? "");
                    writer.Write((int)item.Quantity.Item);
                    writer.Write((int)item.Quantity.Unit);
                }

                writer.Flush();
            }
            catch
            {
                writer.Close();
                throw;
            }

            var file = new Dfs2File(fileName, fileInfo, axis, new List<DfsDynamicItemInfo>(items), writer.BaseStream.Position);
            file._writer = writer;
            return file;
        }

        /// <summary>Reads the header; the file is not kept open.</summary>
        internal static Dfs2File Open(string fileName)
        {
            using (var reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                if (reader.ReadString() != c_magic || reader.ReadInt32() != c_version)
                {
                    throw new InvalidDataException("Not a dfs2 file of this stand-in: " + fileName);
                }

                reader.ReadString();
                var projection = new DfsProjection(reader.ReadString(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
                var axisUnit = (eumUnit)reader.ReadInt32();
                int nx = reader.ReadInt32();
                int ny = reader.ReadInt32();
                double x0 = reader.ReadDouble();
                double dx = reader.ReadDouble();
                double y0 = reader.ReadDouble();
                double dy = reader.ReadDouble();
                var fileInfo = new DfsFileInfo(projection, reader.ReadSingle());
                reader.ReadInt32();
                int itemCount = reader.ReadInt32();
                var items = new List<DfsDynamicItemInfo>();
                for (int i = 0; i < itemCount; i++)
                {
                    string name = reader.ReadString();
                    var item = (eumItem)reader.ReadInt32();
                    var unit = (eumUnit)reader.ReadInt32();
                    items.Add(new DfsDynamicItemInfo(name, eumQuantity.Create(item, unit)));
                }

                var axis = new DfsAxisEqD2(axisUnit, nx, x0, dx, ny, y0, dy);
                return new Dfs2File(fileName, fileInfo, axis, items, reader.BaseStream.Position);
            }
        }

        /// <summary>Reads the values of an item (1-based) at a time step (0-based).</summary>
        public DfsItemData ReadItemTimeStep(int itemNumber, int timeStepIndex)
        {
            if (itemNumber < 1 || itemNumber > this.ItemInfo.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(itemNumber));
            }

            int n = this.CellCount;
            long offset = this._dataOffset + ((long)timeStepIndex * this.ItemInfo.Count + itemNumber - 1) * n * sizeof(float);
            using (var stream = new FileStream(this._fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (timeStepIndex < 0 || offset + (long)n * sizeof(float) > stream.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(timeStepIndex));
                }

                var bytes = new byte[(long)n * sizeof(float)];
                stream.Seek(offset, SeekOrigin.Begin);
                int read = 0;
                while (read < bytes.Length)
                {
                    int count = stream.Read(bytes, read, bytes.Length - read);
                    if (count == 0)
                    {
                        throw new EndOfStreamException();
                    }

                    read += count;
                }

                var data = new float[n];
                Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
                return new DfsItemData(data);
            }
        }

        /// <summary>
        /// Appends the values of the next item (items in order, then the next time step). The time
        /// is not stored.
        /// </summary>
        public void WriteItemTimeStepNext(double time, float[] data)
        {
            if (this._writer == null)
            {
                throw new InvalidOperationException("The file is not open for writing.");
            }

            if (data.Length != this.CellCount)
            {
                throw new ArgumentException("Expected " + this.CellCount + " values, got " + data.Length + ".", nameof(data));
            }

            var bytes = new byte[(long)data.Length * sizeof(float)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            this._writer.Write(bytes);
        }

        public void Close()
        {
            if (this._writer != null)
            {
                this._writer.Close();
                this._writer = null;
            }
        }
    }
}
