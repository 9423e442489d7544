/*
 * Serializes arrays as an Int32 element count followed by the elements' raw bytes, and reads
 * float, int and byte arrays back in that layout. Write's elementSize must match the array's
 * element type, and each reader takes the count first, then exactly that many elements' bytes.
 */
using System;
using System.IO;

namespace LANNOLOR.MHydro.CatchmentDelineation.Data
{
    /// <summary>
    /// Writes and reads the arrays of the .ppdd format: a length, then the raw bytes.
    /// </summary>
    internal static class PpddArrays
    {
        public static void Write(BinaryWriter writer, Array values, int elementSize)
        {
            var bytes = new byte[values.Length * elementSize];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            writer.Write(values.Length);
            writer.Write(bytes);
        }

        public static float[] ReadFloats(BinaryReader reader)
        {
            var values = new float[reader.ReadInt32()];
            Buffer.BlockCopy(ReadBytes(reader, values.Length * sizeof(float)), 0, values, 0, values.Length * sizeof(float));
            return values;
        }

        public static int[] ReadInts(BinaryReader reader)
        {
            var values = new int[reader.ReadInt32()];
            Buffer.BlockCopy(ReadBytes(reader, values.Length * sizeof(int)), 0, values, 0, values.Length * sizeof(int));
            return values;
        }

        public static byte[] ReadBytes(BinaryReader reader)
        {
            return ReadBytes(reader, reader.ReadInt32());
        }

        /// <summary>
        /// BinaryReader.ReadBytes returns a shorter array at the end of the stream rather than
        /// throwing, so a short result is turned into EndOfStreamException here.
        /// </summary>
        private static byte[] ReadBytes(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException("The preprocessed delineation file is truncated.");
            }

            return bytes;
        }
    }
}
