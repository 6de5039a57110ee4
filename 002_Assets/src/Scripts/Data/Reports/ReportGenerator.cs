using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Data.Json;
using Data.User;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using UnityEngine;

namespace Data.Reports
{
	// Writes a Report to a file, laid out as the report tabs show it: the first table's columns on top, then each
	// table's header, its own columns where they differ, and its rows.
	public static class ReportGenerator
	{
		private const string k_NoData = "No data available for this report.";

		private static readonly List<UserReport> m_PendingReports = new List<UserReport>();
		private static UserProfile m_FetchingFor;

		#region Scheduled reports

		/// <summary>
		/// Fetches the user's data as the report tabs do, then writes the report to the user's report folder
		/// (PDF from the partial report, CSV from the full one, as the tabs save them). Reports that come due
		/// while the data is being fetched are written from the same data.
		/// </summary>
		public static void GenerateReport(MonoBehaviour owner, UserReport userReport)
		{
			if (m_FetchingFor != UserProfile.currentUser)
			{
				// A fetch for a user who has logged out since never ends.
				m_PendingReports.Clear();
				m_FetchingFor = null;
			}

			m_PendingReports.Add(userReport);
			if (m_FetchingFor != null)
			{
				return;
			}

			m_FetchingFor = UserProfile.currentUser;
			UserProfile.currentUser.GetProfile(owner, WritePendingReports, delegate
			{
				Debug.LogWarning("Scheduled reports not written: the user's data could not be fetched.");
				m_PendingReports.Clear();
				m_FetchingFor = null;
			}, UserProfile.DataType.All);
		}

		private static void WritePendingReports()
		{
			UserReport[] userReports = m_PendingReports.ToArray();
			m_PendingReports.Clear();
			m_FetchingFor = null;

			foreach (UserReport userReport in userReports)
			{
				bool isPDF = userReport.outputTypeID == UserReport.OutputType.PDF;
				Report report = ReportDefinitions.GetReport(userReport.reportTypeID, DateTime.Now, isPDF ? ReportDetail.Partial : ReportDetail.Full);
				if (report == null)
				{
					Debug.LogWarning("Scheduled report (" + userReport.id + ") has an unknown report type " + userReport.reportTypeID + ".");
					continue;
				}

				string folder = UserProfile.currentUser.reportBasePath;
				Directory.CreateDirectory(folder);
				string filePath = Path.Combine(folder, report.headerLabel + " " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + (isPDF ? ".pdf" : ".csv"));
				if (isPDF)
				{
					GeneratePDF(report, filePath);
				}
				else
				{
					GenerateCSV(report, filePath);
				}
			}
		}

		#endregion

		#region CSV

		public static void GenerateCSV(Report report, string outputFilePath)
		{
			var csv = new StringBuilder();
			AppendCSVLine(csv, report.headerLabel);

			if (report.tables.Count == 0)
			{
				AppendCSVLine(csv, k_NoData);
			}
			else
			{
				AppendCSVLine(csv, report.tables[0].columnLabels);
			}

			for (int t = 0; t < report.tables.Count; ++t)
			{
				Report.Table table = report.tables[t];
				if (!string.IsNullOrEmpty(table.headerLabel))
				{
					AppendCSVLine(csv, table.headerLabel);
				}
				if (table.showColumns && t > 0)
				{
					AppendCSVLine(csv, table.columnLabels);
				}
				foreach (Report.Table.Row row in table.rows)
				{
					AppendCSVLine(csv, row.labels);
				}
			}

			File.WriteAllText(outputFilePath, csv.ToString(), Encoding.UTF8);
		}

		// Fields with a comma, a quote or a line break are quoted, their quotes doubled.
		private static void AppendCSVLine(StringBuilder csv, params string[] fields)
		{
			for (int i = 0; i < fields.Length; ++i)
			{
				string field = fields[i];
				if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
				{
					field = "\"" + field.Replace("\"", "\"\"") + "\"";
				}
				csv.Append(i > 0 ? "," : "").Append(field);
			}
			csv.Append("\r\n");
		}

		#endregion

		#region PDF

