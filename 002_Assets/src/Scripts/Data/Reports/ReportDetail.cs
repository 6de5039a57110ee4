namespace Data.Reports
{
	// Full report, or the partial one the report tabs preview.
	public enum ReportDetail
	{
		Full,
		Partial
	}
}
