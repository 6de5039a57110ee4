/*
 * Backs one row of the scheduled-reports list. Initialize copies a UserReport's time and output
 * type into the input field and toggles, and RefreshUI enables Save only when those controls
 * differ from the stored report. The Save and Delete clicks hand the report to callbacks supplied
 * by the owner. Save first writes the edited values back into the same UserReport object, so the
 * owner receives the modified instance.
 */
using Data.Json;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Tab
{
	public class ListBoxItem_UserReport : MonoBehaviour
	{
		// Components
		[SerializeField] private InputField m_InputTime = null;
		[SerializeField] private Toggle m_ToggleCSV = null;
		[SerializeField] private Toggle m_TogglePDF = null;
		[SerializeField] private Button m_btnSave = null;
		[SerializeField] private Button m_btnDelete = null;

		// Callbacks
		public delegate void OnReportCallback(UserReport userReport);

		// Runtime vars
		private UserReport m_UserReport;
		private OnReportCallback m_OnSaveReportCB = null;
		private OnReportCallback m_OnDeleteReportCB = null;

		public void Initialize(
			UserReport userReport,
			OnReportCallback saveCB,
			OnReportCallback deleteCB)
		{
			// Populate UI
			m_UserReport = userReport;
			m_OnSaveReportCB = saveCB;
			m_OnDeleteReportCB = deleteCB;
			m_InputTime.text = userReport.scheduledTime;
			// All toggles in the group are switched off first, so the two assignments below set
			// the output type from scratch.
			m_ToggleCSV.group.SetAllTogglesOff();
			m_ToggleCSV.isOn = (userReport.outputTypeID == UserReport.OutputType.CSV);
			m_TogglePDF.isOn = (userReport.outputTypeID == UserReport.OutputType.PDF);
			m_btnSave.interactable = false;
			// Delete is offered only for a report with a non-zero id, since id 0 marks a report
			// that the server has not yet stored.
			m_btnDelete.interactable = userReport.id != 0;
		}

		public void RefreshUI()
		{
			bool changed = false;
			// Only the CSV toggle is read, so CSV off counts as PDF chosen.
			if (m_UserReport.outputTypeID == UserReport.OutputType.CSV && !m_ToggleCSV.isOn) changed = true;
			else if (m_UserReport.outputTypeID == UserReport.OutputType.PDF && m_ToggleCSV.isOn) changed = true;
			else if (m_UserReport.scheduledTime != m_InputTime.text) changed = true;

			m_btnSave.interactable = changed;
		}

		public void OnClick_Save()
		{
			m_UserReport.outputTypeID = (m_ToggleCSV.isOn) ? UserReport.OutputType.CSV : UserReport.OutputType.PDF;
			m_UserReport.scheduledTime = m_InputTime.text;

			m_OnSaveReportCB?.Invoke(m_UserReport);
		}

		public void OnClick_Delete()
		{
			m_OnDeleteReportCB?.Invoke(m_UserReport);
		}
	}
}
