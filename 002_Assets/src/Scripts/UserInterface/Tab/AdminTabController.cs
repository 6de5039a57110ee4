/*
 * An admin panel tab that loads all users from the server when opened, lists them, and shows the
 * selected user's permission toggles, aliases and a password form across several tab containers.
 * Opening clears the lists, disables the parent CanvasGroup and starts WaitForAdminData. On
 * success it fills the user list and selects index 0, which drives OnSelect_User to fill every
 * sub-view. Permission toggles change one bit in m_CurrentUser and then send all three masks.
 * Alias and password edits go through coroutines that flush RequestQueue, block input until the
 * reply, and apply the local change only when err_numb is 1.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using UserInterface.Dialogs;

namespace UserInterface.Tab
{
	public class AdminTabController : TabController
	{
		/// <summary>
		/// m_ToggleTabs and m_TabContainers are paired by index in OnClick_CategoryTab, so their
		/// order must match. m_ToggleTabs[0] must belong to a ToggleGroup because OnOpen uses its
		/// group.
		/// </summary>
		[Header("All Tabs")]
		[SerializeField] private Toggle[] m_ToggleTabs;
		[SerializeField] private GameObject[] m_TabContainers;
		[SerializeField] private ListBox m_ListBoxUsers;
		[SerializeField] private GameObject m_PrefabUserItem;
		[SerializeField] private VerticalLayoutGroup m_PermissionsContainer;


		/// <summary>
		/// Toggle index i in each of these arrays stands for bit 1 &lt;&lt; i of the matching mask.
		/// For example, index 2 maps to value 4. SetAdminPermissions indexes m_ToggleStufe[3], so
		/// that array needs at least four entries.
		/// </summary>
		[Header("Permissions Tab")]
		[SerializeField] private Toggle[] m_ToggleStufe;
		[SerializeField] private Toggle[] m_ToggleTabAccess;
		[SerializeField] private Toggle[] m_ToggleWriteAccess;


		[Header("Aliases Tab")]
		[SerializeField] private ListBox m_ListBoxAliases;
		[SerializeField] private GameObject m_PrefabAliasItem;
		[SerializeField] private Text m_txtAliasCount;


		[Header("Passwords Tab")]
		[SerializeField] private InputField m_InputNewPassword;
		[SerializeField] private InputField m_InputConfirmPassword;
		[SerializeField] private Button m_BtnSubmitPassword;
		[SerializeField] private Toggle m_ToggleShowPassword;


		private Data.Json.AdminDataResponse m_AdminData;
		private Data.Json.AdminDataResponse.User m_CurrentUser;


		/// <summary>
		/// Once a user has this many aliases, CreateEmptyAliasItem offers no blank row for adding
		/// another.
		/// </summary>
		private const int MaxAliases = 10;


		/// <summary>
		/// If the current user lacks Admin, the object is deactivated, but the rest of this setup
		/// still runs in this call.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (!Data.User.UserProfile.currentUser.HasPermission(Data.User.UserPermission.Admin))
			{
				gameObject.SetActive(false);
			}

			m_ListBoxUsers.onSelectedItemCB += OnSelect_User;
			m_InputNewPassword.onValidateInput = OnValidateInput;
			m_InputConfirmPassword.onValidateInput = OnValidateInput;

			// Each listener captures its own toggle, and the handler finds that toggle's index by
			// reference comparison.
			foreach (var toggle in m_ToggleStufe)
			{
				toggle.onValueChanged.AddListener(delegate { OnToggle_Stufe(toggle); });
			}

			foreach (var toggle in m_ToggleTabAccess)
			{
				toggle.onValueChanged.AddListener(delegate { OnToggle_TabAccess(toggle); });
			}

			foreach (var toggle in m_ToggleWriteAccess)
			{
				toggle.onValueChanged.AddListener(delegate { OnToggle_WriteAccess(toggle); });
			}

			// The template items sit inside their list in the scene. Moving them up one level and
			// hiding them keeps them out of the list, while ListBoxItem.Create still clones from
			// them.
			m_PrefabUserItem.transform.SetParent(m_PrefabUserItem.transform.parent.parent);
			m_PrefabAliasItem.transform.SetParent(m_PrefabAliasItem.transform.parent.parent);

			m_PrefabUserItem.SetActive(false);
			m_PrefabAliasItem.SetActive(false);
		}


		/// <summary>
		/// Every open rebuilds the panel from scratch. SetAllTogglesOff(false) turns the tab
		/// toggles off without firing their callbacks.
		/// </summary>
		protected override void OnOpen()
		{
			base.OnOpen();

			m_ListBoxUsers.Clear();
			m_ListBoxAliases.Clear();

			foreach (var tabGO in m_TabContainers)
			{
				tabGO.SetActive(false);
			}
			m_ToggleTabs[0].group.SetAllTogglesOff(false);

			// Only WaitForAdminData turns input back on, and only after the request itself
			// succeeds.
			GetComponentInParent<CanvasGroup>().interactable = false;

			var request = new Data.Json.JsonRequest();
			var adminDataRequest = new TeldelixWebRequest<Data.Json.AdminDataResponse>(WebConfig.webHostAPI + "admin/getAdminData.php", request);
			StartCoroutine(WaitForAdminData(adminDataRequest));
		}


		/// <summary>
		/// On a transport error it calls LogOut and leaves the panel non-interactable. On a server
		/// error, meaning err_numb is not 1, it re-enables input and shows the error, but the lists
		/// stay empty.
		/// </summary>
		private IEnumerator WaitForAdminData(TeldelixWebRequest<Data.Json.AdminDataResponse> request)
		{
			yield return request.SendWebRequest();

			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			GetComponentInParent<CanvasGroup>().interactable = true;
			var response = request.response;
			if (response.error.err_numb == 1)
			{
				m_ToggleTabs[0].isOn = true;
				m_AdminData = response;
				PopulateUserList();

				// Selecting index 0 is what feeds OnSelect_User, the only place m_CurrentUser gets
				// set.
				m_ListBoxUsers.selectedIndex = 0;
			}
			else
			{
				request.ShowError();
				yield break;
			}
		}


		private void PopulateUserList()
		{
			m_ListBoxUsers.Clear();

			foreach (var user in m_AdminData.users)
			{
				var item = ListBoxItem.Create(m_PrefabUserItem, user.userName);
				item.userData = user;
				m_ListBoxUsers.AddItem(item);
			}
		}


		/// <summary>
		/// SetAdminPermissions must run before the Populate methods. SetAdminToggleData can only
		/// lower interactable, so the base state has to be in place first.
		/// </summary>
		private void OnSelect_User(ListBoxItem item)
		{
			m_CurrentUser = (Data.Json.AdminDataResponse.User)item.userData;

			SetAdminPermissions();
			PopulateStufe();
			PopulateTabAccess();
			PopulateWriteAccess();

			PopulateAliasList();
			ClearPasswordFields();
		}


		/// <summary>
		/// When the selected user is the acting admin, every toggle is locked. Otherwise a toggle
		/// is enabled only if the acting admin holds that same bit. For example, index 1 needs the
		/// admin to have bit 2.
		/// </summary>
		private void SetAdminPermissions()
		{
			if (m_CurrentUser.id == Data.User.UserProfile.currentUser.userID)
			{
				// With great power, comes great responsibility
				for (int i = 0; i < m_ToggleStufe.Length; ++i)
				{
					m_ToggleStufe[i].interactable = false;
				}

				for (int i = 0; i < m_ToggleTabAccess.Length; ++i)
				{
					m_ToggleTabAccess[i].interactable = false;
				}

				for (int i = 0; i < m_ToggleWriteAccess.Length; ++i)
				{
					m_ToggleWriteAccess[i].interactable = false;
				}
			}
			else
			{
				for (int i = 0; i < m_ToggleStufe.Length; ++i)
				{
					m_ToggleStufe[i].interactable = Data.User.UserProfile.currentUser.HasPermission((Data.User.UserPermission)(1 << i));
				}

				for (int i = 0; i < m_ToggleTabAccess.Length; ++i)
				{
					m_ToggleTabAccess[i].interactable = Data.User.UserProfile.currentUser.HasTabAccess((Data.User.TabPermission)(1 << i));
				}

				for (int i = 0; i < m_ToggleWriteAccess.Length; ++i)
				{
					m_ToggleWriteAccess[i].interactable = Data.User.UserProfile.currentUser.HasWriteAccess((Data.User.WritePermission)(1 << i));
				}

				// Permissions are written to JSON, so thoroughly preventing abuse server-side
				// would require a lot of work. Unless we decide otherwise, forbid users from
				// granting other users Admin access to prevent abuse.
				m_ToggleStufe[3].interactable = false;
			}
		}


		/// <summary>
		/// SetIsOnWithoutNotify loads the state without firing OnToggle_Stufe, so selecting a user
		/// never resends permissions. The same holds for the two methods below.
		/// </summary>
		private void PopulateStufe()
		{
			for (int i = 0; i < m_ToggleStufe.Length; ++i)
			{
				m_ToggleStufe[i].SetIsOnWithoutNotify(m_CurrentUser.HasPermission(((Data.User.UserPermission)(1 << i))));
			}

			SetAdminToggleData(m_ToggleStufe, Data.AppData.stufePermissions);
		}


		private void PopulateTabAccess()
		{
			for (int i = 0; i < m_ToggleTabAccess.Length; ++i)
			{
				m_ToggleTabAccess[i].SetIsOnWithoutNotify(m_CurrentUser.HasTabAccess(((Data.User.TabPermission)(1 << i))));
			}

			SetAdminToggleData(m_ToggleTabAccess, Data.AppData.tabAccessPermissions);
		}


		private void PopulateWriteAccess()
		{
			for (int i = 0; i < m_ToggleWriteAccess.Length; ++i)
			{
				m_ToggleWriteAccess[i].SetIsOnWithoutNotify(m_CurrentUser.HasWriteAccess(((Data.User.WritePermission)(1 << i))));
			}

			SetAdminToggleData(m_ToggleWriteAccess, Data.AppData.writeAccessPermissions);
		}


		/// <summary>
		/// This only handles entries whose PermissionIndex fits the array. For each, it relabels
		/// the toggle's parent row, hides the row if the entry is not Visible, and locks the toggle
		/// if it is not Interactable. It never re-shows a row or re-enables a toggle.
		/// </summary>
		private void SetAdminToggleData(Toggle[] toggles, IReadOnlyList<Data.Json.App.AdminPermission> adminPermissions)
		{
			foreach (var permission in adminPermissions)
			{
				if (permission.PermissionIndex < toggles.Length)
				{
					var toggle = toggles[(int)permission.PermissionIndex];
					var rowT = toggle.transform.parent;
					rowT.GetComponentInChildren<Text>().text = permission.DisplayName;

					if (rowT.gameObject.activeSelf)
						rowT.gameObject.SetActive(permission.Visible);

					if (toggle.interactable)
						toggle.interactable = permission.Interactable;

					// Each matching row is moved to the end in the list's order, so rows follow
					// adminPermissions and unlisted rows come first. For example, rows [0,1,2]
					// with entries for 2 then 0 end up as [1,2,0].
					rowT.SetAsLastSibling();
				}
			}

			// Forces a layout rebuild now so the container fits the rows that were shown, hidden
			// or reordered this frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_PermissionsContainer.GetComponent<RectTransform>());
		}


		/// <summary>
		/// Builds one row per alias, then a trailing blank row for adding a new one.
		/// </summary>
		private void PopulateAliasList()
		{
			m_ListBoxAliases.Clear();

			foreach (var alias in m_CurrentUser.aliases)
			{
				var item = ListBoxItem.Create(m_PrefabAliasItem, alias.name);
				item.GetComponent<ListBoxItem_Alias>().Initialize(alias.id, alias.name, OnSaveAlias, OnRemoveAlias);
				item.userData = alias;
				m_ListBoxAliases.AddItem(item);
			}

			CreateEmptyAliasItem();
			RefreshAliasCount();
		}


		private void RefreshAliasCount()
		{
			m_txtAliasCount.text = m_CurrentUser.aliases.Count.ToString() + " of " + MaxAliases.ToString() + " used";
		}


		/// <summary>
		/// Alias ID 0 marks the blank "new alias" row, and this check keeps it to at most one.
		/// </summary>
		private void CreateEmptyAliasItem()
		{
			// Do not create if there's already an empty item
			if (m_ListBoxAliases.GetItems().Any(item => item.GetComponent<ListBoxItem_Alias>().aliasID == 0))
			{
				return;
			}

			if (m_CurrentUser.aliases.Count < MaxAliases)
			{
				var item = ListBoxItem.Create(m_PrefabAliasItem, "");
				item.GetComponent<ListBoxItem_Alias>().Initialize(0, "", OnSaveAlias, OnRemoveAlias);
				m_ListBoxAliases.AddItem(item);
			}
		}


		/// <summary>
		/// The handler flips the matching bit in the cached user, then sends all three masks. The
		/// server receives the full state, not just the change. The two handlers below work the
		/// same way.
		/// </summary>
		private void OnToggle_Stufe(Toggle toggle)
		{
			for (int i = 0; i < m_ToggleStufe.Length; ++i)
			{
				if (m_ToggleStufe[i] == toggle)
				{
					m_CurrentUser.SetPermission((Data.User.UserPermission)(1 << i), m_ToggleStufe[i].isOn);
				}
			}

			SetPermissions(m_CurrentUser.id, (Data.User.UserPermission)m_CurrentUser.stufe,
				(Data.User.TabPermission)m_CurrentUser.tabAccess, (Data.User.WritePermission)m_CurrentUser.writeAccess);
		}


		private void OnToggle_TabAccess(Toggle toggle)
		{
			for (int i = 0; i < m_ToggleTabAccess.Length; ++i)
			{
				if (m_ToggleTabAccess[i] == toggle)
				{
					m_CurrentUser.SetTabAccess((Data.User.TabPermission)(1 << i), m_ToggleTabAccess[i].isOn);
				}
			}

			SetPermissions(m_CurrentUser.id, (Data.User.UserPermission)m_CurrentUser.stufe,
				(Data.User.TabPermission)m_CurrentUser.tabAccess, (Data.User.WritePermission)m_CurrentUser.writeAccess);
		}


		private void OnToggle_WriteAccess(Toggle toggle)
		{
			for (int i = 0; i < m_ToggleWriteAccess.Length; ++i)
			{
				if (m_ToggleWriteAccess[i] == toggle)
				{
					m_CurrentUser.SetWriteAccess((Data.User.WritePermission)(1 << i), m_ToggleWriteAccess[i].isOn);
				}
			}

			SetPermissions(m_CurrentUser.id, (Data.User.UserPermission)m_CurrentUser.stufe,
				(Data.User.TabPermission)m_CurrentUser.tabAccess, (Data.User.WritePermission)m_CurrentUser.writeAccess);
		}


		/// <summary>
		/// The duplicate check skips the alias's own ID, so saving an unchanged name passes. Names
		/// are compared by exact string equality. Returning true only means the local checks
		/// passed; the list changes after the server replies.
		/// </summary>
		private bool OnSaveAlias(ListBoxItem_Alias item)
		{
			// Check for duplicates
			if (m_CurrentUser.aliases.Any(a => a.id != item.aliasID && a.name == item.aliasName))
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Alias already exists.", "OK");
				return false;
			}

			// Add
			if (item.aliasID == 0)
			{
				AddAlias(m_CurrentUser.id, item.aliasName);
			}
			// Edit
			else
			{
				ChangeAlias(item.aliasID, item.aliasName);
			}

			return true;
		}


		/// <summary>
		/// The row stays in the list until DeleteAlias gets a successful reply.
		/// </summary>
		private bool OnRemoveAlias(ListBoxItem_Alias item)
		{
			DeleteAlias(item.aliasID);
			return true;
		}


		// No whitespace.
		private char OnValidateInput(string input, int charIndex, char addedChar)
		{
			// Returning char 0 makes the InputField drop the typed character. Whitespace is
			// dropped silently.
			if (char.IsWhiteSpace(addedChar))
			{
				return (char)0;
			}

			// The single typed character must fall in this set of ASCII letters, digits and listed
			// symbols. For example, 'a' passes, while 'é' is rejected with the error sound.
			var regex = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9,./<>?`~!#$%^&*()\-=_+;'""{}|[\]]$",
				System.Text.RegularExpressions.RegexOptions.CultureInvariant);

			if (!regex.IsMatch(addedChar.ToString()))
			{
				AudioManager.PlayErrorSound();
				return (char)0;
			}

			return addedChar;
		}


		#region events
		// Tabs
		public void OnEdit_Password()
		{
			// This only checks that both fields are non-empty; length and matching are checked on
			// submit.
			m_BtnSubmitPassword.interactable = m_InputNewPassword.text.Length > 0 && m_InputConfirmPassword.text.Length > 0;
		}


		public void OnToggle_ShowPassword(bool isOn)
		{
			if (isOn)
			{
				m_InputNewPassword.inputType = InputField.InputType.Standard;
				m_InputConfirmPassword.inputType = InputField.InputType.Standard;
			}
			else
			{
				m_InputNewPassword.inputType = InputField.InputType.Password;
				m_InputConfirmPassword.inputType = InputField.InputType.Password;
			}

			m_InputNewPassword.ForceLabelUpdate();
			m_InputConfirmPassword.ForceLabelUpdate();
		}


		/// <summary>
		/// Length is checked before equality. An 8-character entry such as "abc12345" passes the
		/// length check, while 7 characters shows the dialog.
		/// </summary>
		public void OnClick_SubmitPassword()
		{
			if (m_InputNewPassword.text.Length < 8)
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Passwords must contain at least 8 characters.", "OK");
				return;
			}

			if (m_InputNewPassword.text != m_InputConfirmPassword.text)
			{
				InfoDialog.Create(AppConstants.infoPrefix + "Passwords do not match.", "OK");
				return;
			}

			SetPassword(m_CurrentUser.id, m_InputNewPassword.text);
		}


		// Tab management
		public void OnClick_CategoryTab(Toggle tab)
		{
			for (int i = 0; i < m_ToggleTabs.Length; ++i)
			{
				m_TabContainers[i].SetActive(tab == m_ToggleTabs[i]);
				m_ToggleTabs[i].transform.Find("Checked").gameObject.SetActive(tab == m_ToggleTabs[i]);
			}

			ClearPasswordFields();
		}
		#endregion


		#region requests

		protected override void OnClose()
		{
			base.OnClose();
			ClearPasswordFields();
			m_ToggleShowPassword.isOn = false;
		}


		private void AddAlias(uint targetUserID, string aliasName)
		{
			var request = new Data.Json.ModifyUserAliasRequest(targetUserID, 0, aliasName);
			var webRequest = new TeldelixWebRequest<Data.Json.ModifyUserAliasResponse>(WebConfig.webHostAPI + "admin/addAlias.php", request);
			StartCoroutine(OnAddAliasRequestComplete(webRequest));
		}


		/// <summary>
		/// On success, the last list row is taken to be the blank row that was saved, and is
		/// rebound to the server's new ID. Then a fresh blank row is added if there is room. For
		/// example, 3 aliases plus blank becomes 4 aliases plus a new blank, shown as "4 of 10
		/// used".
		/// </summary>
		private IEnumerator OnAddAliasRequestComplete(TeldelixWebRequest<Data.Json.ModifyUserAliasResponse> request)
		{
			GetComponentInParent<CanvasGroup>().interactable = false;

			// Flushing RequestQueue and waiting until it is empty sends this request only after
			// anything already queued.
			RequestQueue.Flush();
			yield return new WaitUntil(() => RequestQueue.IsEmpty());

			yield return request.SendWebRequest();

			GetComponentInParent<CanvasGroup>().interactable = true;
			if (request.isError)
			{
				request.LogOut();
				yield break;
			}

			var response = request.response;
			if (response.error.err_numb == 1)
			{
				var newAlias = new Data.Json.UserAlias();
				newAlias.id = response.id;
				newAlias.name = response.name;
				m_CurrentUser.aliases.Add(newAlias);

				var items = m_ListBoxAliases.GetItems();
				items[items.Length - 1].GetComponent<ListBoxItem_Alias>().Initialize(newAlias.id, newAlias.name, OnSaveAlias, OnRemoveAlias);
				items[items.Length - 1].userData = newAlias;

				CreateEmptyAliasItem();
				RefreshAliasCount();
			}
			else
			{
				request.ShowError();
			}
		}


		/// <summary>
		/// The alias ID identifies the record, so the user ID is sent as 0. The cached name changes
		/// only after the server confirms.
		/// </summary>
		private void ChangeAlias(uint aliasID, string aliasName)
		{
			var request = new Data.Json.ModifyUserAliasRequest(0, aliasID, aliasName);
			var webRequest = new TeldelixWebRequest<Data.Json.JsonResponse>(WebConfig.webHostAPI + "admin/updateAlias.php", request);
			StartCoroutine(OnRequestComplete(webRequest, () =>
			{
				m_CurrentUser.aliases.FirstOrDefault(a => a.id == aliasID).name = aliasName;
			}));
		}


		/// <summary>
		/// On success this removes and destroys the row and drops the alias from the cache.
		/// Deleting one of 10 aliases brings the blank row back.
		/// </summary>
		private void DeleteAlias(uint aliasID)
		{
			var request = new Data.Json.ModifyUserAliasRequest(0, aliasID, "");
			var webRequest = new TeldelixWebRequest<Data.Json.JsonResponse>(WebConfig.webHostAPI + "admin/deleteAlias.php", request);
			StartCoroutine(OnRequestComplete(webRequest, () =>
			{
				var listItem = m_ListBoxAliases.GetItems().FirstOrDefault(item => item.GetComponent<ListBoxItem_Alias>().aliasID == aliasID);
				m_ListBoxAliases.RemoveItem(listItem);
				Destroy(listItem.gameObject);

				m_CurrentUser.aliases.RemoveAll(a => a.id == aliasID);

				CreateEmptyAliasItem();
				RefreshAliasCount();
			}));
		}


		private void SetPassword(uint targetUserID, string newPassword)
		{
			var request = new Data.Json.ModifyUserPasswordRequest(targetUserID, newPassword);
			var webRequest = new TeldelixWebRequest<Data.Json.JsonResponse>(WebConfig.webHostAPI + "admin/setPassword.php", request);
			StartCoroutine(OnRequestComplete(webRequest, () =>
			{
				ClearPasswordFields();
				InfoDialog.Create(AppConstants.infoPrefix + "Password for '" + m_CurrentUser.userName + "' changed!", "OK");
			}));
		}


		private void ClearPasswordFields()
		{
			m_InputNewPassword.text = "";
			m_InputConfirmPassword.text = "";
		}


		/// <summary>
		/// On success the new masks are written into the entry of m_AdminData.users with this ID.
		/// </summary>
		private void SetPermissions(uint targetUserID, Data.User.UserPermission stufe,
			Data.User.TabPermission tabAccess, Data.User.WritePermission writeAccess)
		{
			var request = new Data.Json.ModifyUserPermissionRequest(targetUserID, stufe, tabAccess, writeAccess);
			var webRequest = new TeldelixWebRequest<Data.Json.JsonResponse>(WebConfig.webHostAPI + "admin/setPermission.php", request);
			StartCoroutine(OnRequestComplete(webRequest, () =>
			{
				var jsonUser = m_AdminData.users.FirstOrDefault(u => u.id == targetUserID);

				jsonUser.stufe = (uint)stufe;
				jsonUser.tabAccess = (uint)tabAccess;
				jsonUser.writeAccess = (uint)writeAccess;
			}));
		}


		/// <summary>
		/// This coroutine is shared by the edit requests. The callback runs only when err_numb is
		/// 1. A transport error calls LogOut and leaves input disabled.
		/// </summary>
		private IEnumerator OnRequestComplete(TeldelixWebRequest<Data.Json.JsonResponse> request, Action onSuccessCB)
		{
			GetComponentInParent<CanvasGroup>().interactable = false;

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
				onSuccessCB?.Invoke();
			}
			else
			{
				request.ShowError();
			}
		}
		#endregion
	}
}
