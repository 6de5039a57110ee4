namespace Data.Reports
{
	// Report ids as ReportDefinitions numbers them, under the names both report tabs use.
	public enum ReportType
	{
		TowLog = 5,					// Tow Log by Lead
		PatrolDetail = TowLog,
		ActivityLog = 6,			// Event Log: Aircraft (filtered by tail)
		LogReport = ActivityLog,
		AddFunds = 7,				// Movement Schedule (filtered by tail or from a date)
		LogReportHistorical = AddFunds,
	}
}
