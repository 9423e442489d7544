/*
 * Wraps a caller-owned collection of catchment features as a map layer, whose feature source
 * returns that collection and its count.
 */
using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;
using System.Collections.ObjectModel;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    /// <summary>
    /// A feature layer displaying an in-memory collection of catchment features.
    /// </summary>
    public class CatchmentFeatureLayer : FeatureLayer
    {
        public CatchmentFeatureLayer(Collection<Feature> catchmentFeatures)
        {
            FeatureSource = new CatchmentFeatureSource(catchmentFeatures);
        }

    }

    public class CatchmentFeatureSource : FeatureSource
    {
        public Collection<Feature> m_Features;

        public CatchmentFeatureSource(Collection<Feature> features)
        {
            m_Features = features;
        }

        /// <summary>
        /// Ignores columnNames and hands back the stored collection itself, so features come back
        /// with whatever columns they already carry.
        /// </summary>
        protected override System.Collections.ObjectModel.Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames)
        {
            return m_Features;
        }
        /// <summary>
        /// A null collection given to the constructor raises an exception here, not when the source
        /// is built.
        /// </summary>
        protected override int GetCountCore()
        {
            return m_Features.Count;
        }
    }
}
