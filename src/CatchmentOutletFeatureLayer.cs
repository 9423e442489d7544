/*
 * Displays a caller-owned collection of catchment outlet features. The layer's feature source
 * keeps the collection reference it is given and answers feature and count requests directly from
 * it.
 */
using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;
using System.Collections.ObjectModel;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    /// <summary>
    /// A feature layer displaying an in-memory collection of catchment outlet features.
    /// </summary>
    public class CatchmentOutletFeatureLayer : FeatureLayer
    {
        public CatchmentOutletFeatureLayer(Collection<Feature> catchmentOutletFeatures)
        {
            FeatureSource = new CatchmentOutletFeatureSource(catchmentOutletFeatures);
        }
    }

    public class CatchmentOutletFeatureSource : FeatureSource
    {
        public Collection<Feature> m_Features;

        /// <summary>
        /// The features argument is not checked, so a null value is stored and fails only once
        /// features or a count are requested.
        /// </summary>
        public CatchmentOutletFeatureSource(Collection<Feature> features)
        {
            m_Features = features;
        }

        protected override System.Collections.ObjectModel.Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames)
        {
            return m_Features;
        }
        protected override int GetCountCore()
        {
            return m_Features.Count;
        }
    }
}
