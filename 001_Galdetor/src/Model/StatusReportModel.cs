/*
 * Wraps a list of status reports under the status-report model identifier; the list starts empty,
 * the setter can replace it outright, and the second constructor seeds it with one report.
 */
namespace Galdetor.Model
{
	public class StatusReportModel : Model
	{
		public System.Collections.Generic.List<StatusReport> StatusReports
		{
			get
			{
				return statusReports;
			}
			set
			{
				statusReports = value;
			}
		}

		private System.Collections.Generic.List<StatusReport>
				statusReports = new System.Collections.Generic.List<StatusReport>();

		public StatusReportModel() : base(Galdetor.Data.ModelIdentifier.STATUSREPORT)
		{
		}

		public StatusReportModel(StatusReport sr)
			: base(Galdetor.Data.ModelIdentifier.STATUSREPORT)
		{
			StatusReports.Add(sr);
		}
	}
}
