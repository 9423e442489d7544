// Stand-in for LANNOLOR.DHIfl (the maker's installation registry, not to be had): the product's home
// directory, read from the environment variable MIKE_HOME_DIRECTORY.
using System;

namespace LANNOLOR.DHIfl
{
    public enum LANNOLORProductAreas
    {
        MIKEResultPlotter
    }

    /// <summary>Where a product is installed.</summary>
    public class LANNOLORRegistry
    {
        /// <summary>The environment variable holding the home directory.</summary>
        private const string HomeDirectoryVariable = "MIKE_HOME_DIRECTORY";

        /// <summary>
        /// The stand-in has one home directory for every product area; the flag is accepted as the
        /// callers pass it and has no meaning here.
        /// </summary>
        public LANNOLORRegistry(LANNOLORProductAreas productArea, bool flag)
        {
        }

        /// <summary>False when MIKE_HOME_DIRECTORY is unset or empty.</summary>
        public bool GetHomeDirectory(out string homeDirectory)
        {
            homeDirectory = Environment.GetEnvironmentVariable(HomeDirectoryVariable);
            return !string.IsNullOrEmpty(homeDirectory);
        }
    }
}
