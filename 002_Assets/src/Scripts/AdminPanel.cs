/*
 * Drives an admin screen that loads admin data from the server, lists its users, and refreshes the
 * permissions or alias sub-panel for whichever user is selected. OnOpen clears the list and starts
 * a coroutine that, on success, stores the response in AdminData, builds one list item per user
 * and selects the first. Selecting an item sets CurrentUser, which sibling panels such as the
 * password panel read. The toggle handlers set _currentMenu, then DisplayPanels hides everything
 * and reopens the shared frame plus the large panel for that menu.
 */
using Data;
using Data.Json;
using Data.User;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using TMPro;

public class AdminPanel : MonoBehaviour
{
    /// <summary>
    /// Selects which large panel DisplayPanels shows and which sub-panel OnSelect_User refreshes;
    /// Awake starts on PERMISSIONS.
    /// </summary>
    public enum Menu
    {
        PERMISSIONS,
        ALIASES,
        PASSWORDS
    }

    [SerializeField] GameObject _adminPanels;
    [SerializeField] GameObject _adminTopPanel;

    [Space]
    [Header("Admin Panels")]
    [SerializeField] GameObject _permissionsPanelLarge;
    [SerializeField] GameObject _aliasesPanelLarge;
    [SerializeField] GameObject _passwordsPanelLarge;

    [Space]
    [SerializeField] ListBox _userList;

    [Space]
    [SerializeField] CurrentToggleState _toggleState;

    [Space]
    [SerializeField] GameObject _adminPanelUserList;
    [SerializeField] AdminPermissionsPanel _permissionsPanel;
    [SerializeField] AdminAliasPanel _aliasPanel;
    [SerializeField] GameObject _prefabUserItem;
    Menu _currentMenu;

    /// <summary>
    /// Last successful admin data response; null until WaitForAdminData succeeds, and
    /// PopulateUserList reads its users from it.
    /// </summary>
    public AdminDataResponse AdminData;
    /// <summary>
    /// User bound to the selected list item; other panels read its id and userName, so it has no
    /// value until a first selection.
    /// </summary>
    public AdminDataResponse.User CurrentUser;

    void Awake()
    {
        if (!UserProfile.currentUser.HasPermission(UserPermission.Admin))
        {
            Debug.Log("CLOSING admin panel");
        }

        // Every selection in the list passes through OnSelect_User from here on.
        _userList.onSelectedItemCB += OnSelect_User;
        _prefabUserItem.SetActive(false);
        _currentMenu = Menu.PERMISSIONS;
    }

    public void OnOpen()
    {
        _userList.Clear();
        JsonRequest request = new JsonRequest();
        TeldelixWebRequest<AdminDataResponse> webRequest = new TeldelixWebRequest<AdminDataResponse>(WebConfig.webHostAPI + "admin/getAdminData.php", request);

        StartCoroutine(WaitForAdminData(webRequest));
    }

    private System.Collections.IEnumerator WaitForAdminData(TeldelixWebRequest<AdminDataResponse> request)
    {
        yield return request.SendWebRequest();
        // On a transport error the user is logged out and the list stays empty, since OnOpen
        // already cleared it.
        if (request.isError)
        {
            request.LogOut();
            yield break;
        }

        GetComponentInParent<CanvasGroup>().interactable = true;
        AdminDataResponse response = request.response;
        // An err_numb of 1 is treated as success; any other value shows the server's error and
        // leaves AdminData unchanged.
        if (response.error.err_numb == 1)
        {
            AdminData = response;
            PopulateUserList();
            _userList.selectedIndex = 0;
        }
        else
        {
            request.ShowError();
            yield break;
        }
    }

    void PopulateUserList()
    {
        _userList.Clear();
        foreach (AdminDataResponse.User user in AdminData.users)
        {
            ListBoxItem item = ListBoxItem.Create(_prefabUserItem, user.userName);
            // Storing the User object itself lets OnSelect_User cast it back without a lookup by
            // name.
            item.userData = user;
            _userList.AddItem(item);
        }
    }

    void OnSelect_User(ListBoxItem item)
    {
        CurrentUser = (AdminDataResponse.User)item.userData;
        // Only the sub-panel for the active menu is refreshed here; PASSWORDS needs nothing
        // because the password panel reads CurrentUser when submitting.
        switch (_currentMenu)
        {
            case Menu.PERMISSIONS:
                _permissionsPanel.SetAdminPermissions();
                _permissionsPanel.PopulateStufe();
                _permissionsPanel.PopulateTabAccess();
                _permissionsPanel.PopulateWriteAccess();
                break;
            case Menu.ALIASES:
                _aliasPanel.PopulateAliasList();
                break;
            case Menu.PASSWORDS:
                break;
        }
        _aliasPanel.PopulateAliasList();

    }

    public void OnClickPermissionsToggle()
    {
        _currentMenu = Menu.PERMISSIONS;
        DisplayPanels();
        _permissionsPanel.OnOpen();
    }

    public void OnClickAliasesToggle()
    {
        _currentMenu = Menu.ALIASES;
        DisplayPanels();
        _aliasesPanelLarge.GetComponent<AdminAliasPanel>().OnOpen();
    }

    public void OnClickPasswordsToggle()
    {
        _currentMenu = Menu.PASSWORDS;
        DisplayPanels();
    }

    public void DisplayPanels()
    {
        ClosePanels();
        _adminPanels.SetActive(true);
        _adminTopPanel.SetActive(true);
        _adminPanelUserList.SetActive(true);
        // Both branches leave exactly one large panel active, the one matching _currentMenu, along
        // with the top panel, user list and container.
        if (_toggleState.MenuPanelExpanded)
        {
            switch (_currentMenu)
            {
                case Menu.PERMISSIONS:
                    _permissionsPanelLarge.SetActive(true);
                    _aliasesPanelLarge.SetActive(false);
                    _passwordsPanelLarge.SetActive(false);
                    break;
                case Menu.PASSWORDS:
                    _permissionsPanelLarge.SetActive(false);
                    _aliasesPanelLarge.SetActive(false);
                    _passwordsPanelLarge.SetActive(true);
                    break;
                case Menu.ALIASES:
                    _permissionsPanelLarge.SetActive(false);
                    _aliasesPanelLarge.SetActive(true);
                    _passwordsPanelLarge.SetActive(false);
                    break;
            }
        }
        else
        {
            switch (_currentMenu)
            {
                case Menu.PERMISSIONS:
                    _permissionsPanelLarge.SetActive(true);
                    _aliasesPanelLarge.SetActive(false);
                    _passwordsPanelLarge.SetActive(false);
                    break;
                case Menu.ALIASES:
                    _permissionsPanelLarge.SetActive(false);
                    _aliasesPanelLarge.SetActive(true);
                    _passwordsPanelLarge.SetActive(false);
                    break;
                case Menu.PASSWORDS:
                    _permissionsPanelLarge.SetActive(false);
                    _aliasesPanelLarge.SetActive(false);
                    _passwordsPanelLarge.SetActive(true);
                    break;
            }

        }

    }

    /// <summary>
    /// DisplayPanels calls this first, so it always starts from everything hidden before enabling
    /// its choice.
    /// </summary>
    public void ClosePanels()
    {
        _permissionsPanelLarge.SetActive(false);
        _aliasesPanelLarge.SetActive(false);
        _passwordsPanelLarge.SetActive(false);
        _adminTopPanel.SetActive(false);
        _adminPanelUserList.SetActive(false);
        _adminPanels.SetActive(false);
    }
}
