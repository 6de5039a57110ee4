/*
 * Holds a report as plain data: a Report has a header label and an ordered list of Tables, and
 * each Table has fixed Columns (label, width, TextAnchor alignment) plus Rows of string labels.
 * Callers build a Table from its columns, add Rows whose label count equals the column count, then
 * add the Table to the Report. Null labels are stored as empty strings, and collections are
 * exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Data.Json;

namespace Data.Reports
{
	public class Report
	{
		public string headerLabel { get; private set; }

		public class Table
		{
			public class Row
			{
				public string[] labels { get; private set; }

				public Row(string[] labels)
				{
					// Copies the caller's array so later edits to it leave this row unchanged; a
					// null array throws here on Length.
					var labelsCopy = new string[labels.Length];
					Array.Copy(labels, labelsCopy, labels.Length);

					for (int i = 0; i < labelsCopy.Length; ++i)
					{
						labelsCopy[i] = labelsCopy[i] != null ? labelsCopy[i] : "";
					}

					this.labels = labelsCopy;
				}
			}

			public class Column
			{
				public string label { get; private set; }
				public float width { get; private set; }
				public TextAnchor alignment { get; private set; }

				public Column(string label, float width, TextAnchor alignment)
				{
					this.label = label != null ? label : "";
					this.width = width;
					this.alignment = alignment;
				}
			}

			public string headerLabel { get; private set; }
			private Column[] m_Columns;
			private List<Row> m_Rows = new List<Row>();
			public bool showColumns;
			public float rowHeight = 60f;
			public int rowFontSize = 28;

			public ReadOnlyCollection<Column> columns { get { return new ReadOnlyCollection<Column>(m_Columns); } }
			public ReadOnlyCollection<Row> rows { get { return m_Rows.AsReadOnly(); } }

			public string[] columnLabels
			{
				get
				{
					// Builds a new array on each get, where entry i belongs to column i, matching
					// the order of cellWidths and cellAlignments.
					List<string> labels = new List<string>(m_Columns.Length);
					for (int i = 0; i < m_Columns.Length; ++i)
					{
						labels.Add(m_Columns[i].label);
					}
					return labels.ToArray();
				}
			}

			public float[] cellWidths
			{
				get
				{
					List<float> widths = new List<float>(m_Columns.Length);
					for (int i = 0; i < m_Columns.Length; ++i)
					{
						widths.Add(m_Columns[i].width);
					}
					return widths.ToArray();
				}
			}

			public TextAnchor[] cellAlignments
			{
				get
				{
					List<TextAnchor> alignments = new List<TextAnchor>(m_Columns.Length);
					for (int i = 0; i < m_Columns.Length; ++i)
					{
						alignments.Add(m_Columns[i].alignment);
					}
					return alignments.ToArray();
				}
			}

			public Table(Column[] columns)
			{
				headerLabel = "";
				m_Columns = columns;
			}

			public Table(string headerLabel, Column[] columns)
			{
				this.headerLabel = headerLabel != null ? headerLabel : "";
				m_Columns = columns;
			}

			public void AddRow(Row row)
			{
				// Keeps every row as wide as the table: with three columns, a row of two labels
				// throws and is not added.
				if (row.labels.Length != m_Columns.Length)
				{
					throw new ArgumentOutOfRangeException("row.labels.Length", "Row column count does not match report column count.");
				}

				m_Rows.Add(row);
			}
		}

		private List<Table> m_Tables = new List<Table>();

		public ReadOnlyCollection<Table> tables { get { return m_Tables.AsReadOnly(); } }

		public Report(string headerLabel)
		{
			this.headerLabel = headerLabel != null ? headerLabel : "";
		}

		public void AddTable(Table table)
		{
			// Tables keep the order they were added in, and nothing stops the same table from
			// being added twice.
			m_Tables.Add(table);
		}
	}
}
