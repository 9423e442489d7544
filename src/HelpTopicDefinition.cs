using System.IO;

using LANNOLOR.DHIfl;

namespace LANNOLOR.MHydro.CatchmentDelineation.GUI
{
    /// <summary>Definition of help 'topic IDs'.</summary>
    public static class HelpTopicDefinition
    {
        /// <summary>File name of HTML Help file with extension.</summary>
        public static readonly string csHelpFile;

        /// <summary>Static constructor.</summary>
        static HelpTopicDefinition()
        {
            string lMikeLocation;
            // If the home directory cannot be found, csHelpFile stays null.
            LANNOLORRegistry lRegistry = new LANNOLORRegistry(LANNOLORProductAreas.MIKEResultPlotter, true);
            if (!lRegistry.GetHomeDirectory(out lMikeLocation))
                return;

            // The help file is expected in the product's home directory.
            csHelpFile = Path.Combine(lMikeLocation, "MIKEHydro.chm");
        }

        /// <summary>Gets absolute path of HTML Help file.</summary>
        public static string HelpFile
        {
            get { return csHelpFile; }
        }

        /// <summary>
        /// These values are the topic IDs passed to the help file.
        /// </summary>
        public enum HelpTopicIDS
        {
            // setup catchment delineation
            ID_CatchmentDelineation_SETUP = 57480,
            // map catchment delineation
            ID_CatchmentDelineation_MAP = 57481
        }

    }

}
