/*
 * Reads ESRI ASCII grid elevation files into an ElevationRaster. ReadHeader reads the five header
 * lines by position, picking up the last token of each line. ReadEsriRasterAsciifile calls it
 * first and then continues on the same reader, detecting an optional nodata line and filling the
 * raster with rows flipped. GetRasterInfo stops after the header. Header problems are reported
 * through status, while problems in the data section are raised as exceptions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Drawing;

using LANNOLOR.MHydro.CatchmentDelineation.Data;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    public static class EsriRasterASCII_DEMFactory
    {
        /// <summary>
        /// The header must have exactly five lines: ncols, nrows, xllcorner, yllcorner, cellsize.
        /// If nodata_value follows, it sets the delete value; otherwise the delete value is -9999.
        /// A header that cannot be read gives null with status false.
        /// </summary>
        public static ElevationRaster ReadEsriRasterAsciifile(string filePath, out bool status)
        {
            string txtLine = string.Empty;
            char[] Sep = " ,\t".ToCharArray(); //Both comma, or space or tab can be sep sign.
            CultureInfo culture = CultureInfo.InvariantCulture;
            using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using StreamReader sr = new StreamReader(fs);

            //Read header;
            int nx, ny;
            double cellsize;
            double xllcorner, yllcorner;
            ReadHeader(sr, out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
            // The streams are opened with using declarations, so they are disposed on this early
            // return as well as at the end of the method.
            if (!status)
                return null;

            double rotation = 0.0;

            // Read Data
            int nRow = 6;
            // ReadHeader has already consumed five lines, so this reads the sixth line of the
            // file.
            txtLine = sr.ReadLine();

            int len = txtLine.Length;
            // A sixth header line is recognised when its token count differs from nx, the count
            // of a data row. Its last token is then taken as the nodata value.
            string[] items = txtLine.Split(Sep, len);
            // The delete value defaults to -9999 when the file has no nodata line.
            float DelVal = -9999f;
            if (items.Length != nx)
            {
                // The last token is the delete value; for example, "NODATA_value -32768" gives
                // -32768. Because that line is not data, the first data line is read next.
                DelVal = Convert.ToSingle(items[items.Length - 1], culture);
                txtLine = sr.ReadLine();
                nRow++;
            }

            float[] arr = new float[nx * ny];

            int idx = 0;
            int colIdx = 0;
            // Text rows run from north to south, while raster row 0 is the south row. With nx = 3
            // and ny = 2, the first three values land at indices 3 to 5 and the next three at 0 to
            // 2.
            int rowIdx = ny - 1;
            // Values are counted across lines, so line breaks in the text need not match raster
            // rows.
            while (txtLine != null && idx < nx * ny)
            {
                string[] lineItems = txtLine.Split(Sep, StringSplitOptions.RemoveEmptyEntries);

                foreach (string item in lineItems)
                {
                    // Values beyond nx * ny are ignored.
                    if (idx == nx * ny)
                        break;
                    try
                    {
                        // A token that cannot be parsed throws out of the method instead of
                        // setting status.
                        float val = float.Parse(item, NumberStyles.Float, culture);
                        int i = rowIdx * nx + colIdx;
                        idx++;
                        colIdx++;
                        if (colIdx == nx)
                        {
                            colIdx = 0;
                            rowIdx--;
                        }
                        arr[i] = val;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                txtLine = sr.ReadLine();
                nRow++;
            }
            // Too few values throws, because the file ended before the raster was full.
            if (idx != nx * ny)
                throw new Exception("Invalid number of pixels found.");

            // The grid is square-celled with no rotation, anchored at the lower-left corner from
            // the header.
            var elevationModel = new ElevationRaster(new LANNOLOR.Solutions.GISManager.Common.Point(xllcorner, yllcorner), nx, ny, cellsize, cellsize, rotation, DelVal, arr);

            status = true;
            return elevationModel;

        }

        /// <summary>
        /// Wraps ReadHeader so that a file that cannot be opened also yields status false and the
        /// default values instead of an exception.
        /// </summary>
        public static void GetRasterInfo(string filePath, out int nx, out int ny, out double cellsize, out double xllcorner, out double yllcorner, out bool status)
        {
            try
            {
                using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                using StreamReader sr = new StreamReader(fs);
                ReadHeader(sr, out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
                return;
            }
            catch
            {
            }
            nx = 0;
            ny = 0;
            cellsize = 1.0;
            xllcorner = 0.0;
            yllcorner = 0.0;
            status = false;

        }

        /// <summary>
        /// Reads exactly five lines and keeps the last token of each, without checking the
        /// keywords. If the file ends early, ReadLine returns null and Length throws, which leads
        /// to status false.
        /// </summary>
        public static void ReadHeader(StreamReader sReader, out int nx, out int ny, out double cellsize, out double xllcorner, out double yllcorner, out bool status)
        {
            try
            {
                char[] Sep = " ,\t".ToCharArray(); //Both comma, or space or tab can be sep sign.
                CultureInfo culture = CultureInfo.InvariantCulture;

                string txtLine = sReader.ReadLine();
                int len = txtLine.Length;
                // The count limit equals the line length, so it never cuts the split short; empty
                // tokens are kept, and only the last token is used.
                string[] items = txtLine.Split(Sep, len);
                nx = Convert.ToInt32(items[items.Length - 1]);

                txtLine = sReader.ReadLine();
                len = txtLine.Length;
                items = txtLine.Split(Sep, len);
                ny = Convert.ToInt32(items[items.Length - 1]);

                txtLine = sReader.ReadLine();
                len = txtLine.Length;
                items = txtLine.Split(Sep, len);
                xllcorner = Convert.ToDouble(items[items.Length - 1], culture);

                txtLine = sReader.ReadLine();
                len = txtLine.Length;
                items = txtLine.Split(Sep, len);
                yllcorner = Convert.ToDouble(items[items.Length - 1], culture);

                txtLine = sReader.ReadLine();
                len = txtLine.Length;
                items = txtLine.Split(Sep, len);
                cellsize = Convert.ToDouble(items[items.Length - 1], culture);

                status = true;
                return;
            }
            catch
            {
            }
            nx = 0;
            ny = 0;
            cellsize = 1.0;
            xllcorner = 0.0;
            yllcorner = 0.0;

            status = false;
        }
    }
}