		public static void GeneratePDF(Report report, string outputFilePath)
		{
			var document = new PdfDocument();
			document.Info.Title = report.headerLabel;
			var layout = new PdfLayout(document);

			layout.Title(report.headerLabel);

			if (report.tables.Count == 0)
			{
				layout.Row(new[] { k_NoData }, new[] { 1f }, new[] { TextAnchor.MiddleCenter }, PdfLayout.headerFont, null);
			}
			else
			{
				Report.Table first = report.tables[0];
				layout.Row(first.columnLabels, first.cellWidths, first.cellAlignments, PdfLayout.columnFont, PdfLayout.columnBrush);
			}

			for (int t = 0; t < report.tables.Count; ++t)
			{
				Report.Table table = report.tables[t];
				if (!string.IsNullOrEmpty(table.headerLabel))
				{
					layout.Row(new[] { table.headerLabel }, new[] { 1f }, new[] { TextAnchor.MiddleCenter }, PdfLayout.headerFont, PdfLayout.headerBrush);
				}
				if (table.showColumns && t > 0)
				{
					layout.Row(table.columnLabels, table.cellWidths, table.cellAlignments, PdfLayout.columnFont, PdfLayout.columnBrush);
				}
				for (int i = 0; i < table.rows.Count; ++i)
				{
					layout.Row(table.rows[i].labels, table.cellWidths, table.cellAlignments, PdfLayout.rowFont, i % 2 == 0 ? PdfLayout.alternateRowBrush : null);
				}
			}

			document.Save(outputFilePath);
		}

		// Landscape A4 pages filled with rows from the top, a new page when one is full.
		private class PdfLayout
		{
			private const double k_Margin = 36;
			private const double k_RowHeight = 18;
			private const string k_FontFamily = "DejaVu Sans";

			public static readonly XFont titleFont = new XFont(k_FontFamily, 16, XFontStyle.Bold);
			public static readonly XFont headerFont = new XFont(k_FontFamily, 11, XFontStyle.Bold);
			public static readonly XFont columnFont = new XFont(k_FontFamily, 9, XFontStyle.Bold);
			public static readonly XFont rowFont = new XFont(k_FontFamily, 9, XFontStyle.Regular);
			public static readonly XBrush headerBrush = new XSolidBrush(XColor.FromArgb(255, 186, 175));
			public static readonly XBrush columnBrush = new XSolidBrush(XColor.FromArgb(204, 204, 204));
			public static readonly XBrush alternateRowBrush = new XSolidBrush(XColor.FromArgb(240, 240, 240));

			private readonly PdfDocument m_Document;
			private PdfPage m_Page;
			private XGraphics m_Graphics;
			private double m_Y;

			public PdfLayout(PdfDocument document)
			{
				m_Document = document;
			}

			public void Title(string title)
			{
				NewPage();
				m_Graphics.DrawString(title, titleFont, XBrushes.Black, new XRect(k_Margin, m_Y, Width(), k_RowHeight * 2), XStringFormats.CenterLeft);
				m_Y += k_RowHeight * 2;
			}

			/// <summary>
			/// One line of cells, each a fraction of the page's width (scaled down where they add up to more than
			/// the width); text that doesn't fit its cell is cut short.
			/// </summary>
			public void Row(string[] labels, float[] widths, TextAnchor[] alignments, XFont font, XBrush background)
			{
				float totalWidth = 0f;
				foreach (float width in widths)
				{
					totalWidth += width;
				}

				if (m_Y + k_RowHeight > m_Page.Height.Point - k_Margin)
				{
					NewPage();
				}

				if (background != null)
				{
					m_Graphics.DrawRectangle(background, k_Margin, m_Y, Width(), k_RowHeight);
				}

				double x = k_Margin;
				for (int i = 0; i < labels.Length; ++i)
				{
					double cellWidth = widths[i] / Math.Max(totalWidth, 1f) * Width();
					var cell = new XRect(x + 3, m_Y, cellWidth - 6, k_RowHeight);
					m_Graphics.DrawString(Fit(labels[i], font, cell.Width), font, XBrushes.Black, cell, Format(alignments[i]));
					x += cellWidth;
				}
				m_Y += k_RowHeight;
			}

			private void NewPage()
			{
				m_Graphics?.Dispose();
				m_Page = m_Document.AddPage();
				m_Page.Size = PageSize.A4;
				m_Page.Orientation = PageOrientation.Landscape;
				m_Graphics = XGraphics.FromPdfPage(m_Page);
				m_Y = k_Margin;
			}

			private double Width()
			{
				return m_Page.Width.Point - 2 * k_Margin;
			}

			private string Fit(string text, XFont font, double width)
			{
				if (m_Graphics.MeasureString(text, font).Width <= width)
				{
					return text;
				}
				while (text.Length > 0 && m_Graphics.MeasureString(text + "…", font).Width > width)
				{
					text = text.Substring(0, text.Length - 1);
				}
				return text + "…";
			}

			// TextAnchor counts left, center, right along each row of anchors.
			private static XStringFormat Format(TextAnchor alignment)
			{
				switch ((int)alignment % 3)
				{
					case 1:
						return XStringFormats.Center;
					case 2:
						return XStringFormats.CenterRight;
					default:
						return XStringFormats.CenterLeft;
				}
			}
		}

		#endregion
	}
}
