namespace LANNOLOR.MHydro.CatchmentDelineation.Engine
{
    /// <summary>
    /// Progress of a long engine operation; a handler may set cancelOperation to stop it.
    /// Null fields leave the progress bar's setting as it is.
    /// </summary>
    public class DelineationEventInfo
    {
        public int? ProgressBar_MaxValue { get; set; }

        public string ProgressBar_Message { get; set; }

        public int? ProgressBar_Value { get; set; }

        public int? ProgressBar_IncrementValue { get; set; }

        /// <summary>Set by a handler to cancel; the engine then throws CanceledByUserException.</summary>
        public bool cancelOperation { get; set; }
    }
}
