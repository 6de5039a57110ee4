/*
 * Drives the reports tab. It fills one list box with either the available report types or the
 * user's scheduled reports, previews the selected report as rows of text cells, and exports it to
 * PDF or CSV through a save dialog. Opening the tab blocks the parent CanvasGroup until the user
 * profile arrives, then shows the regular list. Selecting an item goes through OnSelect_Report to
 * SetSelectedReport, which sets m_ReportType; the filter, the preview and the export all read that
 * value. Scheduled reports are added, updated and deleted by server requests run as coroutines,
 * and each success rebuilds the list from the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Crosstales.FB;
using Data.Json;
using Data.Reports;
using Data.User;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Help;
using Debug = UnityEngine.Debug;

namespace UserInterface.Tab
{
	public class ReportsTabController : TabController
	{
		// Editor Properties
		[SerializeField] private Color m_ListBoxItemBackgroundColor = new Color(248.0f / 255, 227.0f / 255, 229.0f / 255, 1);
		[SerializeField] private Color m_ListBoxReportTextColor = new Color(131.0f / 255, 49.0f / 255, 67.0f / 255, 1);
		/// <summary>
		/// Used for even-indexed data rows, while odd rows are always white, so with the default
		/// white the preview shows no striping.
		/// </summary>
		[SerializeField] private Color m_ReportRowAlternateBackgroundColor = Color.white;

		// Components
		[SerializeField] private GameObject m_PrefabReportTypeItem = null;
		[SerializeField] private GameObject m_PrefabUserReportItem = null;
		[SerializeField] private Transform m_ReportHeaderContainer = null;
		[SerializeField] private GameObject m_PrefabReportHeaderText = null;
		[SerializeField] private ListBox m_ListBoxReportTypes = null;
		[SerializeField] private ListBox m_ListBoxReport = null;

		[SerializeField] private Toggle m_RegularTab = null;
		[SerializeField] private Toggle m_ScheduledTab = null;
		[SerializeField] private Button m_btnExportPDF = null;
		[SerializeField] private Button m_btnExportCSV = null;
		[SerializeField] private HelpButton m_btnHelp = null;
		[SerializeField] private InputField m_InputFilter = null;

		// Runtime Vars
		private Toggle m_CurrentTab = null;
		/// <summary>
		/// -1 means no report is selected. ClearSelectedReport restores it, and the filter handler
		/// ignores input while it holds that value.
		/// </summary>
		private int m_ReportType = -1;
		private string m_ReportFilter;

		protected override void Awake()
		{
			base.Awake();

			// The object is deactivated without Reports access, but the rest of Awake still runs,
			// including the subscription and OnOpen.
			if (!UserProfile.currentUser.HasTabAccess(TabPermission.Reports))
			{
				gameObject.SetActive(false);
			}

			m_ListBoxReportTypes.onSelectedItemCB += OnSelect_Report;

			// Calling OnOpen here starts the profile fetch as soon as the component wakes, not
			// only when the tab is opened.
			OnOpen();
		}

		protected override void OnOpen()
		{
			m_ListBoxReportTypes.Clear();
			ClearSelectedReport();

			// Input across the parent canvas group stays blocked until OnFetchProfileComplete
			// re-enables it.
			GetComponentInParent<CanvasGroup>().interactable = false;

			UserProfile.currentUser.GetProfile(this,
				OnFetchProfileComplete,
				UserProfile.DataType.All);
		}

		private void OnFetchProfileComplete()
		{
			GetComponentInParent<CanvasGroup>().interactable = true;
			// The list is filled directly below, so it is populated whether or not this toggle
			// change reaches any handler.
			m_RegularTab.isOn = true;

			PopulateReportsList();
		}

		private void PopulateReportsList()
		{
			m_ListBoxReportTypes.Clear();

			int index = 0;

			foreach (ReportDefinitions.ListBoxItem item in ReportDefinitions.GetReportTypes())
			{
				m_ListBoxReportTypes.AddItem(CreateReportTypeItem(
					item.label,
					item.subLabel,
					item.id,
					index++));
			}
		}

		private ListBoxItem CreateReportTypeItem(
			string label,
			string subLabel,
			int reportType,
			int itemIndex)
		{
			ListBoxItem item = ListBoxItem.Create(
				m_PrefabReportTypeItem,
				label,
				subLabel);

			item.SetColor(m_ListBoxReportTextColor, m_ListBoxItemBackgroundColor);

			// The int report type is stored on the item, so OnSelect_Report can cast userData back
			// to int on the regular tab.
			item.userData = reportType;

			Button scheduleButton = item.GetComponentInChildren<Button>();
			// The lambda captures this item's reportType, so each row's schedule button schedules
			// its own type.
			scheduleButton.onClick.AddListener(() => ScheduleReport(reportType));

			return item;
		}

		private void ClearSelectedReport()
		{
			m_ReportType = -1;
			m_btnExportPDF.interactable = m_btnExportCSV.interactable = false;
			m_InputFilter.gameObject.SetActive(false);
			// If this change reaches OnChanged_Filter, that handler does nothing, because
			// m_ReportType was reset to -1 above.
			m_InputFilter.text = "";
			m_ListBoxReport.Clear();
		}

		/// <summary>
		/// userData differs by tab: it is an int report type on the regular tab and a UserReport on
		/// the scheduled tab. m_CurrentTab, set by OnClick_ItemTab, picks the cast, and if it
		/// matches neither toggle the selection is ignored.
		/// </summary>
		private void OnSelect_Report(ListBoxItem item)
		{
			// Regular Tab
			if (m_RegularTab == m_CurrentTab)
			{
				SetSelectedReport((int)item.userData);
			}
			// Scheduled Tab
			else if (m_ScheduledTab == m_CurrentTab)
			{
				UserReport report = (UserReport)item.userData;
				SetSelectedReport(report.reportTypeID);
			}
		}

		private void SetSelectedReport(int reportType)
		{
			if (!CanUseReport(reportType))
			{
				// Revert selection back to whichever item is currently in effect.
				foreach (ListBoxItem item in m_ListBoxReportTypes.GetItems())
				{
					// Items may hold either kind of userData, so the pattern match extracts a
					// report type id from both before comparing. When m_ReportType is -1, no item
					// matches.
					if ((item.userData is UserReport userReport ? userReport.reportTypeID : (int)item.userData) == m_ReportType)
					{
						// The item currently in effect is switched back on, so the refused item
						// does not stay shown as selected.
						item.GetComponent<Toggle>().isOn = true;
					}
				}

				return;
			}

			// Clearing first empties the preview and filter text before the new report is built.
			ClearSelectedReport();

			m_ReportType = reportType;
			m_btnExportPDF.interactable = m_btnExportCSV.interactable = true;
			// Only ActivityLog and AddFunds take a filter. Selecting TowLog, for example, hides
			// the field, whose text was already cleared above.
			m_InputFilter.gameObject.SetActive(reportType == (int)ReportType.ActivityLog || reportType == (int)ReportType.AddFunds);
			// The placeholder hints at the filter format: a sample date for AddFunds, otherwise
			// "Tail".
			m_InputFilter.placeholder.GetComponent<Text>().text = (reportType == (int)ReportType.AddFunds) ? "2020-12-31" : "Tail";

			// The preview uses partial detail and no filter, whereas the CSV export asks for full
			// detail.
			ShowReport(
				m_ReportType,
				ReportDefinitions.GetReport(m_ReportType, DateTime.Now, ReportDetail.Partial, ""));
		}

		private bool CanUseReport(int reportTypeID)
		{
			// Only TowLog is gated, and every other type passes. The refusal already shows a
			// dialog, so callers just return.
			if (reportTypeID == (int)ReportType.TowLog && !UserProfile.currentUser.HasPermission(UserPermission.TowLog))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include Tow Log reports.", "OK");
				return false;
			}

			return true;
		}

		public void OnChanged_Filter(string filter)
		{
			// The text is upper-cased and written back without notification, so the write does not
			// re-enter this handler.
			filter = filter.ToUpper();
			m_InputFilter.SetTextWithoutNotify(filter);

			// Every other report type ignores the filter, as does -1 when nothing is selected.
			switch (m_ReportType)
			{
			case (int)ReportType.ActivityLog:
			case (int)ReportType.AddFunds:
				{
					m_ReportFilter = filter;
					m_ListBoxReport.Clear();

					ShowReport(
						m_ReportType,
						ReportDefinitions.GetReport(m_ReportType, DateTime.Now, ReportDetail.Partial, filter));
				}
				break;
			}
		}

		private void ShowReport(int reportType, Report report)
		{
			// Erase the current table header.
			foreach (Transform child in m_ReportHeaderContainer)
			{
				// Destroy is deferred to the end of the frame, so the old header cells still exist
				// while the new header is added below.
				Destroy(child.gameObject);
			}

			// With one table, its column labels form the fixed header and its rows fill the list.
			// With several, the first table sets the fixed header and each table adds its own
			// title and column rows inline. With none, a single placeholder row is shown.
			if (report.tables.Count == 1)
			{
				Report.Table table = report.tables[0];

				// Create the header.
				CreateReportRow(table.columnLabels, table.cellWidths, table.cellAlignments, 38, true, m_ReportHeaderContainer, 60);

				// Create the rows.
				for (int i = 0; i < table.rows.Count; ++i)
				{
					Report.Table.Row row = table.rows[i];

					ListBoxItem item = CreateReportRow(row.labels, table.cellWidths, table.cellAlignments, 28, true, null, table.rowHeight);
					// Even indices get the alternate color: rows 0 and 2 are tinted, and rows 1
					// and 3 are white.
					item.gameObject.AddComponent<Image>().color = (i % 2 == 0) ? m_ReportRowAlternateBackgroundColor : Color.white;

					m_ListBoxReport.AddItem(item);
				}
			}
			else if (report.tables.Count > 1)
			{
				Report.Table headerSample = report.tables[0];
				// The fixed header comes from the first table only, so any later table whose
				// columns differ needs showColumns to show its own.
				CreateReportRow(headerSample.columnLabels, headerSample.cellWidths, headerSample.cellAlignments, 38, true, m_ReportHeaderContainer, 60);

				for (int t = 0; t < report.tables.Count; ++t)
				{
					Report.Table table = report.tables[t];

					if (!string.IsNullOrEmpty(table.headerLabel))
					{
						ListBoxItem headerItem = CreateReportRow(
							new[] { table.headerLabel },
							new[] { 1.0f },
							new[] { TextAnchor.MiddleCenter },
							42, false, null, 90);
						headerItem.gameObject.AddComponent<Image>().color = new Color32(255, 186, 175, 255);

						m_ListBoxReport.AddItem(headerItem);
					}

					// Create a new header if the individual table's columns don't match the master's.
					if (table.showColumns && t > 0)
					{
						// Table 0 is excluded by t > 0 because the fixed header already shows its
						// columns.
						ListBoxItem header = CreateReportRow(table.columnLabels, table.cellWidths, table.cellAlignments, 32, true, null, 60);
						header.gameObject.AddComponent<Image>().color = new Color32(204, 116, 114, 255);

						m_ListBoxReport.AddItem(header);
					}

					// Create the rows.
					for (int i = 0; i < table.rows.Count; ++i)
					{
						Report.Table.Row row = table.rows[i];

						ListBoxItem item = CreateReportRow(row.labels, table.cellWidths, table.cellAlignments, 28, true, null, table.rowHeight);
						// i restarts for each table, so striping restarts at each table too.
						item.gameObject.AddComponent<Image>().color = (i % 2 == 0) ? m_ReportRowAlternateBackgroundColor : Color.white;

						m_ListBoxReport.AddItem(item);
					}
				}
			}
			else
			{
				string label = "No data available for this report.";

				// A single cell with width 1.0 spans the whole row.
				ListBoxItem noData = CreateReportRow(new[] { label }, new[] { 1.0f }, new[] { TextAnchor.MiddleCenter }, 42, false, null, 90);
				noData.gameObject.AddComponent<Image>().color = Color.white;

				m_ListBoxReport.AddItem(noData);
			}
		}

		private ListBoxItem CreateReportRow(
			string[] labels,
			float[] widths,
			TextAnchor[] alignments,
			int fontSize,
			bool bestFit,
			Transform parent = null,
			float rowHeight = 60)
		{
			// alignments is indexed with the same i, so it must be at least as long as labels as
			// well.
			if (widths.Length != labels.Length)
			{
				throw new ArgumentException("widths.Length != labels.Length");
			}

			GameObject containerObject = new GameObject("TableRowContainer");
			RectTransform containerRectTransform = containerObject.AddComponent<RectTransform>();
			// With parent null, the row stays unparented until the caller adds it to a list box.
			containerRectTransform.SetParent(parent);
			// These anchors stretch the row across the parent's full width at its vertical middle;
			// sizeDelta x of 0 keeps that width, and y sets the height.
			containerRectTransform.anchorMin = new Vector2(0, 0.5f);
			containerRectTransform.anchorMax = new Vector2(1, 0.5f);
			containerRectTransform.anchoredPosition = Vector2.zero;
			containerRectTransform.sizeDelta = new Vector3(0, rowHeight);
			containerRectTransform.localScale = Vector3.one;

			// Widths are fractions of the row. Each cell's anchors run from the running sum to the
			// sum plus its width, so widths 0.2 and 0.8 give cells spanning 0 to 0.2 and 0.2 to
			// 1.0.
			float runningWidth = 0.0f;

			float sidePadding = 10; // 10 pixels of padding on each side of the table text.

			for (int i = 0; i < labels.Length; ++i)
			{
				GameObject textObject = Instantiate(m_PrefabReportHeaderText);
				RectTransform textRectTransform = textObject.GetComponent<RectTransform>();

				Text text = textObject.GetComponent<Text>();
				text.text = labels[i];
				text.fontSize = fontSize;
				text.resizeTextMaxSize = fontSize;
				text.resizeTextForBestFit = bestFit;
				text.alignment = alignments[i];

				textRectTransform.SetParent(containerObject.transform);
				textRectTransform.localScale = Vector3.one;

				float startAnchor = runningWidth;
				runningWidth += widths[i];

				textRectTransform.anchorMin = new Vector2(startAnchor, 0.5f);
				textRectTransform.anchorMax = new Vector2(runningWidth, 0.5f);
				textRectTransform.anchoredPosition = new Vector2(0, 0);
				textRectTransform.sizeDelta = new Vector2(0, rowHeight);

				// Add back the sidePadding so that the desired cell width matches the actual width of the drawn text.
				textRectTransform.offsetMin = new Vector2(sidePadding, textRectTransform.offsetMin.y);
				// With the line above, this insets each cell 10 pixels from both horizontal edges
				// and keeps the vertical offsets set by sizeDelta.
				textRectTransform.offsetMax = new Vector2(-sidePadding, textRectTransform.offsetMax.y);
			}

			// The ListBoxItem goes on the container, so the returned item carries all of its
			// cells.
			return containerObject.AddComponent<ListBoxItem>();
		}

		private void PopulateScheduledReportsList()
		{
			m_ListBoxReportTypes.Clear();

			// The profile's list position i drives the alternating background in
			// CreateScheduledReportItem.
			for (int i = 0; i < UserProfile.currentUser.userReports.Count; ++i)
			{
				UserReport userReport = UserProfile.currentUser.userReports[i];

				ListBoxItem tabItem = CreateScheduledReportItem(
					ReportDefinitions.GetReportTypeByID(userReport.reportTypeID).label,
					ReportDefinitions.GetReportTypeByID(userReport.reportTypeID).subLabel,
					userReport,
					i);

				m_ListBoxReportTypes.AddItem(tabItem);
			}
		}

		private ListBoxItem CreateScheduledReportItem(
			string label,
			string subLabel,
			UserReport userReport,
			int itemIndex)
		{
			ListBoxItem item = ListBoxItem.Create(
				m_PrefabUserReportItem,
				label,
				subLabel);

			// Even positions get the configured background and odd ones white; a new item appended
			// at count 3, for example, is white.
			item.SetColor(m_ListBoxReportTextColor, (itemIndex % 2 == 0) ? m_ListBoxItemBackgroundColor : Color.white);

			item.userData = userReport;

			// The prefab must carry a ListBoxItem_UserReport. Initialize routes its Save and
			// Delete buttons back to this controller.
			ListBoxItem_UserReport userReportItem = item.GetComponent<ListBoxItem_UserReport>();
			userReportItem.Initialize(
				userReport,
				OnClick_SaveUserReport,
				OnClick_DeleteUserReport);

			return item;
		}

		private void ScheduleReport(int reportTypeID)
		{
			if (!CanUseReport(reportTypeID))
			{
				return;
			}

			// User can schedule reports for any tab.
			m_ScheduledTab.isOn = true;

			// A new report keeps id 0, so its Delete stays disabled and saving it goes to the add
			// endpoint.
			UserReport userReport = new UserReport();
			userReport.reportTypeID = reportTypeID;

			ListBoxItem item = CreateScheduledReportItem(
				ReportDefinitions.GetReportTypeByID(reportTypeID).label,
				ReportDefinitions.GetReportTypeByID(reportTypeID).subLabel,
				userReport,
				m_ListBoxReportTypes.count);

			m_ListBoxReportTypes.AddItem(item);

			// The last index is the item just appended.
			m_ListBoxReportTypes.selectedIndex = m_ListBoxReportTypes.count - 1;
		}

		/// <summary>
		/// The time must parse as exactly four digits of 24-hour hours and minutes: 0930 and 2359
		/// pass, while 930 and 2460 fail.
		/// </summary>
		private void OnClick_SaveUserReport(UserReport userReport)
		{
			// Verify the scheduled time is in valid format.
			if (!DateTime.TryParseExact(userReport.scheduledTime, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Invalid time specified.", "OK");
				return;
			}

			// Each response coroutine re-enables input once the request finishes, before it checks
			// for errors.
			GetComponentInParent<CanvasGroup>().interactable = false;

			// Send the request to the server to either create or update our reports.
			ModifyUserReportRequest request = new ModifyUserReportRequest(new[] { userReport });

			// id 0 means the report has never been saved, so it is added; any other id updates the
			// existing record.
			if (userReport.id == 0)
			{
				TeldelixWebRequest<UserDataResponse> teldelixRequest =
					new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addScheduledReport.php", request);

				StartCoroutine(OnAddReportResponse(teldelixRequest));
			}
			else
			{
				TeldelixWebRequest<UserDataResponse> teldelixRequest =
					new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateScheduledReport.php", request);

				StartCoroutine(OnUpdateReportResponse(teldelixRequest));
			}
		}

		private IEnumerator OnAddReportResponse(TeldelixWebRequest<UserDataResponse> request)
		{
			RequestQueue.Flush();

			// Flushing the queue and waiting until it is empty lets earlier queued requests go out
			// before this one.
			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();

			GetComponentInParent<CanvasGroup>().interactable = true;

			if (request.isError)
			{
				// On a request error, LogOut is called, and neither the profile nor the list
				// changes.
				request.LogOut();
				yield break;
			}

			UserDataResponse response = request.response;

			// err_numb 1 is treated as success; any other value shows the server's error.
			if (response.error.err_numb == 1)
			{
				UserReport newReport = null;

				// Each returned report is added to the profile, and the last one is kept for the
				// selection below.
				for (int i = 0; i < response.reports.Length; ++i)
				{
					newReport = response.reports[i];
					UserProfile.currentUser.AddReport(newReport);
				}

				PopulateScheduledReportsList();

				// The last item in the rebuilt list is selected, and the preview shows the last
				// returned report's type.
				m_ListBoxReportTypes.selectedIndex = m_ListBoxReportTypes.count - 1;
				SetSelectedReport(newReport.reportTypeID);
			}
			else
			{
				request.ShowError();
			}
		}

		private IEnumerator OnUpdateReportResponse(TeldelixWebRequest<UserDataResponse> request)
		{
			RequestQueue.Flush();

			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();

			GetComponentInParent<CanvasGroup>().interactable = true;

			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			UserDataResponse response = request.response;

			if (response.error.err_numb == 1)
			{
				UserReport updatedReport = null;

				for (int i = 0; i < response.reports.Length; ++i)
				{
					updatedReport = response.reports[i];
					UserProfile.currentUser.UpdateReport(updatedReport);
				}

				PopulateScheduledReportsList();
				// Rebuilding recreates every row from the profile, so each row shows the values
				// just stored.
				SetSelectedReport(updatedReport.reportTypeID);
			}
			else
			{
				request.ShowError();
			}
		}

		private void OnClick_DeleteUserReport(UserReport userReport)
		{
			GetComponentInParent<CanvasGroup>().interactable = false;

			DeleteRequest request = new DeleteRequest(new[] { userReport.id });

			TeldelixWebRequest<JsonResponse> teldelixRequest =
				new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "deleteScheduledReport.php", request);

			// The UserReport is carried along so it is removed from the profile only after the
			// server confirms.
			StartCoroutine(OnDeleteReportResponse(teldelixRequest, userReport));
		}

		private IEnumerator OnDeleteReportResponse(TeldelixWebRequest<JsonResponse> request, UserReport userReport)
		{
			RequestQueue.Flush();

			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();

			GetComponentInParent<CanvasGroup>().interactable = true;

			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			if (request.response.error.err_numb == 1)
			{
				UserProfile.currentUser.RemoveReport(userReport);
				PopulateScheduledReportsList();
				// The deleted report may have been previewed, so the selection and preview are
				// reset.
				ClearSelectedReport();
			}
			else
			{
				request.ShowError();
			}
		}

		protected override void OnClose()
		{
			base.OnClose();
			// Any help panel opened from this tab is closed along with it.
			m_btnHelp.CloseHelp();
		}

		public void OnClick_ItemTab(Toggle tab)
		{
			ClearSelectedReport();

			// This must be set before repopulating, because OnSelect_Report reads it to decide how
			// to cast userData.
			m_CurrentTab = tab;

			if (m_RegularTab == tab)
			{
				PopulateReportsList();
			}
			else if (m_ScheduledTab == tab)
			{
				PopulateScheduledReportsList();
			}
		}

		// Desktop save as dialog.
		public void OnClick_PDF()
		{
			// The first filter is the dialog's default. The second lets the user switch formats,
			// and SaveAs chooses the generator from the extension actually picked.
			SaveAs(
				new ExtensionFilter("PDF ", "pdf"),
				new ExtensionFilter("CSV ", "csv"));
		}

		// Desktop save as dialog.
		public void OnClick_CSV()
		{
			SaveAs(
				new ExtensionFilter("CSV ", "csv"),
				new ExtensionFilter("PDF ", "pdf"));
		}

		private void SaveAs(params ExtensionFilter[] filters)
		{
			// The default name holds the current time down to seconds, so repeated exports get
			// distinct names.
			string filename = "report_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
			string docsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// The suggested folder is a subfolder of the personal documents folder and is created
			// if absent.
			string downloadPath = docsPath + Path.DirectorySeparatorChar + "Teldelix Reports";

			if (!Directory.Exists(downloadPath))
			{
				Directory.CreateDirectory(downloadPath);
			}

			// The chosen path is returned, and it is empty when the dialog is cancelled.
			string outputFilePath = FileBrowser.Instance.SaveFile(
				"Save report",
				downloadPath,
				filename,
				filters
			);

			// User cancelled out of the save dialog.
			if (string.IsNullOrEmpty(outputFilePath)) return;

			// Save as PDF
			if (outputFilePath.EndsWith(".pdf", true, CultureInfo.CurrentCulture))
			{
				// The extension check ignores case, so .PDF also matches; a path with any other
				// extension generates nothing.
				GeneratePDF(m_ReportType, outputFilePath);
			}
			// Save as CSV
			else if (outputFilePath.EndsWith(".csv", true, CultureInfo.CurrentCulture))
			{
				GenerateCSV(m_ReportType, outputFilePath);
			}
		}

		//Mobile share.
		private IEnumerator delayedShare(string filePath, string contentType)
		{
			while (!File.Exists(filePath))
			{
				yield return new WaitForSeconds(0.05f);
			}
			NativeShare.Share("share", filePath, "", "", contentType, true);
		}

		private void GeneratePDF(int reportType, string outputFilePath)
		{
			// The export rebuilds the report at the current time with the filter field's text
			// instead of reusing the rows on screen.
			Report report = ReportDefinitions.GetReport(
				reportType,
				DateTime.Now,
				ReportDetail.Partial,
				m_InputFilter.text);

			ReportGenerator.GeneratePDF(report, outputFilePath);
		}

		private void GenerateCSV(int reportType, string outputFilePath)
		{
			// CSV asks for full detail, whereas PDF and the preview use partial.
			Report report = ReportDefinitions.GetReport(
				reportType,
				DateTime.Now,
				ReportDetail.Full,
				m_InputFilter.text);

			ReportGenerator.GenerateCSV(report, outputFilePath);
		}
	}
}
