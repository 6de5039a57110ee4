/*
 * Shows and edits another user's permissions through three arrays of UI toggles. Toggle index i
 * stands for bit 1 << i of the stufe, tab access or write access mask on _adminPanel.CurrentUser.
 * OnOpen copies those bits onto the toggles without firing their listeners, then applies the
 * per-permission AppData rules that hide rows, disable toggles and reorder rows. A user click
 * changes one bit on CurrentUser and sends all three masks to the server. Only a successful reply
 * copies them into the matching AdminData.users entry. SetAdminPermissions decides which toggles
 * the logged-in user may change at all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Data.User;
using Data.Json.App;
using System.Linq;
using System.Collections;
using System;

public class AdminPermissionsPanel : MonoBehaviour
{
    [Header("Permissions Toggles")]
    [SerializeField] private Toggle[] _stufeToggles;
    [Space]
    [Header("View Access Toggles")]
    [SerializeField] private Toggle[] _tabAccessToggles;
    [Space]
    [Header("Write Access Toggles")]
    [SerializeField] private Toggle[] _writeAccessToggles;

    /// <summary>
    /// Supplies CurrentUser, the account being edited, and AdminData, whose user list is updated
    /// after a successful save.
    /// </summary>
    [Space]
    [SerializeField] private AdminPanel _adminPanel;

    /// <summary>
    /// Layout root rebuilt after rows are hidden or moved.
    /// </summary>
    [SerializeField] private RectTransform m_PermissionsContainer;

    /// <summary>
    /// Each foreach iteration has its own toggle variable, so every lambda passes its own toggle.
    /// The bool from onValueChanged is ignored, and the handlers read toggle.isOn instead.
    /// </summary>
    void Awake()
    {
        foreach(Toggle toggle in _stufeToggles)
        {
            toggle.onValueChanged.AddListener((bool isOn) => { OnToggle_Stufe(toggle); });
        }
        
        foreach( Toggle toggle in _tabAccessToggles)
        {
            toggle.onValueChanged.AddListener((bool isOn) => { OnToggle_TabAccess(toggle); });
        }

        foreach (Toggle toggle in _writeAccessToggles)
        {
            toggle.onValueChanged.AddListener((bool isOn) => { OnToggle_WriteAccess(toggle); });
        }
    }

    /// <summary>
    /// Sends nothing: the Populate methods use SetIsOnWithoutNotify, so the listeners added in
    /// Awake do not fire.
    /// </summary>
    public void OnOpen()
    {
        PopulateStufe();
        PopulateTabAccess();
        PopulateWriteAccess();
    }

    /// <summary>
    /// Matches the clicked toggle by reference, then sets or clears only its bit on CurrentUser.
    /// </summary>
    public void OnToggle_WriteAccess(Toggle toggle)
    {
        for (int i = 0; i < _writeAccessToggles.Length; i++)
        {
            if (_writeAccessToggles[i] == toggle)
            {
                // For example, the toggle at index 2 gives 1 << 2 = 4.
                int access = 1 << i;

                _adminPanel.CurrentUser.SetWriteAccess((WritePermission)access, _writeAccessToggles[i].isOn);
            }
        }

        // All three masks go out on every click, so the request carries the user's whole current
        // state rather than just the changed bit.
        SetPermissions(_adminPanel.CurrentUser.id, (UserPermission)_adminPanel.CurrentUser.stufe, (TabPermission)_adminPanel.CurrentUser.tabAccess, (WritePermission)_adminPanel.CurrentUser.writeAccess);
    }

    public void OnToggle_TabAccess(Toggle toggle)
    {
        for (int i = 0; i < _tabAccessToggles.Length; i++)
        {
            if (_tabAccessToggles[i] == toggle)
            {
                int tab = 1 << i;

                _adminPanel.CurrentUser.SetTabAccess((TabPermission)tab, _tabAccessToggles[i].isOn);
            }
        }
        Debug.Log("ON TOGGLE View Access");
        SetPermissions(_adminPanel.CurrentUser.id, (UserPermission)_adminPanel.CurrentUser.stufe, (TabPermission)_adminPanel.CurrentUser.tabAccess, (WritePermission)_adminPanel.CurrentUser.writeAccess);
    }

    /// <summary>
    /// Same pattern as the other two handlers, here for the stufe mask through SetPermission.
    /// </summary>
    public void OnToggle_Stufe(Toggle toggle)
    {       
        for(int i = 0; i < _stufeToggles.Length; i++)
        {
            if (_stufeToggles[i] == toggle)
            {
                int perm = 1 << i;

                _adminPanel.CurrentUser.SetPermission((UserPermission)perm, _stufeToggles[i].isOn);
            }
        }

        SetPermissions(_adminPanel.CurrentUser.id, (UserPermission)_adminPanel.CurrentUser.stufe, (TabPermission)_adminPanel.CurrentUser.tabAccess, (WritePermission)_adminPanel.CurrentUser.writeAccess);
    }

    /// <summary>
    /// Sets toggle i on exactly when CurrentUser has bit 1 &lt;&lt; i, then applies the AppData
    /// rules for this group.
    /// </summary>
    public void PopulateStufe()
    {
        for (int i = 0; i < _stufeToggles.Length; i++)
        {
            _stufeToggles[i].SetIsOnWithoutNotify(_adminPanel.CurrentUser.HasPermission((UserPermission)(1 << i)));
        }

        // PermissionIndex values in each AppData list are positions in this group's array, so each
        // group gets its own list.
        SetAdminToggleData(_stufeToggles, Data.AppData.stufePermissions);
    }

    public void PopulateTabAccess()
    {
        for (int i = 0; i < _tabAccessToggles.Length; i++)
        {
            _tabAccessToggles[i].SetIsOnWithoutNotify(_adminPanel.CurrentUser.HasTabAccess((TabPermission)(1 << i)));
        }

        SetAdminToggleData(_tabAccessToggles, Data.AppData.tabAccessPermissions);
    }

    public void PopulateWriteAccess()
    {
        for (int i = 0; i < _writeAccessToggles.Length; i++)
        {
             _writeAccessToggles[i].SetIsOnWithoutNotify(_adminPanel.CurrentUser.HasWriteAccess((WritePermission)(1 << i)));
        }

        SetAdminToggleData(_writeAccessToggles, Data.AppData.writeAccessPermissions);
    }

    /// <summary>
    /// Disallow toggling management over own account.
    /// </summary>
    public void SetAdminPermissions()
    {
        // For the logged-in user's own account, every toggle is locked. For anyone else, a toggle
        // is usable only if the logged-in user holds that same bit.
        if (_adminPanel.CurrentUser.id == UserProfile.currentUser.userID)
        {            
            for(int i = 0; i < _stufeToggles.Length; i++)
            {
                _stufeToggles[i].interactable = false;
            }

            for (int i = 0; i < _tabAccessToggles.Length; i++)
            {
                _tabAccessToggles[i].interactable = false;
            }

            for (int i = 0; i < _writeAccessToggles.Length; i++)
            {
                _writeAccessToggles[i].interactable = false;
            }
        }
        else
        {
            for (int i = 0; i < _stufeToggles.Length; i++)
            {
                _stufeToggles[i].interactable = UserProfile.currentUser.HasPermission((UserPermission)(1 << i));
            }

            for (int i = 0; i < _tabAccessToggles.Length; i++)
            {
                _tabAccessToggles[i].interactable = UserProfile.currentUser.HasTabAccess((TabPermission)(1 << i));
            }

            for (int i = 0; i < _writeAccessToggles.Length; i++)
            {
                _writeAccessToggles[i].interactable = UserProfile.currentUser.HasWriteAccess((WritePermission)(1 << i));
            }

            // The fourth stufe toggle stays locked for other accounts whatever the logged-in user
            // holds. This needs at least four stufe toggles.
            _stufeToggles[3].interactable = false;
        }
    }
    
    private void SetWritePermissionToggleData(Toggle[] toggles, IReadOnlyList<WritePermission> writePermissions)
    {
        foreach(WritePermission permission in writePermissions)
        {
        }
    }

    /// <summary>
    /// Entries whose PermissionIndex is past the end of the array are skipped. Visibility and
    /// interactability are only ever lowered here: an inactive row or disabled toggle stays that
    /// way. A later SetAdminPermissions call can still turn interactable back on.
    /// </summary>
    private void SetAdminToggleData(Toggle[] toggles, IReadOnlyList<AdminPermission> adminPermissions)
    {
        foreach (AdminPermission permission in adminPermissions)
        {
            if(permission.PermissionIndex < toggles.Length)
            {
                Toggle toggle = toggles[(int)permission.PermissionIndex];
                // The toggle's parent is treated as its row, and the row is what gets hidden and
                // moved.
                Transform root = toggle.transform.parent;
                
                Debug.Log($"{permission.DisplayName}    {permission.Interactable}");

                if (root.gameObject.activeSelf)
                    root.gameObject.SetActive(permission.Visible);

                if (toggle.interactable)
                    toggle.interactable = permission.Interactable;

                // Rows are moved to the end in list order, so listed rows end up in list order
                // after any unlisted ones. With indexes 2 then 0, row 2 moves last and then row 0
                // moves after it.
                root.SetAsLastSibling();
            }
        }

        // Recomputes layout now so hidden and moved rows take effect in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_PermissionsContainer.GetComponent<RectTransform>());
    }

    /// <summary>
    /// CurrentUser already holds the change before this runs. The cached AdminData.users entry is
    /// only overwritten with the sent masks inside the success callback, so a failed save leaves
    /// that entry as it was.
    /// </summary>
    void SetPermissions(uint targetUserID, UserPermission stufe, TabPermission tabAccess, WritePermission writeAccess)
    {
        Debug.Log("SENDING PERMISSION UPDATES TO SERVER");
        var request = new Data.Json.ModifyUserPermissionRequest(targetUserID, stufe, tabAccess, writeAccess);
        TeldelixWebRequest<Data.Json.JsonResponse> webRequest = new TeldelixWebRequest<Data.Json.JsonResponse>(WebConfig.webHostAPI + "admin/setPermission.php", request);

        StartCoroutine(OnRequestComplete(webRequest, () =>
        {
            Data.Json.AdminDataResponse.User currentEditedUser = _adminPanel.AdminData.users.FirstOrDefault(u => u.id == targetUserID);
            currentEditedUser.stufe = (uint)stufe;
            currentEditedUser.tabAccess = (uint)tabAccess;
            currentEditedUser.writeAccess = (uint)writeAccess;
            Debug.Log("SUCCESS");
        }));
    }

    /// <summary>
    /// Flushes RequestQueue and waits until it is empty, so this request is sent after anything
    /// already queued.
    /// </summary>
    IEnumerator OnRequestComplete(TeldelixWebRequest<Data.Json.JsonResponse> request, Action onSuccessCB)
    {
        RequestQueue.Flush();
        yield return new WaitUntil(() => RequestQueue.IsEmpty());
        yield return request.SendWebRequest();

        // The parent CanvasGroup becomes interactable again whatever the outcome, before the
        // result is checked.
        GetComponentInParent<CanvasGroup>().interactable = true;

        // A transport error logs the user out and skips the success callback.
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }

        // err_numb equal to 1 is the only value treated as success. Any other value shows the
        // error instead.
        if (request.response.error.err_numb == 1)
        {
            onSuccessCB?.Invoke();
        }
        else
        {
            request.ShowError();
        }
    }
}
