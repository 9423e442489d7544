/*
 * Shows a caller-owned collection of branch features on a map. The layer hands that collection to
 * its own feature source, which returns the whole collection on every fetch and reports its size
 * as the count.
 */
using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;
using System.Collections.ObjectModel;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    /// <summary>
    /// A feature layer displaying an in-memory collection of branch features.
    /// </summary>
    public class BranchFeatureLayer : FeatureLayer
    {
        public BranchFeatureLayer(Collection<Feature> branchFeatures)
        {
            FeatureSource = new BranchFeatureSource(branchFeatures);
        }
    }

    public class BranchFeatureSource : FeatureSource
    {
        /// <summary>
        /// Holds the caller's collection object itself, not a copy, so edits the caller makes later
        /// are what the source returns.
        /// </summary>
        public Collection<Feature> m_Features;

        public BranchFeatureSource(Collection<Feature> features)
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
