/*
 * Builds a tow-log report for a user logged in with three made-up tow records, writes it to a
 * temporary folder as CSV or PDF and reads the file back. The CSV test parses records with ReadCsv
 * and checks the title, the column labels and that every table row appears in order. The PDF test
 * extracts words with PdfPig and checks the title and each non-empty label in order. xUnit makes a
 * new instance for each test, so each test gets its own folder, which Dispose removes again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Data.Json;
using Data.Reports;
using Data.User;
using UnityEngine;
using Xunit;

namespace Teldelix.Tests
{
    // The report tabs save the full report as CSV and the partial one as PDF; both files hold the report's title
    // and every row of its tables, in order.
    [Collection(nameof(CurrentUser))]
    public class ReportFileTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format, 32 hex digits without dashes, keeps the folders of separate test
        /// instances apart.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "teldelix-reports-" + Guid.NewGuid().ToString("N"));

        public ReportFileTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // Deletes recursively, with the report files inside.
            Directory.Delete(m_Folder, true);
        }

        // Tow records as getUserData.php sends them, one lead's name with a comma and one with quotes.
        private static UserProfile CreateUserWithTowRecords()
        {
            var user = CurrentUser.Create(UserPermission.None);
            var records = new List<TowLogRecord>
            {
                Tow("Ortiz, Sam", "2024-05-14 09:40", "2024-05-14 09:55", "N350KA", "Hangar 1"),
                Tow("Ortiz, Sam", "2024-05-15 14:05", "2024-05-15 14:30", "N172SP", "Ramp East"),
                Tow("Kim \"AJ\"", "2024-05-14 11:00", "2024-05-14 11:20", "N25CJ", "Hangar 2"),
            };
            // The towRecords property's setter is reached by reflection to put these records on
            // the user.
            typeof(UserProfile).GetProperty(nameof(UserProfile.towRecords)).SetValue(user, records);
            return user;
        }

        private static TowLogRecord Tow(string lead, string start, string finish, string tail, string destination)
        {
            // Only quotes in the lead are escaped for JSON; the other values are fixed text
            // without quotes or backslashes.
            return JsonUtility.FromJson<TowLogRecord>("{\"lead\":\"" + lead.Replace("\"", "\\\"") + "\",\"start\":\"" + start +
                "\",\"finish\":\"" + finish + "\",\"tail\":\"" + tail + "\",\"make\":\"Cessna\",\"model\":\"172\",\"equipment\":\"Tug 1\"," +
                "\"origin\":\"Ramp West\",\"destination\":\"" + destination + "\",\"walker1\":\"Alex\",\"check1\":true}");
        }

        private static IEnumerable<string[]> Rows(Report report)
        {
            // Flattens all tables into one sequence of row label arrays, table by table.
            return report.tables.SelectMany(table => table.rows.Select(row => row.labels));
        }

        [Fact]
        public void CsvHoldsTheFullReport()
        {
            using (CurrentUser.LogIn(CreateUserWithTowRecords()))
            {
                Report report = ReportDefinitions.GetReport((int)ReportType.TowLog, DateTime.Now, ReportDetail.Full);
                string path = Path.Combine(m_Folder, "report.csv");
                ReportGenerator.GenerateCSV(report, path);

                List<string[]> records = ReadCsv(File.ReadAllText(path, Encoding.UTF8));
                // The first record is the header label alone and the second is the first table's
                // column labels.
                Assert.Equal(new[] { report.headerLabel }, records[0]);
                Assert.Equal(report.tables[0].columnLabels, records[1]);

                // Every row in order, each after the one before
                int at = 2;
                // Each row must match a later record exactly, so extra records between rows are
                // allowed; e.g. rows A, B pass over records A, x, B but fail over B, A, since
                // after A nothing is left to match B.
                foreach (string[] row in Rows(report))
                {
                    while (at < records.Count && !records[at].SequenceEqual(row))
                    {
                        at++;
                    }
                    Assert.True(at < records.Count, "missing row: " + string.Join("|", row));
                    at++;
                }
                // The lead with a comma and the lead with quotes must each come back as one whole
                // field.
                Assert.Contains(records, record => record[0] == "Ortiz, Sam");
                Assert.Contains(records, record => record[0] == "Kim \"AJ\"");
            }
        }

        [Fact]
        public void PdfHoldsThePartialReport()
        {
            using (CurrentUser.LogIn(CreateUserWithTowRecords()))
            {
                Report report = ReportDefinitions.GetReport((int)ReportType.TowLog, DateTime.Now, ReportDetail.Partial);
                string path = Path.Combine(m_Folder, "report.pdf");
                ReportGenerator.GeneratePDF(report, path);

                using (var pdf = UglyToad.PdfPig.PdfDocument.Open(path))
                {
                    string text = string.Join(" ", pdf.GetPages().Select(page =>
                    {
                        // Every page must be landscape.
                        Assert.True(page.Width > page.Height);
                        // Words are joined with single spaces, so a label with spaces still
                        // matches when its words stand next to each other on the page.
                        return string.Join(" ", page.GetWords().Select(word => word.Text));
                    }));

                    Assert.StartsWith(report.headerLabel, text);
                    int at = 0;
                    // Empty labels are skipped, since an empty string would match at any start.
                    foreach (string label in Rows(report).SelectMany(row => row).Where(label => label.Length > 0))
                    {
                        // Ordinal search from the end of the last match keeps labels in report
                        // order; e.g. finding "N25CJ" at 40 makes the next search start at 45.
                        int found = text.IndexOf(label, at, StringComparison.Ordinal);
                        Assert.True(found >= 0, "missing or out of order: " + label);
                        at = found + label.Length;
                    }
                }
            }
        }

        // RFC 4180 records: quoted fields may hold commas, doubled quotes and line breaks.
        private static List<string[]> ReadCsv(string csv)
        {
            var records = new List<string[]>();
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            // One pass with a quoted flag: inside quotes, commas and line breaks are kept as text.
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    // Two quotes in a row inside quotes add one quote and skip the second; a lone
                    // quote ends the quoted part.
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else if (c == '\n')
                {
                    // A '\r' before the '\n' is dropped from the last field only, so CRLF and LF
                    // line ends read alike.
                    fields.Add(field.ToString().TrimEnd('\r'));
                    field.Clear();
                    // Records are added only when their '\n' is read, so text after the last line
                    // break is not returned.
                    records.Add(fields.ToArray());
                    fields.Clear();
                }
                else field.Append(c);
            }
            return records;
        }
    }
}
