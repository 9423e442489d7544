using System;

namespace LANNOLOR.MHydro.CatchmentDelineation.Engine
{
    /// <summary>
    /// Thrown by the engine when a PreProcessEvent handler set cancelOperation.
    /// </summary>
    public class CanceledByUserException : Exception
    {
        public CanceledByUserException()
            : base("The operation was canceled by the user.")
        {
        }
    }
}
