/*
 * Reads and writes DFS2 grid files for catchment delineation, turning one item of a file into an
 * ElevationRaster and writing rasters back out. OpenDfs2File goes through _ReadDfs2Item, which
 * converts cell sizes to meters and values to base units. It then uses GetLowerLeftCorner to place
 * the grid and divides by the linear unit factor parsed from the projection WKT. GetRasterInfo
 * reads only the grid geometry. WriteDfs2File writes a single item, and
 * WritePreprocessedDelineationDataInDfs2Format writes eight items built from DelineationData. The
 * readers report failure through a status flag and fallback values instead of throwing, and they
 * close the file in a finally block.
 */
using System;
using System.Globalization;
using System.IO;

using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.MHydro.CatchmentDelineation.Data;
using LANNOLOR.Projections;
using LANNOLOR.Solutions.GISManager.Common;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.EUM;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    public static class Dfs2FileRasterElevationFactory
    {
        /// <summary>
        /// status only reports whether the item was read. When it is false the raster is still
        /// built, from the fallback values of _ReadDfs2Item: zero cells, 1 m cell size and an empty
        /// array.
        /// </summary>
        public static ElevationRaster OpenDfs2File(string dfs2FilePath, int itemNo, out bool status)
        {
            int nx;
            int ny;
            double dx;
            double dy;
            double long0;
            double lat0;
            String sUTM;
            double Rotation;
            float fDelVal;
            String sItemName;
            float[] Arr;

            status = _ReadDfs2Item(dfs2FilePath, itemNo, out nx, out ny, out dx, out dy, out long0, out lat0, out sUTM,
                                              out Rotation, out fDelVal, out sItemName, out Arr);

            double X, Y, rotation;
            GetLowerLeftCorner(dx, dy, sUTM, long0, lat0, Rotation, out X, out Y, out rotation);

            // The unit factor is the number between the comma and the closing bracket of the first
            // UNIT after PROJECTION. For example, UNIT["Foot_US",0.3048] gives ",0.3048]", the
            // bracket sits at index 7, so Substring(1, 6) yields "0.3048".
            double scale = 1.0;
            try
            {
                // A missing marker gives index -1 and Substring(-1) throws. An empty WKT string
                // from a failed read therefore lands in the catch and keeps the factor at 1.
                int nPROJECTION = sUTM.IndexOf("PROJECTION");
                string sPROJECTION = sUTM.Substring(nPROJECTION);
                int nUnit = sPROJECTION.IndexOf("UNIT");
                string sUnit = sPROJECTION.Substring(nUnit);
                int nComma = sUnit.IndexOf(",");
                string sScaleUnit = sUnit.Substring(nComma);
                int nBracket = sScaleUnit.IndexOf("]") - 1;
                string sScale = sScaleUnit.Substring(1, nBracket);
                scale = Convert.ToDouble(sScale, CultureInfo.InvariantCulture);
            }
            catch
            {
                scale = 1.0;
            }

            // Origin and cell sizes are all divided by the factor. Since dx and dy are already in
            // meters, a factor of 0.3048 turns a 30 m cell into about 98.4.
            var origo = new Point(X / scale, Y / scale);
            return new ElevationRaster(origo, nx, ny, dx / scale, dy / scale, rotation, fDelVal, Arr);
        }
        /// <summary>
        /// Reads the first time step; TimeStepNr is 1-based and is shifted to an index below.
        /// </summary>
        private static bool _ReadDfs2Item(string Dfs2FilePath, int ItemNumber, out int nx, out int ny, out double dx, out double dy, out double long0, out double lat0, out String sUTM, out double Rotation, out float fDelVal, out String sItemName, out float[] Arr)
        {
            return _ReadDfs2Item(Dfs2FilePath, ItemNumber, 1, out nx, out ny, out dx, out dy, out long0, out lat0, out sUTM,
                                 out Rotation, out fDelVal, out sItemName, out Arr);
        }

        /// <summary>
        /// Each rejection throws a bare Exception so that every failure, including one raised by
        /// the library, takes the same path: the empty catch, the finally that closes the file, and
        /// then the fallback assignments after the try. The out parameters are assigned on both the
        /// success and the failure path.
        /// </summary>
        private static bool _ReadDfs2Item(string Dfs2FilePath, int ItemNumber, int TimeStepNr, out int nx, out int ny, out double dx, out double dy, out double long0, out double lat0, out String sUTM, out double Rotation, out float fDelVal, out String sItemName, out float[] Arr)
        {
            Dfs2File dfsFile = null;
            try
            {
                dfsFile = DfsFileFactory.Dfs2FileOpen(Dfs2FilePath);

                // ItemNumber is 1-based, so 0, negative numbers and numbers above the item count
                // are rejected.
                if (ItemNumber <= 0 || ItemNumber > dfsFile.ItemInfo.Count)
                    throw new Exception();

                // Only equidistant 2D axes are accepted; the cast on the next line relies on this
                // check.
                if (dfsFile.SpatialAxis.AxisType != SpaceAxisType.EqD2)
                    throw new Exception();

                IDfsAxisEqD2 dfsAxis = (IDfsAxisEqD2)dfsFile.SpatialAxis;
                nx = dfsAxis.XCount;
                ny = dfsAxis.YCount;
                dx = dfsAxis.Dx;
                dy = dfsAxis.Dy;
                // Cell sizes are converted from the axis unit to meters. If the conversion fails, the
                // file is rejected.
                if (EUMWrapper.eumConvertUnit((int)dfsAxis.AxisUnit, dx, (int)eumUnit.eumUmeter, out dx) == false) throw new Exception(); //To Meter
                if (EUMWrapper.eumConvertUnit((int)dfsAxis.AxisUnit, dy, (int)eumUnit.eumUmeter, out dy) == false) throw new Exception(); //To Meter

                sUTM = dfsFile.FileInfo.Projection.WKTString;
                long0 = dfsFile.FileInfo.Projection.Longitude;
                lat0 = dfsFile.FileInfo.Projection.Latitude;
                Rotation = dfsFile.FileInfo.Projection.Orientation;
                fDelVal = dfsFile.FileInfo.DeleteValueFloat;
                // ItemInfo is indexed from zero. ReadItemTimeStep is given the 1-based item number
                // and a 0-based time step index.
                sItemName = dfsFile.ItemInfo[ItemNumber - 1].Name;


                // The cast throws when the item is not stored as float, which makes the whole read
                // fail through the catch.
                Arr = (float[])dfsFile.ReadItemTimeStep(ItemNumber, TimeStepNr - 1).Data;
                // Values other than the delete value are converted in place to the base unit of
                // the item's quantity, so elevations are returned in base units rather than file units.
                for (Int64 i = 0; i < Arr.LongLength; i++)
                {
                    // The comparison with the delete value is exact, so missing cells keep the
                    // delete value unconverted.
                    if (Arr[i] == fDelVal)
                        continue;
                    double DataValue = eumUtil.ConvertToBase(dfsFile.ItemInfo[ItemNumber - 1].Quantity, Arr[i]);
                    Arr[i] = (float)DataValue;
                }



                // Returning inside the try still runs the finally, so the file is closed on
                // success too.
                return true;
            }
            catch
            {
            }
            finally
            {
                // dfsFile stays null when opening the file itself failed.
                if (dfsFile != null)
                    dfsFile.Close();
            }

            //INVALID
            nx = 0;
            ny = 0;
            dx = 1.0;
            dy = 1.0;
            long0 = 0.0;
            lat0 = 0.0;
            sUTM = "";
            Rotation = 0.0;
            fDelVal = 0.0f;
            sItemName = "";
            Arr = new float[0];
            return false;
        }

        /// <summary>
        /// Computes the grid origin in projected coordinates, plus the grid rotation, from the
        /// file's projection origin and orientation. It is used both by OpenDfs2File and by
        /// GetRasterInfo.
        /// </summary>
        public static void GetLowerLeftCorner(double dx, double dy, string sProjStr, double long0, double lat0, double orientation,
                                        out double easting, out double northing, out double rotation)
        {
            // For an empty or NON-UTM projection string (case-insensitive), the origin values are
            // returned as they are, without the half-cell shift applied below.
            if (String.IsNullOrEmpty(sProjStr) || sProjStr.ToUpper() == "NON-UTM")
            {
                rotation = -orientation;
                easting = long0;
                northing = lat0;
                return;
            }

            // Xy2Proj maps a point in the grid's local frame to projected coordinates. The point
            // (-dx/2, -dy/2) lies half a cell left of and below the origin; with 30 m cells it is
            // (-15, -15).
            Cartography projection = new Cartography(sProjStr, long0, lat0, orientation, true);
            projection.Xy2Proj(-dx / 2.0f, -dy / 2.0f, out easting, out northing);
            // The returned rotation is the negated projection north, matching the sign flip of the
            // NON-UTM branch.
            rotation = -projection.ProjectionNorth;
        }

        /// <summary>
        /// Writes one time step with eight float items, all tagged as bathymetry in meters.
        /// Geometry comes from the direction raster, array length from the elevation raster, and
        /// all indexing uses each raster's own nx. The rasters are therefore assumed to share
        /// dimensions.
        /// </summary>
        public static void WritePreprocessedDelineationDataInDfs2Format(DelineationData delineationData, string dfs2File)
        {
            double X = 0;
            double Y = 0;
            String sUTM = "NON-UTM";
            DfsFactory factory = new DfsFactory();
            Dfs2Builder builder = Dfs2Builder.Create("title", "xxx", 1);


            // The origin is (0, 0) with a NON-UTM projection, so the file is in local grid
            // coordinates; only the rotation of the direction raster is carried over.
            builder.SetGeographicalProjection(factory.CreateProjectionGeoOrigin(sUTM, X, Y, delineationData.DirectionRaster.Rotation));
            // A single time step, one second long, stamped with the current time.
            builder.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, DateTime.Now, 0, 1));
            builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUmeter, delineationData.DirectionRaster.nx, X, delineationData.DirectionRaster.dx, delineationData.DirectionRaster.ny, Y, delineationData.DirectionRaster.dy));
            builder.DeleteValueFloat = delineationData.ElevationRaster.DelVal;
            builder.DataType = 0;

            // The items are added in a fixed order, and the writes at the end must follow that
            // same order.
            builder.AddDynamicItem("Elevation", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("Lake-elevation", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("Outlet", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("X-direction", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("Y-direction", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("Branches", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("Catchments", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.AddDynamicItem("InvalidLakes", eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous); // DEBUG

            builder.CreateFile(dfs2File);

            Dfs2File dfs2File_ = builder.GetFile();

            LakeRaster lakeRaster = delineationData.LakeRaster;
            ElevationRaster elevationRaster = delineationData.ElevationRaster;
            DirectionRaster directionRaster = delineationData.DirectionRaster;

            // Write elevation item
            int n = elevationRaster.nx * elevationRaster.ny;
            float[] elevationItem = new float[n];
            for (int j = 0; j < n; j++) elevationItem[j] = elevationRaster.DelVal;  // Initialize all values to DelVal
            float[] outletItem = new float[n];
            for (int j = 0; j < n; j++) outletItem[j] = elevationRaster.DelVal;  // Initialize all values to DelVal

            for (int i = 0; i < lakeRaster.nx; i++)
            {
                for (int j = 0; j < lakeRaster.ny; j++)
                {
                    // Lake pixels receive the lake level, and all other pixels keep the delete
                    // value. Each lake pixel also sets its lake's outlet pixel to 1, so a lake
                    // with many pixels rewrites the same outlet cell.
                    if (lakeRaster.IsLake(i, j))
                    {
                        float level = lakeRaster.GetLakeLevel(i, j);
                        // Cells are stored with x varying fastest: with nx = 4, cell (1, 2) goes
                        // to index 1 + 2 * 4 = 9.
                        elevationItem[i + j * lakeRaster.nx] = level;

                        int outletX = lakeRaster.GetLakePixel(i, j).outletPixel.FloorX;
                        int outletY = lakeRaster.GetLakePixel(i, j).outletPixel.FloorY;
                        outletItem[outletX + outletY * lakeRaster.nx] = 1;
                    }
                }
            }

            // Write direction items
            float[] DirItem_X = new float[n];
            float[] DirItem_Y = new float[n];
            for (int j = 0; j < n; j++)
            {
                DirItem_X[j] = 0;
                DirItem_Y[j] = 0;
            }

            for (int i = 0; i < directionRaster.nx; i++)
            {
                for (int j = 0; j < directionRaster.ny; j++)
                {
                    DirectionRaster.directionEnum direction = directionRaster.GetDirection(i, j);
                    // Each of the eight directions becomes a unit-like vector, with R as +x and U
                    // as +y. The diagonal components are 0.7, giving a length of about 0.99.
                    switch (direction)
                    {
                        case DirectionRaster.directionEnum.R:
                            DirItem_X[i + j * directionRaster.nx] = 1;
                            DirItem_Y[i + j * directionRaster.nx] = 0;
                            break;
                        case DirectionRaster.directionEnum.UR:
                            DirItem_X[i + j * directionRaster.nx] = 0.7f;
                            DirItem_Y[i + j * directionRaster.nx] = 0.7f;
                            break;
                        case DirectionRaster.directionEnum.U:
                            DirItem_X[i + j * directionRaster.nx] = 0;
                            DirItem_Y[i + j * directionRaster.nx] = 1;
                            break;
                        case DirectionRaster.directionEnum.UL:
                            DirItem_X[i + j * directionRaster.nx] = -0.7f;
                            DirItem_Y[i + j * directionRaster.nx] = 0.7f;
                            break;
                        case DirectionRaster.directionEnum.L:
                            DirItem_X[i + j * directionRaster.nx] = -1;
                            DirItem_Y[i + j * directionRaster.nx] = 0;
                            break;
                        case DirectionRaster.directionEnum.BL:
                            DirItem_X[i + j * directionRaster.nx] = -0.7f;
                            DirItem_Y[i + j * directionRaster.nx] = -0.7f;
                            break;
                        case DirectionRaster.directionEnum.B:
                            DirItem_X[i + j * directionRaster.nx] = 0;
                            DirItem_Y[i + j * directionRaster.nx] = -1;
                            break;
                        case DirectionRaster.directionEnum.BR:
                            DirItem_X[i + j * directionRaster.nx] = 0.7f;
                            DirItem_Y[i + j * directionRaster.nx] = -0.7f;
                            break;
                        // Any other direction value becomes the zero vector, the same value the
                        // arrays were initialised with.
                        default:
                            DirItem_X[i + j * directionRaster.nx] = 0;
                            DirItem_Y[i + j * directionRaster.nx] = 0;
                            break;
                    }
                }
            }

            // Write branches item
            float[] branchItem = new float[n];
            // Branch pixels are written as 1 and all other pixels as the delete value.
            for (int i = 0; i < delineationData.BranchRaster.nx; i++)
            {
                for (int j = 0; j < delineationData.BranchRaster.ny; j++)
                {
                    if (delineationData.BranchRaster.IsBranchPixel(i, j))
                        branchItem[i + j * lakeRaster.nx] = 1;
                    else
                        branchItem[i + j * lakeRaster.nx] = delineationData.ElevationRaster.DelVal;
                }
            }

            //Catchments
            CatchmentRaster catchmentRaster = delineationData.CatchmentRaster;
            float[] catchmentItem = new float[n];
            for (int i = 0; i < catchmentRaster.nx; i++)
            {
                for (int j = 0; j < catchmentRaster.ny; j++)
                {
                    // Catchment number 0 is written as the delete value; every other number is
                    // stored as its float value.
                    if (catchmentRaster.GetCatchmentNumber(i, j) == 0)
                        catchmentItem[i + j * catchmentRaster.nx] = delineationData.ElevationRaster.DelVal;
                    else
                        catchmentItem[i + j * catchmentRaster.nx] = catchmentRaster.GetCatchmentNumber(i, j);
                }
            }

            // Invalid lakes
            float[] outletsInvalidLakesItem = new float[n];
            for (int j = 0; j < n; j++)
                outletsInvalidLakesItem[j] = delineationData.ElevationRaster.DelVal;

            // Each outlet pixel of an invalid lake is written at its floored cell with its Z
            // value; all other cells keep the delete value.
            foreach (Pixel p in lakeRaster.OutletOfInvalidLakes_DEBUG())
            {
                int i_ = p.FloorX;
                int j_ = p.FloorY;
                outletsInvalidLakesItem[i_ + j_ * lakeRaster.nx] = p.Z;
            }

            // WRITE DATA TIMESTEP
            dfs2File_.WriteItemTimeStepNext(0, elevationRaster.fArrar);
            dfs2File_.WriteItemTimeStepNext(0, elevationItem);
            dfs2File_.WriteItemTimeStepNext(0, outletItem);
            dfs2File_.WriteItemTimeStepNext(0, DirItem_X);
            dfs2File_.WriteItemTimeStepNext(0, DirItem_Y);
            dfs2File_.WriteItemTimeStepNext(0, branchItem);
            dfs2File_.WriteItemTimeStepNext(0, catchmentItem);
            dfs2File_.WriteItemTimeStepNext(0, outletsInvalidLakesItem); // DEBUG

            // Closing the file after the last write completes the time step on disk.
            dfs2File_.Close();
        }

        /// <summary>
        /// Writes one float item as one time step. long0 and lat0 serve both as the projection
        /// origin and as the spatial axis origin. Cell sizes are labelled as meters with no
        /// conversion, and Arr is expected to hold nx * ny values with x varying fastest.
        /// </summary>
        public static void WriteDfs2File(string dfs2FilePath,
                                         int nx,
                                         int ny,
                                         double dx,
                                         double dy,
                                         double long0,
                                         double lat0,
                                         String sUTM,
                                         double Rotation,
                                         float fDelVal,
                                         String sItemName,
                                         float[] Arr)
        {
            DfsFactory factory = new DfsFactory();
            Dfs2Builder builder = Dfs2Builder.Create("title", "xxx", 1);
            builder.SetGeographicalProjection(factory.CreateProjectionGeoOrigin(sUTM, long0, lat0, Rotation));
            builder.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, DateTime.Now, 0, 1));
            builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUmeter, nx, long0, dx, ny, lat0, dy));
            builder.DeleteValueFloat = fDelVal;
            builder.DataType = 0;

            builder.AddDynamicItem(sItemName, eumQuantity.Create(eumItem.eumIBathymetry, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.CreateFile(dfs2FilePath);
            Dfs2File dfs2File = builder.GetFile();
            dfs2File.WriteItemTimeStepNext(0, Arr);
            dfs2File.Close();
        }


        /// <summary>
        /// Reads only geometry, without loading data. dx and dy are returned in the file's axis
        /// unit, without the meter conversion and the unit-factor division done by OpenDfs2File.
        /// The corner comes from GetLowerLeftCorner, and any failure gives zero sizes, 1 m cells
        /// and status false.
        /// </summary>
        public static void GetRasterInfo(string dfs2FilePath, int itemNo, out int nx, out int ny, out double dx, out double dy,
                                                                           out double easting, out double northing, out double rotation, out String sProjStr, out bool status)
        {
            Dfs2File dfsFile = null;
            try
            {
                dfsFile = DfsFileFactory.Dfs2FileOpen(dfs2FilePath);

                if (itemNo <= 0 || itemNo > dfsFile.ItemInfo.Count)
                    throw new Exception();

                if (dfsFile.SpatialAxis.AxisType != SpaceAxisType.EqD2)
                    throw new Exception();

                IDfsAxisEqD2 dfsAxis = (IDfsAxisEqD2)dfsFile.SpatialAxis;
                nx = dfsAxis.XCount;
                ny = dfsAxis.YCount;
                dx = dfsAxis.Dx;
                dy = dfsAxis.Dy;

                sProjStr = dfsFile.FileInfo.Projection.WKTString;
                double long0 = dfsFile.FileInfo.Projection.Longitude;
                double lat0 = dfsFile.FileInfo.Projection.Latitude;
                double orientation = dfsFile.FileInfo.Projection.Orientation;
                GetLowerLeftCorner(dx, dy, sProjStr, long0, lat0, orientation, out easting, out northing, out rotation);

                status = true;
                return;
            }
            catch
            {
                //INVALID
            }
            finally
            {
                if (dfsFile != null)
                    dfsFile.Close();
            }
            nx = 0;
            ny = 0;
            dx = 1.0;
            dy = 1.0;
            easting = 0;
            northing = 0;
            rotation = 0;
            sProjStr = "";
            status = false;
        }
    }
}
