using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.MHydro.CatchmentDelineation.Engine;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Solutions.GISManager.Interfaces;
using LANNOLOR.Projections;
using LANNOLOR.Solutions.GISManager.Common;
using System.Windows.Forms;
using LANNOLOR.MHydro.CatchmentDelineation.Data;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    /// <summary>
    /// A class that manages the execution of catchment delineation
    /// </summary>
    /// 
    public class CatchmentDelineationManager
    {
        private DelineationEngine _delineationEngine;

        public DelineationData DelineationData => _delineationEngine.DelineationData;

        private LANNOLOR.MapSuite.Core.PrjProjection _FeatureToDEMProjection;

        /// <summary>
        /// Opens a file where preprocessing has been done. The delineationEngine can then 
        /// be used by the user to do delineation. 
        /// </summary>
        /// <param name="filenamePreProc"></param>
        public void OpenPreprocessedDelineationFile(string filenamePreProc)
        {
            // Both the constructor here and the one in PrepareForDelineation replace the previous
            // engine; handlers from the old engine stay attached to it.
            _delineationEngine = new DelineationEngine(filenamePreProc);
            _delineationEngine.PreProcessEvent += _PreProcessEvent;

            // Built after the engine exists, because it reads the raster projection from the
            // engine's data. The previous projection is closed first.
            _FeatureToDEMProjection?.Close();
            _FeatureToDEMProjection = _CreateFeatureToDEMProjection();
        }

        /// <summary>
        /// Initializes the delineation engine after elevation raster is adjusted after editing
        /// </summary>
        /// <param name="dem"></param>
        /// <param name="AssumeInternalUndefinedAreasAsLakes"></param>
        public void PrepareForDelineation(ElevationRaster dem, bool AssumeInternalUndefinedAreasAsLakes)
        {

            _delineationEngine = new DelineationEngine(dem);
            _delineationEngine.PreProcessEvent += _PreProcessEvent;
            // The first flag, when true, makes the engine treat undefined interior areas as lakes.
            _delineationEngine.PrepareForDelineation(
                                    AssumeInternalUndefinedAreasAsLakes /*assume undefined internal areas to be lakes*/,
                                    true);

            _FeatureToDEMProjection?.Close();
            _FeatureToDEMProjection = _CreateFeatureToDEMProjection();
        }

        /// <summary>
        /// Add a new branch, from an upstream point.
        /// </summary>
        /// <param name="upstreamPoint"></param>
        /// <param name="branchId"></param>
        /// <returns></returns>
        public bool AddNewBranchFromUpstreamPoint(PointShape upstreamPoint, string branchId, out LineShape branchShape)
        {
            // Any failure, including a null engine or a failed reprojection, is shown in a message
            // box and reported as false instead of being thrown.
            try
            {

                PointShape pointShape_DEMProjection = _ReprojectFeatureToDEM(upstreamPoint) as PointShape;
                LANNOLOR.Solutions.GISManager.Common.Point point_DEMProjection = new Solutions.GISManager.Common.Point(pointShape_DEMProjection.X, pointShape_DEMProjection.Y);

                Solutions.GISManager.Common.WellKnownLineString outBranchLineString = null;
                if (!_delineationEngine.AddNewBranchFromUpStreamPoint(point_DEMProjection, branchId, ref outBranchLineString))
                {
                    // Assigning branchId here has no effect outside, because it is not an out
                    // parameter; only branchShape reaches the caller.
                    branchId = string.Empty;
                    branchShape = null;
                    return false;
                }

                BaseShape outLineShape = BaseShape.CreateShapeFromWellKnownData(outBranchLineString.ToGeometry().WellKnownBinary);
                // Passing false converts the traced line from grid coordinates back to the map
                // projection, despite the method name.
                branchShape = _ReprojectFeatureToDEM(outLineShape, false) as LineShape;

                return true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                branchId = string.Empty;
                branchShape = null;
                return false;
            }
        }

        public bool AddNewBranchFromShape(LineShape shape, string branchId)
        {
            // Calls made before a file is opened or the grid is prepared are ignored and report
            // failure instead of throwing.
            if (_delineationEngine == null)
                return false;

            LineShape lineShape = _ReprojectFeatureToDEM(shape) as LineShape;

            Solutions.GISManager.Common.Geometry geom_shape_DEMProjection = new Solutions.GISManager.Common.Geometry();
            geom_shape_DEMProjection.WellKnownBinary = lineShape.GetWellKnownBinary();
            _delineationEngine.AddNewBranchFromShape(branchId, geom_shape_DEMProjection);
            return true;
        }

        /// <summary>
        /// Computes the branch shape from upstream point
        /// </summary>
        /// <param name="upstreamPoint"></param>
        /// <returns></returns>
        public LineShape TraceBranchShapeFromUpstreamPoint(PointShape upstreamPoint)
        {
            if (_delineationEngine == null)
                return null;

            PointShape upstreamPoint_DEMProjection = _ReprojectFeatureToDEM(upstreamPoint) as PointShape;
            LANNOLOR.Solutions.GISManager.Common.Point point_new_DEMProjection = new Solutions.GISManager.Common.Point(upstreamPoint_DEMProjection.X, upstreamPoint_DEMProjection.Y);
            Solutions.GISManager.Common.WellKnownLineString outBranchLineString = _delineationEngine.TraceBranchFromUpstreamPoint(point_new_DEMProjection);
            if (outBranchLineString == null)
                return null;

            LineShape outLineShapeFrom_DEMProjection = new LineShape(outBranchLineString.ToBinary());
            return _ReprojectFeatureToDEM(outLineShapeFrom_DEMProjection, false) as LineShape;
        }

        public void RemoveBranch(string id)
        {
            if (_delineationEngine == null)
                return;

            _delineationEngine.RemoveBranch(id);
        }

        /// <summary>
        /// Merges branches 1 and 2 into id1. Branch 2 will be deleted and not recoverable.
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <param name="newLineShape"></param>
        public void MergeBranches(string id1, string id2, LineShape newLineShape)
        {
            if (_delineationEngine == null)
                return;

            LineShape lineShape_DEMProjection = _ReprojectFeatureToDEM(newLineShape) as LineShape;

            Solutions.GISManager.Common.Geometry geom_new_DEMProjection = new Solutions.GISManager.Common.Geometry();
            geom_new_DEMProjection.WellKnownBinary = lineShape_DEMProjection.GetWellKnownBinary();

            _delineationEngine.MergeBranches(id1, id2, geom_new_DEMProjection);
        }

        public void ChangeBranchGeometry(string id, LineShape newLineShape)
        {
            if (_delineationEngine == null)
                return;

            LineShape lineShape_DEMProjection = _ReprojectFeatureToDEM(newLineShape) as LineShape;

            Solutions.GISManager.Common.Geometry geom_new_DEMProjection = new Solutions.GISManager.Common.Geometry();
            geom_new_DEMProjection.WellKnownBinary = lineShape_DEMProjection.GetWellKnownBinary();

            _delineationEngine.ChangeBranchGeometry(id, geom_new_DEMProjection);

        }

        /// <summary>
        /// Cuts branche id_cut into two brances 1 and 2, with ids id1 and id2.
        /// if the branch is terminal, id1 is a new terminal branch adding to the result, and id2 is string.empty.
        /// otherwise, id1 and id2 are new non-terminal branches to replace id_cut.
        /// </summary>
        /// <param name="id_cut"></param>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <param name="lineShape1"></param>
        /// <param name="lineShape2"></param>
        public void CutBranch(string id_cut, string id1, string id2, LineShape lineShape1, LineShape lineShape2)
        {
            if (_delineationEngine == null)
                return;

            Solutions.GISManager.Common.Geometry geom_shape1_DEMProjection = null;
            // A null or empty id sends a null geometry for that part, as in the terminal case
            // where id2 is empty. The shapes are reprojected to the grid, as in MergeBranches.
            if (!string.IsNullOrEmpty(id1))
            {
                geom_shape1_DEMProjection = new Solutions.GISManager.Common.Geometry();
                geom_shape1_DEMProjection.WellKnownBinary = _ReprojectFeatureToDEM(lineShape1).GetWellKnownBinary();
            }

            Solutions.GISManager.Common.Geometry geom_shape2_DEMProjection = null;
            if (!string.IsNullOrEmpty(id2))
            {
                geom_shape2_DEMProjection = new Solutions.GISManager.Common.Geometry();
                geom_shape2_DEMProjection.WellKnownBinary = _ReprojectFeatureToDEM(lineShape2).GetWellKnownBinary();
            }

            _delineationEngine.CutBranch(id_cut, id1, id2, geom_shape1_DEMProjection, geom_shape2_DEMProjection);
        }

        /// <summary>
        /// Checks where a new catchment outlet can be adda
        /// </summary>
        /// <param name="downstreamPoint"></param>
        /// <returns></returns>
        public bool CanAddCatchmentAtPoint(PointShape downstreamPoint)
        {
            if (_delineationEngine == null)
                return false;

            PointShape downstreamPoint_DEMProjection = _ReprojectFeatureToDEM(downstreamPoint, true) as PointShape;
            Solutions.GISManager.Common.Point point_new_DEMProjection = new Solutions.GISManager.Common.Point(downstreamPoint_DEMProjection.X, downstreamPoint_DEMProjection.Y);

            return _delineationEngine.CanAddCatchmentAtPoint(point_new_DEMProjection);
        }

        /// <summary>
        /// Adds a new catchment at a point, along with any new branches required. If the point is
        /// in a lake, it is added to the lake, replacing the old outlet.
        /// </summary>
        /// <param name="downstreamPoint"></param>
        /// <param name="allowCatchmentOutletInLake"></param>
        /// <param name="newCatchmentId"></param>
        /// <returns></returns>
        public bool AddNewCatchmentFromOutletPoint(PointShape downstreamPoint, bool allowCatchmentOutletInLake,
                                                   string newCatchmentId,
                                                   out MultipolygonShape newCatchmentShape, out string updatedCatchmentId,
                                                   out MultipolygonShape updatedCatchmentShape)
        {
            // The out values are set first so that every return path, including the early
            // null-engine return, leaves them defined.
            newCatchmentShape = null;
            updatedCatchmentId = string.Empty;
            updatedCatchmentShape = null;

            try
            {
                if (_delineationEngine == null)
                    return false;

                PointShape downstreamPoint_DEMProjection = _ReprojectFeatureToDEM(downstreamPoint, true) as PointShape;
                Solutions.GISManager.Common.Point point_new_DEMProjection = new Solutions.GISManager.Common.Point(downstreamPoint_DEMProjection.X, downstreamPoint_DEMProjection.Y);

                WellKnownMultiPolygon newCatchmentPolygon_DEMProjection = null;
                WellKnownMultiPolygon updatedCatchmentPolygon_DEMProjection = null;
                if (!_delineationEngine.AddCatchmentFromDownstreamPoint( point_new_DEMProjection,
                    newCatchmentId, allowCatchmentOutletInLake, out newCatchmentPolygon_DEMProjection, out updatedCatchmentId,
                    out updatedCatchmentPolygon_DEMProjection))
                {
                    newCatchmentShape = null;
                    updatedCatchmentId = string.Empty;
                    updatedCatchmentShape = null;
                    return false;
                }

                BaseShape outMultiPolygonShape = BaseShape.CreateShapeFromWellKnownData(newCatchmentPolygon_DEMProjection.ToBinary());
                newCatchmentShape = _ReprojectFeatureToDEM(outMultiPolygonShape, false) as MultipolygonShape;

                // An updated catchment comes back only when the outlet replaces an existing one,
                // as in a lake; otherwise updatedCatchmentShape stays null.
                if (!string.IsNullOrEmpty(updatedCatchmentId))
                {
                    BaseShape updatedMultiPolygonShape = BaseShape.CreateShapeFromWellKnownData(updatedCatchmentPolygon_DEMProjection.ToBinary());
                    updatedCatchmentShape = _ReprojectFeatureToDEM(updatedMultiPolygonShape, false) as MultipolygonShape;
                }

                return true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                // Every out value is reset, so nothing the engine set before the exception reaches
                // the caller.
                newCatchmentShape = null;
                updatedCatchmentId = string.Empty;
                updatedCatchmentShape = null;
                return false;
            }

        }

        /// <summary>
        /// Adds a new catchment at the downstream point, based on a polygon that has been
        /// defined by the user.
        /// </summary>
        /// <param name="catchmentShape"></param>
        /// <param name="downstreamPoint"></param>
        /// <returns></returns>
        public bool AddNewCatchmentFromPolygon(MultipolygonShape catchmentShape, PointShape downstreamPoint, string catchmentId)
        {
            try
            {
                if (_delineationEngine == null)
                    return false;

                MultipolygonShape catchment_new_DEMProjection = _ReprojectFeatureToDEM(catchmentShape) as MultipolygonShape;
                // A temporary feature with one blank column is used only to carry the well-known
                // binary into a typed multipolygon.
                IBaseFeature feature = new BaseFeature(GeometryType.MultiPolygon, new string[] { "" });
                feature.Geometry.WellKnownBinary = catchment_new_DEMProjection.GetWellKnownBinary();
                var geom_catchment_new_DEMProjection = Geometry.ToWellKnownGeometry(feature.Geometry, true) as Solutions.GISManager.Common.WellKnownMultiPolygon;

                PointShape downstreamPoint_DEMProjection = _ReprojectFeatureToDEM(downstreamPoint) as PointShape;
                LANNOLOR.Solutions.GISManager.Common.Point point_new_DEMProjection = new Solutions.GISManager.Common.Point(downstreamPoint_DEMProjection.X, downstreamPoint_DEMProjection.Y);

                return _delineationEngine.AddNewCatchmentFromPolygon( geom_catchment_new_DEMProjection,
                    point_new_DEMProjection, catchmentId);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Performs the update of catchments due to a change in one or several branches.
        /// The list must also include ids of catchments of the deleted branches, if any.
        /// </summary>
        /// <param name="catchmentIdList"></param>
        /// <returns></returns>
        public List<MultipolygonShape> UpdateCatchmentShapes(List<string> catchmentIdList)
        {
            // No null-engine check here, so calling this before an engine exists throws. The list
            // should include catchments of deleted branches.
            var multiPolygonList_DEMProjection = _delineationEngine.UpdateCatchmentShapesByOutlet(catchmentIdList);
            // Capacity is only a hint; the result holds one shape per polygon the engine returns,
            // which may differ from the number of ids.
            List<MultipolygonShape> multiPolygonShapeList = new List<MultipolygonShape>(catchmentIdList.Count);
            foreach (var item_DEMProjection in multiPolygonList_DEMProjection)
            {
                MultipolygonShape mpShape_DEMProjection = new MultipolygonShape(item_DEMProjection.ToGeometry().ToWKT());
                multiPolygonShapeList.Add(_ReprojectFeatureToDEM(mpShape_DEMProjection, false) as MultipolygonShape);
            }

            return multiPolygonShapeList;
        }

        /// <summary>
        /// Removes catchment and outlet id from the delineation result. Note! has to be followed by a call to UpdateCatchmentShapes to perform consistency update.
        /// </summary>
        /// <param name="catchmentIdList"></param>
        public void RemoveCatchmentShapes(List<string> catchmentIdList)
        {
            if (_delineationEngine == null)
                return;

            // Each id is removed on its own, with no consistency update; UpdateCatchmentShapes
            // must follow.
            foreach (var catchmentId in catchmentIdList)
                _delineationEngine.RemoveCatchment(catchmentId);
        }

        /// <summary>
        /// With no projection built, shapes pass through unchanged in both directions. The default
        /// true maps map coordinates to the grid; false maps grid results back to the map.
        /// </summary>
        private BaseShape _ReprojectFeatureToDEM(BaseShape shape, bool convertToExternal = true)
        {
            if(null == _FeatureToDEMProjection)
            {
                return shape;
            }
            if( convertToExternal)
            { 
                return _FeatureToDEMProjection.ConvertToExternalProjection(shape);
            }
            return _FeatureToDEMProjection.ConvertToInternalProjection(shape);
        }

        /// <summary>
        /// Returns null, meaning no conversion, when either projection string is empty, either side
        /// is not georeferenced, or both are identical. Set FeatureProjection before opening or
        /// preparing, since it is read only here.
        /// </summary>
        private LANNOLOR.MapSuite.Core.PrjProjection _CreateFeatureToDEMProjection()
        {
            var targetProjStr = _delineationEngine.DelineationData.mapProjection_SourceRaster;
            if (string.IsNullOrEmpty(targetProjStr))
            {
                return null;
            }
            if (string.IsNullOrEmpty(FeatureProjection))
            {
                return null;
            }

            bool isBothGeoreferenced = MapProjection.IsGeoreferenced(targetProjStr) && 
                                       MapProjection.IsGeoreferenced(FeatureProjection);
            bool isIdenticalProjections = MapProjection.AreIdentical(targetProjStr, FeatureProjection);
            if (isBothGeoreferenced  &&
                 !isIdenticalProjections )
            {
                // The projection is opened before it is returned so the reprojection calls can use
                // it at once.
                var featureToDemProjection = new LANNOLOR.MapSuite.Core.PrjProjection( FeatureProjection, targetProjStr);
                featureToDemProjection.Open();
                return featureToDemProjection;
            }

            return null;
        }


        public string FeatureProjection;

        public delegate void PreProcessHandler(DelineationEventInfo delineationEventInfo);
        public event PreProcessHandler PreProcessEvent;
        /// <summary>
        /// Forwards engine progress to subscribers of this class; nothing happens when there are
        /// none.
        /// </summary>
        private void _PreProcessEvent(DelineationEventInfo delineationEventInfo)
        {
            if (PreProcessEvent != null)
                PreProcessEvent(delineationEventInfo);
        }
    }
}
