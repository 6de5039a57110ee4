/*
 * Runs a reports screen. A left list box holds either the report types or the current user's
 * scheduled reports, switched by a two-segment control. Selecting an item builds a report through
 * ReportDefinitions and draws it as rows of text cells in a second list box, with a separate
 * header container. Scheduled reports are added, updated and deleted through web requests that run
 * as coroutines after the request queue empties; the parent CanvasGroup is disabled while each
 * request is pending. The export buttons write the selected report to PDF or CSV. m_ReportType
 * holds the selected type and is shared by selection, filtering and export; it is -1 when nothing
 * is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Crosstales.FB;                // <-- using crosstales file browser

using Data.Json;
using Data.Reports;
using Data.User;
using UserInterface.Dialogs;
using UserInterface;
using UserInterface.Generic;


namespace UserInterface.Tab
{
    public class ReportsTab : MonoBehaviour
    {
        [Header("Prefabs")]
        [SerializeField] private GameObject     m_PrefabReportTypeItem      = null;
        /// <summary>
        /// Instances of this prefab carry a ListBoxItem_UserReport that takes the save and delete
        /// callbacks.
        /// </summary>
        [SerializeField] private GameObject     m_PrefabUserReportItem      = null;
        /// <summary>
        /// ShowReport destroys this container's children before each render, so only one header row
        /// is shown.
        /// </summary>
        [SerializeField] private Transform      m_ReportHeaderContainer     = null;
        /// <summary>
        /// Instantiated once for every cell that CreateReportRow builds.
        /// </summary>
        [SerializeField] private GameObject     m_PrefabReportHeaderText    = null;

        [Header("Components")]
        [SerializeField] private ListBox        m_ListBoxReportTypes        = null;
        [SerializeField] private ListBox        m_ListBoxReport             = null;
        /// <summary>
        /// When EnabledToggle returns true, the left list holds report types with int userData;
        /// otherwise it holds UserReport entries.
        /// </summary>
        [SerializeField] private TwoSegmentController _regularScheduled2Segment = null;
        [SerializeField] private InputField     m_InputFilter               = null;
        [SerializeField] private Button         m_btnExportPDF              = null;
        [SerializeField] private Button         m_btnExportCSV              = null;

        /// <summary>
        /// Rows alternate between colour pairs: report-type items by index parity, and report rows
        /// by row index within each table.
        /// </summary>
        [Header("Color")]
        [SerializeField] private Color          m_ListBoxItemBackgroundColor            = new Color(0.972549019607843f, 0.8901960784313726f, 0.8980392156862745f);
        [SerializeField] private Color          m_ListBoxItemBackgroundColorAlt         = new Color(0.19607843137254902f, 0.23529411764705882f, 0.3137254901960784f);
        [SerializeField] private Color          m_ListBoxReportTextColorAlt             = new Color(0.8235294117647058f, 0.8235294117647058f, 0.8235294117647058f);
        [SerializeField] private Color          m_ListBoxReportTextColorSub             = new Color(0.9411764705882353f, 0.9411764705882353f, 0.9411764705882353f);
        [SerializeField] private Color          m_ReportRowAlternateBackgroundColor     = Color.white;


        Toggle      m_CurrentTab;
        /// <summary>
        /// Set to -1 by ClearSelectedReport; SetSelectedReport matches list items against it to
        /// restore the previous selection.
        /// </summary>
        int         m_ReportType;
        /// <summary>
        /// Holds the upper-cased filter last applied to a log report.
        /// </summary>
        string      m_ReportFilter;


        /// <summary>
        /// Deactivating the object does not stop this method, so the selection handler is still
        /// hooked and InitialLoad still runs.
        /// </summary>
        void Awake()
        {
            if(UserProfile.currentUser.HasTabAccess(TabPermission.Reports) == false)
                gameObject.SetActive(false);

            m_ListBoxReportTypes.onSelectedItemCB += OnSelect_Report;
            InitialLoad();
        }


        public void InitialLoad()
        {
            m_ListBoxReportTypes.Clear();
            ClearSelectedReport();

            // The list is filled now and filled again when the profile fetch completes, which also
            // re-enables the parent CanvasGroup.
            UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.All);
            PopulateReportsList();
        }


        public void Open()
        {
            m_ListBoxReportTypes.Clear();
            ClearSelectedReport();
            // Returns to segment 0 without firing its notification, so OnClick_RegularScheduled
            // does not run and the list is rebuilt here.
            _regularScheduled2Segment.SetToggleWithoutNotify(0);
            PopulateReportsList();
        }


        void OnFetchProfileComplete()
        {
            GetComponentInParent<CanvasGroup>().interactable = true;
            PopulateReportsList();
        }


        void PopulateReportsList()
        {
            m_ListBoxReportTypes.Clear();
            int index = 0;

            foreach(var reportType in ReportDefinitions.GetReportTypes())
                m_ListBoxReportTypes.AddItem(CreateReportTypeItem(reportType.label, reportType.subLabel, reportType.id, index++));
        }


        /// <summary>
        /// userData holds the int type ID that OnSelect_Report unboxes. Colours alternate: index 0
        /// gets the Alt text colour on the main background, and index 1 gets the Sub text colour on
        /// the Alt background.
        /// </summary>
        private ListBoxItem CreateReportTypeItem(string label, string subLabel, int reportType, int itemIndex)
        {
            var listBoxItem = ListBoxItem.Create(m_PrefabReportTypeItem, label, subLabel, null);

            if(itemIndex % 2 == 0)    listBoxItem.SetColor(m_ListBoxReportTextColorAlt, m_ListBoxItemBackgroundColor);
            else                        listBoxItem.SetColor(m_ListBoxReportTextColorSub, m_ListBoxItemBackgroundColorAlt);

            listBoxItem.userData = reportType;
            // The inner button schedules this type, separate from the list-box selection that
            // previews it; the lambda captures the parameter, so each item schedules its own type.
            listBoxItem.GetComponentInChildren<Button>().onClick.AddListener( delegate { ScheduleReport(reportType); } );

            return listBoxItem;
        }


        private void ClearSelectedReport()
        {
            m_ReportType = -1;
            m_btnExportPDF.interactable = m_btnExportCSV.interactable = false;
            m_InputFilter.text = "";
            m_ListBoxReport.Clear();
        }


        /// <summary>
        /// The cast must match what the current segment put in userData: an int for report types, a
        /// UserReport for scheduled entries.
        /// </summary>
        void OnSelect_Report(ListBoxItem item)
        {
            if(_regularScheduled2Segment.EnabledToggle() == true)
            {
                Debug.Log("REGULAR ENABLED");

                var reportType = (int)item.userData;
                SetSelectedReport(reportType);
            }
            else
            {
                Debug.Log("SCHEDULE ENABLED");

                var userReport = (UserReport)item.userData;
                SetSelectedReport(userReport.reportTypeID);
            }
        }


        private void SetSelectedReport(int reportType)
        {
            // On refusal, the item whose type equals the previous m_ReportType is toggled back on;
            // the pattern match handles both kinds of userData. With m_ReportType at -1, no item
            // matches.
            if(CanUseReport(reportType) == false)
            {
                foreach(var item in m_ListBoxReportTypes.GetItems())
                {
                    if((item.userData is UserReport userReport ? userReport.reportTypeID : (int)item.userData) == m_ReportType)
                        item.GetComponent<Toggle>().isOn = true;
                }

                return;
            }

            // This resets m_ReportType and the filter text, so it must run before the new type is
            // stored.
            ClearSelectedReport();

            m_ReportType = reportType;
            m_btnExportPDF.interactable = m_btnExportCSV.interactable = true;
            // The filter box is shown only for the two log report types, with a date sample as
            // placeholder for the historical one and "Tail" for the other.
            m_InputFilter.gameObject.SetActive(reportType == (int)ReportType.LogReport || reportType == (int)ReportType.LogReportHistorical);
            m_InputFilter.placeholder.GetComponent<Text>().text = (reportType == (int)ReportType.LogReportHistorical ? "2020-12-31" : "Tail");

            // The preview uses Partial detail and no filter.
            var report = ReportDefinitions.GetReport(m_ReportType, DateTime.Now, ReportDetail.Partial, "");
            ShowReport(m_ReportType, report);
        }


        /// <summary>
        /// Only PatrolDetail is gated; it needs the TowLog permission, and refusal shows a dialog.
        /// </summary>
        private bool CanUseReport(int reportTypeID)
        {
            if(reportTypeID == (int)ReportType.PatrolDetail && UserProfile.currentUser.HasPermission(UserPermission.TowLog) == false)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include Tow Log reports.");
                return false;
            }

            return true;
        }


        public void OnChanged_Filter(string filter)
        {
            filter = filter.ToUpper();
            // The text is written back without notify so this handler is not re-entered by its own
            // change.
            m_InputFilter.SetTextWithoutNotify(filter);
            
            // Only log reports are re-queried; for other types the filter text is ignored.
            if( m_ReportType == (int)ReportType.LogReport ||
                m_ReportType == (int)ReportType.LogReportHistorical)
            {
                m_ReportFilter = filter;
                m_ListBoxReport.Clear();

                var report = ReportDefinitions.GetReport(m_ReportType, DateTime.Now, ReportDetail.Partial, filter);
                ShowReport(m_ReportType, report);
            }
        }


        /// <summary>
        /// Draws three layouts: one table, several tables, or none. Callers clear m_ListBoxReport
        /// first; only the header container is emptied here.
        /// </summary>
        private void ShowReport(int reportType, Report report)
        {
            foreach(Transform child in m_ReportHeaderContainer)
                GameObject.Destroy(child.gameObject);

            if( report.tables.Count == 1)
            {
                var table = report.tables[0];
                Debug.Log(string.Format("table rows: {0}", table.rows.Count()));
                Debug.Log("column1: " + table.columnLabels[0]);

                // table column headers
                CreateReportRow(table.columnLabels, table.cellWidths, table.cellAlignments, 38, true, m_ReportHeaderContainer);

                // table rows
                for (int i = 0; i < table.rows.Count; i++)
                {
                    var item = CreateReportRow(table.rows[i].labels, table.cellWidths, table.cellAlignments, 28, true, null, table.rowHeight);
                    // Even rows use m_ReportRowAlternateBackgroundColor and odd rows the Alt
                    // background.
                    item.gameObject.AddComponent<Image>().color = (i % 2 == 0 ? m_ReportRowAlternateBackgroundColor : m_ListBoxItemBackgroundColorAlt);

                    m_ListBoxReport.AddItem(item);
                }
            }
            else if(report.tables.Count > 1)
            {
                var firstTable = report.tables[0];
                Debug.Log(string.Format("firstTable rows: {0}", firstTable.rows.Count()));

                // table column headers
                CreateReportRow(firstTable.columnLabels, firstTable.cellWidths, firstTable.cellAlignments, 38, true, m_ReportHeaderContainer);

                for (int x = 0; x < report.tables.Count; x++)
                {
                    var table = report.tables[x];

                    if(!string.IsNullOrEmpty(table.headerLabel))
                    {
                        Debug.Log("here 1");
                        // add header to table
                        var sectionHeader = CreateReportRow(new string[1] { table.headerLabel }, new float[1] { 1f }, new TextAnchor[1] { TextAnchor.MiddleCenter }, 42, false, null, 90f);
                        sectionHeader.gameObject.AddComponent<Image>().color = new Color32(60, 100, 150, 255);

                        m_ListBoxReport.AddItem(sectionHeader);
                    }

                    // x > 0 skips the first table, whose columns are already in the fixed header.
                    if(table.showColumns == true && x > 0)
                    {
                        Debug.Log("here 2");
                        var sectionColumns = CreateReportRow(table.columnLabels, table.cellWidths, table.cellAlignments, 32, true);
                        sectionColumns.gameObject.AddComponent<Image>().color = new Color32(78, 89, 111, 255);

                        m_ListBoxReport.AddItem(sectionColumns);
                    }

                    // table rows
                    for (int i = 0; i < table.rows.Count; i++)
                    {
                        var item = CreateReportRow(table.rows[i].labels, table.cellWidths, table.cellAlignments, 28, true, null, table.rowHeight);
                        item.gameObject.AddComponent<Image>().color = (i % 2 == 0 ? m_ReportRowAlternateBackgroundColor : m_ListBoxItemBackgroundColor);

                        m_ListBoxReport.AddItem(item);
                    }
                }
            }
            else
            {
                var noRecords = string.Format("No data available for this report.");
                // With no tables, a single full-width message row is shown instead.
                var item = CreateReportRow(new string[1] { noRecords }, new float[1] { 1f }, new TextAnchor[1] { TextAnchor.MiddleCenter }, 42, false, null, 90f);
                item.gameObject.AddComponent<Image>().color = new Color32(33, 37, 47, 255);

                m_ListBoxReport.AddItem(item);
            }
        }


        /// <summary>
        /// Widths are fractions of the row laid end to end as anchors: {0.25, 0.75} puts cell 0
        /// from 0 to 0.25 and cell 1 from 0.25 to 1.0, each inset 10 units on both sides. labels
        /// and widths must be the same length, and alignments needs at least as many entries.
        /// </summary>
        private ListBoxItem CreateReportRow(string[] labels, float[] widths, TextAnchor[] alignments, int fontSize, bool bestFit, Transform parent = null, float rowHeight = 60)
        {
            if( widths.Length != labels.Length)
                throw new System.ArgumentException("widths.Length != labels.Length");

            GameObject container = new GameObject("TableRowContainer");
            RectTransform containerRect = container.AddComponent<RectTransform>();
            // With a null parent the row stays at the scene root until the caller adds it to a
            // list box.
            containerRect.SetParent(parent);
            // The row stretches across the parent's width at its vertical middle, rowHeight tall.
            containerRect.anchorMin = new Vector2(0.0f, 0.5f);
            containerRect.anchorMax = new Vector2(1.0f, 0.5f);
            containerRect.anchoredPosition = Vector2.zero;
            containerRect.sizeDelta = new Vector2(0.0f, rowHeight);
            containerRect.localScale = Vector3.one;

            float x = 0.0f;
            var padding = 10.0f;
            for(int i = 0; i < labels.Length; i++)
            {
                GameObject cell = GameObject.Instantiate(m_PrefabReportHeaderText);
                RectTransform rect = cell.GetComponent<RectTransform>();
                Text label = cell.GetComponent<Text>();
                label.text = labels[i];
                label.fontSize = fontSize;
                label.resizeTextMaxSize = fontSize;
                label.resizeTextForBestFit = bestFit;
                label.alignment = alignments[i];
                
                rect.SetParent(container.transform);
                rect.localScale = Vector3.one;

                var xMin = x;
                x += widths[i];

                rect.anchorMin = new Vector2(xMin, 0.5f);
                rect.anchorMax = new Vector2(x, 0.5f);
                rect.anchoredPosition = new Vector2(0.0f, 0.0f);
                rect.sizeDelta = new Vector2(0.0f, rowHeight);

                rect.offsetMin = new Vector2(padding, rect.offsetMin.y);
                rect.offsetMax = new Vector2(-padding, rect.offsetMax.y);
            }

            // The ListBoxItem is added last and returned so the caller can add the row to a list
            // box.
            return container.AddComponent<ListBoxItem>();
        }


        #region Scheduling

        /// <summary>
        /// Rebuilds the left list from the current user's userReports in stored order, labelling
        /// each by its report type.
        /// </summary>
        private void PopulateScheduledReportsList()
        {
            m_ListBoxReportTypes.Clear();

            for(int i = 0; i < UserProfile.currentUser.userReports.Count; ++i)
            {
                var report = UserProfile.currentUser.userReports[i];

                var listBoxItem = CreateScheduledReportItem(ReportDefinitions.GetReportTypeByID(report.reportTypeID).label, ReportDefinitions.GetReportTypeByID(report.reportTypeID).subLabel, report, i);
                m_ListBoxReportTypes.AddItem(listBoxItem);
            }
        }


        private ListBoxItem CreateScheduledReportItem(string label, string subLabel, UserReport userReport, int itemIndex)
        {
            var listBoxItem = ListBoxItem.Create(m_PrefabUserReportItem, label, subLabel, null);

            // All scheduled items share one colour pair.
            listBoxItem.SetColor(m_ListBoxReportTextColorAlt, m_ListBoxItemBackgroundColor);
            listBoxItem.userData = userReport;

            var userReportItem = listBoxItem.GetComponent<ListBoxItem_UserReport>();
            userReportItem.Initialize(userReport, OnClick_SaveUserReport, OnClick_DeleteUserReport);

            return listBoxItem;
        }


        /// <summary>
        /// Adds an unsaved draft UserReport of this type as the last item of the rebuilt scheduled
        /// list, switches the segment to scheduled without notify, re-enables the regular segment's
        /// toggle, and selects the draft. The draft is not stored in the profile until the server
        /// confirms a save.
        /// </summary>
        private void ScheduleReport(int reportTypeID)
        {
            if(CanUseReport(reportTypeID) == false)
                return;

            PopulateScheduledReportsList();

            var userReport = new UserReport();
            userReport.reportTypeID = reportTypeID;
            var listBoxItem = CreateScheduledReportItem(ReportDefinitions.GetReportTypeByID(reportTypeID).label, ReportDefinitions.GetReportTypeByID(reportTypeID).subLabel, userReport, m_ListBoxReportTypes.count);
            m_ListBoxReportTypes.AddItem(listBoxItem);

            _regularScheduled2Segment.SetToggleWithoutNotify(1);
            _regularScheduled2Segment._toggles[0].interactable = true;
            m_ListBoxReportTypes.selectedIndex = (m_ListBoxReportTypes.count - 1);
        }


        private void OnClick_SaveUserReport(UserReport userReport)
        {
            DateTime time;
            // The time must be exactly four digits in 24-hour form: "0930" parses, while "930" or
            // "9:30" shows the error dialog.
            if(DateTime.TryParseExact(userReport.scheduledTime, "HHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time) == false)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "Invalid time specified.");
                return;
            }

            // Input stays blocked until the response coroutine re-enables it.
            GetComponentInParent<CanvasGroup>().interactable = false;

            var request       = new ModifyUserReportRequest(new UserReport[]{ userReport });
            
            // An id of 0 means the server has not stored this report yet.
            if(userReport.id == 0)  // add new report
            {
                var addReportRequest = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "addScheduledReport.php", request);
                StartCoroutine(OnAddReportResponse(addReportRequest));
            }
            else                    // update existing report
            {
                var updateReportRequest = new TeldelixWebRequest<UserDataResponse>(WebConfig.webHostAPI + "updateScheduledReport.php", request);
                StartCoroutine(OnUpdateReportResponse(updateReportRequest));
            }
        }


        /// <summary>
        /// Flushes the request queue and waits until it is empty before sending, so this request
        /// follows any pending ones. Input is re-enabled before the result is checked, so it comes
        /// back on success and on failure. An err_numb of 1 is taken as success: each returned
        /// report is added to the profile, the list is rebuilt, the last item is selected, and the
        /// last returned report's type is previewed.
        /// </summary>
        private IEnumerator OnAddReportResponse(TeldelixWebRequest<UserDataResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            yield return request.SendWebRequest();
            GetComponentInParent<CanvasGroup>().interactable = true;

            // A transport error logs the user out, and no error dialog is shown.
            if(request.isError)
            {
                request.LogOut();
                yield break;
            }

            var response = request.response;

            if(response.error.err_numb == 1)
            {
                UserReport report = null;

                for(int i = 0; i < response.reports.Length; ++i)
                {
                    report = response.reports[i];
                    UserProfile.currentUser.AddReport(report);
                }

                PopulateScheduledReportsList();

                m_ListBoxReportTypes.selectedIndex = (m_ListBoxReportTypes.count - 1);
                SetSelectedReport(report.reportTypeID);
            }
            else
            {
                request.ShowError();
            }
        }


        /// <summary>
        /// Works like OnAddReportResponse, except that returned reports replace profile entries and
        /// the segment is set to scheduled without notify, with no index selected.
        /// </summary>
        private IEnumerator OnUpdateReportResponse(TeldelixWebRequest<UserDataResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            yield return request.SendWebRequest();
            GetComponentInParent<CanvasGroup>().interactable = true;

            if(request.isError)
            {
                request.LogOut();
                yield break;
            }

            var response = request.response;

            if(response.error.err_numb == 1)
            {
                UserReport report = null;

                for(int i = 0; i < response.reports.Length; ++i)
                {
                    report = response.reports[i];
                    UserProfile.currentUser.UpdateReport(report);
                }

                PopulateScheduledReportsList();

                _regularScheduled2Segment.SetToggleWithoutNotify(1);
                SetSelectedReport(report.reportTypeID);
            }
            else
            {
                request.ShowError();
            }
        }


        /// <summary>
        /// The profile entry is removed only after the server confirms the deletion by ID.
        /// </summary>
        private void OnClick_DeleteUserReport(UserReport userReport)
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            var request       = new DeleteRequest(new uint[]{ userReport.id });
            var requestServer = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "deleteScheduledReport.php", request);
            StartCoroutine(OnDeleteReportResponse(requestServer, userReport));
        }


        private IEnumerator OnDeleteReportResponse(TeldelixWebRequest<JsonResponse> request, UserReport userReport)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            yield return request.SendWebRequest();
            GetComponentInParent<CanvasGroup>().interactable = true;

            if(request.isError)
            {
                request.LogOut();
                yield break;
            }

            if(request.response.error.err_numb == 1)
            {
                UserProfile.currentUser.RemoveReport(userReport);
                PopulateScheduledReportsList();
                // The preview is cleared because it may show the deleted report.
                ClearSelectedReport();
            }
            else
            {
                request.ShowError();
            }
        }
        #endregion


        #region Callbacks

        void OnClose()
        {

        }


        /// <summary>
        /// Switching item tabs drops the preview and reloads the report types.
        /// </summary>
        public void OnClick_ItemTab(Toggle tab)
        {
            ClearSelectedReport();
            m_CurrentTab = tab;
            PopulateReportsList();
        }


        public void OnClick_PDF()
        {
            // The clicked button's format is listed first, and the other format stays available in
            // the dialog.
            SaveAs(new ExtensionFilter("PDF ", "pdf"),
                   new ExtensionFilter("CSV ", "csv"));
        }


        public void OnClick_CSV()
        {
            SaveAs(new ExtensionFilter("CSV ", "csv"),
                   new ExtensionFilter("PDF ", "pdf"));
        }


        /// <summary>
        /// Suggests a name from the current time in the pattern report_yyyy-MM-dd_HH-mm-ss, inside
        /// a folder under Documents that is created if it is missing. An empty or null path means
        /// the user cancelled. The extension is matched case-insensitively; any other extension
        /// writes nothing.
        /// </summary>
        void SaveAs(params ExtensionFilter[] filters)
        {
            var fileName = "report_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            var documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            var appPath = documentsPath + Path.DirectorySeparatorChar + "Teldelix Reports";
            if(!Directory.Exists(appPath))
                Directory.CreateDirectory(appPath);

            var filePath = FileBrowser.Instance.SaveFile("Save report", appPath, fileName, filters);
            if(string.IsNullOrEmpty(filePath))
                return;

            if(filePath.EndsWith(".pdf", true, CultureInfo.CurrentCulture))
                GeneratePDF(m_ReportType, filePath);
            else if(filePath.EndsWith(".csv", true, CultureInfo.CurrentCulture))
                GenerateCSV(m_ReportType, filePath);
        }


        /// <summary>
        /// The segment notification rebuilds the list from the chosen source; the preview is not
        /// cleared here.
        /// </summary>
        public void OnClick_RegularScheduled()
        {
            m_ListBoxReportTypes.Clear();

            if(_regularScheduled2Segment.EnabledToggle())
                PopulateReportsList();
            else
                PopulateScheduledReportsList();
        }
        #endregion


        /// <summary>
        /// Polls every 0.05 s until the file exists, then opens the platform share dialog for it.
        /// </summary>
        IEnumerator delayedShare(string filePath, string contentType)
        {
            while(File.Exists(filePath) == false)
                yield return new WaitForSeconds(0.05f);

            NativeShare.Share("share", filePath, "", "", contentType, true, "");
        }


        /// <summary>
        /// PDF export uses Partial detail and CSV export uses Full; both use the current time and
        /// the filter box's text.
        /// </summary>
        private void GeneratePDF(int reportType, string outputFilePath)
        {
            var report = ReportDefinitions.GetReport(reportType, DateTime.Now, ReportDetail.Partial, m_InputFilter.text);
            ReportGenerator.GeneratePDF(report, outputFilePath);
        }


        private void GenerateCSV(int reportType, string outputFilePath)
        {
            var report = ReportDefinitions.GetReport(reportType, DateTime.Now, ReportDetail.Full, m_InputFilter.text);
            ReportGenerator.GenerateCSV(report, outputFilePath);
        }
    }
}
