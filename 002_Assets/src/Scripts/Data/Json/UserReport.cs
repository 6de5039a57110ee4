using System;

namespace Data.Json
{
    // A scheduled report: which report (ReportDefinitions' ids), in which format, at which time of day ("HHmm").
    [Serializable]
    public class UserReport
    {
        public enum OutputType
        {
            CSV,
            PDF
        }

        public uint id;
        public int reportTypeID;
        public OutputType outputTypeID;
        public string scheduledTime;
    }
}
