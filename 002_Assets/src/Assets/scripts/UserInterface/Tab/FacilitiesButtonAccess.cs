/*
 * Shows or hides a fixed set of tab buttons based on build feature flags and the user's permission
 * and tab-access flags. Each reference is toggled once in Awake, so later changes to
 * BuildConfig.current are not reflected.
 */
using Data.Config;
using Data.User;
using UnityEngine;

namespace UserInterface.Tab
{
	public sealed class FacilitiesButtonAccess : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_btnScreenshot;
		[SerializeField]
		private GameObject m_btnTruTow;
		[SerializeField]
		private GameObject m_btnCAD;
		[SerializeField]
		private GameObject m_btnCalendar;
		[SerializeField]
		private GameObject m_btnTruView;
		[SerializeField]
		private GameObject m_btnFacilityHUD;
		[SerializeField]
		private GameObject m_btnStatusLegend;
		[SerializeField]
		private GameObject m_SortButtons;
		[SerializeField]
		private GameObject m_btnFleet;
		[SerializeField]
		private GameObject m_btnStatus;
		/// <summary>
		/// Each field must be assigned in the Inspector; a null one makes Awake throw, leaving the
		/// buttons after it in their scene default state.
		/// </summary>
		private void Awake()
		{
			m_btnScreenshot.SetActive(BuildConfig.current.screenshotsEnabled);
			m_btnTruTow.SetActive(BuildConfig.current.userAccess.HasFlag(UserPermission.TruTow));
			m_btnCAD.SetActive(BuildConfig.current.userAccess.HasFlag(UserPermission.CAD));
			m_btnCalendar.SetActive(BuildConfig.current.userAccess.HasFlag(UserPermission.Hangar4caster));
			// TruView needs both its permission and a non-mobile platform, so a permitted user on
			// a phone still sees no button.
			m_btnTruView.SetActive(BuildConfig.current.userAccess.HasFlag(UserPermission.TruView) && !Application.isMobilePlatform);
			m_btnFacilityHUD.SetActive(BuildConfig.current.facilityHUDEnabled);
			m_btnStatusLegend.SetActive(BuildConfig.current.statusCategoriesEnabled);
			m_SortButtons.SetActive(BuildConfig.current.entitySortingEnabled);
			m_btnFleet.SetActive(BuildConfig.current.tabAccess.HasFlag(TabPermission.Fleet));
			// Shares statusCategoriesEnabled with the legend, so both buttons appear or vanish
			// together.
			m_btnStatus.SetActive(BuildConfig.current.statusCategoriesEnabled);
		}
	}
}
