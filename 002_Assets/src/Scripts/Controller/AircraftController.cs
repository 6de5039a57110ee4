/*
 * Drives the aircraft-type browser. Awake checks tab access, hooks the list's selection callback
 * and fetches the user's profile. When the fetch completes, a container is filled with a Favorites
 * category and one category for each aircraft category that has matching models. Picking a model
 * builds a new UserAircraft, shows its stats and hands it to the details panel, and the parent
 * CanvasGroup is locked until its plane images download. The search field reruns the same build
 * with a case-insensitive name filter. CurrentAircraft is the state shared with the details panel
 * and the move-to-facility menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Data;
using Data.Json;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Tab;
using UserInterface.Facility;
using UserInterface.Help;



public class AircraftController : MonoBehaviour
{
    /// <summary>
    /// Colors
    /// </summary>
    private Color32 _normalColor = new Color32(31, 101, 251, 255); //1F65FBFF
    private Color32 _cancelColor = new Color32(242, 72, 34, 255); //F24822FF
    /// <summary>
    /// AircraftInfoPanel
    /// </summary>
    [Header("AircraftInfo Panel")]
	[SerializeField] private GameObject _addToFleetButton;
	[SerializeField] private GameObject _prefabListBoxCategoryItem;
    [SerializeField] private ToggleGroup _categoryToggleGroup;
    [SerializeField] private ToggleGroup _makeToggleGroup;
	[SerializeField] private GameObject _prefabListBoxTextItem;
    /// <summary>
    /// Text and background colors for every entry PopulateFacilitiesList adds to
    /// _listBoxFacilities, the None entry included.
    /// </summary>
    [SerializeField] private Color m_ItemColorPlaceText;        //Place holder
    [SerializeField] private Color m_ItemColorPlaceBackground;  //Place holder
	[SerializeField] private ListBox _listBoxAircraftTypes;
    [SerializeField] private ListBox _listBoxFacilities;
	[SerializeField] private InputField _inputSearchList;
	/// <summary>
	/// Parent of the category and make rows. PopulateAircraftList destroys those rows here before
	/// rebuilding, and OnChangedFavorite searches it for the row whose userData is the string
	/// "Favorites".
	/// </summary>
	[SerializeField] private Transform m_ListBoxAircraftTypesContainer;

    [SerializeField] private PolygonRenderer _aircraftPreview;
    [SerializeField] private Editor_VertexMaker _VertexMaker;
    [SerializeField] private Button _btnAddToFacility;
    [SerializeField] private Image _btnImage;
    [SerializeField] private TMP_Text _addtoFacilityBtnText;
    [SerializeField] private HelpButton m_btnHelp;

    /// <summary>
    /// AircraftStats
    /// </summary>
    [Header("AircraftStats")]
    [SerializeField] private TMP_Text _manufacturerText;
    [SerializeField] private TMP_Text _modelText;
    [SerializeField] private TMP_Text _ICAOText;
    [SerializeField] private TMP_Text _RevenueText;
    [SerializeField] private TMP_Text _wingspanText;
    [SerializeField] private TMP_Text _heightText;
    [SerializeField] private TMP_Text _lengthText;
    [SerializeField] private TMP_Text _areaText;
    [SerializeField] private FacilityAircraftDetailsPanel _detailsPanel;
    [SerializeField] private AircraftMoveToFacility _moveTofacilityMenu;

    /// <summary>
    /// Location text
    /// </summary>
    [Header("Location Text")]
    [SerializeField] public TMP_Text _locationText;

    // Current Aircraft
    public UserAircraft CurrentAircraft;


    /// <summary>
    /// Without Aircraft tab access the object is deactivated, but the rest of this method still
    /// runs, so the listener is hooked and the profile is still requested.
    /// </summary>
    protected void Awake()
    {
        Debug.Log("AWAKE CALLED");
        if (!UserProfile.currentUser.HasTabAccess(TabPermission.Aircraft))
        {
            gameObject.SetActive(false);
        }
        ClearSelectedAircraft();

        _listBoxAircraftTypes.onSelectedItemCB += OnClick_AircraftType;
        _inputSearchList.text = string.Empty;


        // Fetch profile once, which will include aircraft type favories, facilities and preferences <see cref="OnFetchProfileComplete"/>
        UserProfile.currentUser.GetProfile(this, OnFetchProfileComplete, UserProfile.DataType.Preferences | UserProfile.DataType.Facilities | UserProfile.DataType.AircraftTypeFavorites);
        // This is here to be safe.
        CurrentAircraft = null;
    }

    /// <summary>
    /// The move-to-facility list is rebuilt from the profile on every open, so facilities added
    /// since the last open appear.
    /// </summary>
    public void OnOpen()
    {
        _moveTofacilityMenu.PopulateFacilitiesList();
        ClearSelectedAircraft();
    }

    /// <summary>
    /// Hides the facility dropdown and blanks the stats and preview; CurrentAircraft keeps its last
    /// value.
    /// </summary>
    public void OnClose()
    {
        _moveTofacilityMenu.CloseAddToFacilityMenu();
        ClearSelectedAircraft();
        _detailsPanel.ClearFields();
        ClearUI();
    }

    private void ClearSelectedAircraft()
    {
        _detailsPanel.ClearFields();
    }




    /// <summary>
    /// Runs as the list box's selection callback, registered in Awake.
    /// </summary>
    private void OnClick_AircraftType(ListBoxItem item)
    {
        _detailsPanel.ClearFields();                // reset all fields           
        _aircraftPreview.gameObject.SetActive(true);

        if (item.userData is AircraftModel)
        {
            AircraftModel am = (AircraftModel)item.userData;
            UserAircraft ua = new UserAircraft(am.id);

            CurrentAircraft = ua;
            // The parent CanvasGroup stays non-interactable until the download callback restores
            // it, so nothing under it can be clicked while the images for ua load.
            GetComponentInParent<CanvasGroup>().interactable = false;
            Action action = () =>
            {
                GetComponentInParent<CanvasGroup>().interactable = true;
                SetSelectedAircraft(ua);
            };
            AppData.DownloadPlaneImages(new[] { ua }, action);
        }
        // These steps run at once, before the download finishes, using whatever CurrentAircraft
        // holds; if userData was not an AircraftModel, that is the earlier selection or null.
        _locationText.gameObject.SetActive(true);
        _locationText.text = "Current Facility: None";
        RefreshUI();
        _detailsPanel.InitializePanel(CurrentAircraft);
        _detailsPanel.SetCurrentAircraft(CurrentAircraft);
        _moveTofacilityMenu.CloseAddToFacilityMenu();
    }

    /// <summary>
    /// Uppercases each typed character, e.g. typing 'n' gives 'N'.
    /// </summary>
    private char OnValidateInput_Tail(string text, int charIndex, char addedChar)
    {
        return char.ToUpper(addedChar);
    }

    private void OnUpdated_VertexMakerVertices()
    {
        // The log line reads CurrentAircraft.tail, so a selection must exist when this runs.
        SetSelectedAircraft(CurrentAircraft);
        Debug.Log($"selected aircraft: {CurrentAircraft.tail}");
    }

    private void SetSelectedAircraft(UserAircraft aircraft)
    {
        CurrentAircraft = aircraft;
    }

    private void OnFetchProfileComplete()
    {
        GetComponentInParent<CanvasGroup>().interactable = true;
        PopulateAircraftList();
    }
 
    public void OnValueChanged_SearchList(InputField searchField)
    {
        // While the field is non-interactable, text changes are ignored; otherwise every change
        // rebuilds the whole list.
        if (!searchField.interactable)
            return;
        PopulateAircraftList(searchField.text);
    }

    private void PopulateAircraftList(string searchQuery = "")
	{
		_listBoxAircraftTypes.Clear();
        // Old category and make rows under the container are destroyed separately from the list
        // box's Clear; each child is checked for both component types.
        foreach (Transform child in m_ListBoxAircraftTypesContainer)
        {
            ListBoxItem_AircraftCategory categoryItem = child.GetComponent<ListBoxItem_AircraftCategory>();
            if (categoryItem != null)
            {
                Destroy(categoryItem.gameObject);
            }

            ListBoxItem_AircraftMake makeItem = child.GetComponent<ListBoxItem_AircraftMake>();
            if(makeItem != null)
            {
                Destroy(makeItem.gameObject);
            }
        }
        

        // Favorites is created before the regular categories, so its row is added to the container
        // first.
        CreateFavoritesCategory();
        

		foreach (AircraftCategory category in AppData.aircraftCategories)
		{
			// Example: the query "bo" matches a model named "Boeing 737", because the comparison
			// is ordinal and ignores case. Categories are built in AppData.aircraftCategories
			// order, and empty ones are skipped.
			List<AircraftModel> modelsInCategory = AppData.aircraftModels.Where(model => (model.categoryId == category.id) && model.modelName.IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			if (modelsInCategory.Count > 0)
			{
				CreateCategory(category.name, modelsInCategory);
			}
		}
	}

    public void PopulateFacilitiesList()
    {
        _listBoxFacilities.Clear();

        // add None
        UserFacility facNone = new UserFacility();
        // Id 0 marks the None choice ahead of the user's facilities, which follow in profile order
        // and show nameA and nameB.
        facNone.id = 0;
        ListBoxItem noneItem = ListBoxItem.Create(_prefabListBoxTextItem, "None");
        noneItem.SetColor(m_ItemColorPlaceText, m_ItemColorPlaceBackground);
        noneItem.userData = facNone; //this is now faciltiy user data
        _listBoxFacilities.AddItem(noneItem);

        // Add any user facilities
        for (int i = 0; i < UserProfile.currentUser.userFacilities.Count; i++)
        {
            UserFacility uf = UserProfile.currentUser.userFacilities[i];
            ListBoxItem li = ListBoxItem.Create(_prefabListBoxTextItem, uf.nameA, uf.nameB);
            li.SetColor(m_ItemColorPlaceText, m_ItemColorPlaceBackground);
            li.userData = uf;
            _listBoxFacilities.AddItem(li);
        }
    }

    /// <summary>
    /// Returns null when the user lacks the favorites permission or no favorite survives the
    /// filter. Ids with no model from GetAircraftTypeByID are dropped, the rest are kept only if
    /// their name contains the current search field text, and the result is sorted by model name.
    /// </summary>
    private ListBoxItem_AircraftCategory CreateFavoritesCategory()
    {
        if (UserProfile.currentUser.HasPermission(UserPermission.AircraftTypeFavorites))
        {
            List<AircraftModel> faveModels = UserProfile.currentUser.aircraftTypeFavorites
                .Where(atid => {
                    AircraftModel aircraftType = AppData.GetAircraftTypeByID(atid);
                    if(aircraftType == null)
                    {
                        return false;
                    }
                    else
                    {
                        return (aircraftType.modelName.IndexOf(_inputSearchList.text,
                                             StringComparison.OrdinalIgnoreCase) >= 0);
                    }
            }
                ).Select(atid => { return AppData.GetAircraftTypeByID(atid); })
                    .OrderBy(m => m.modelName).ToList();

            if (faveModels.Count > 0)
            {
                return CreateCategory("Favorites", faveModels);
            }
        }

            return null;
    }

    private ListBoxItem_AircraftCategory CreateCategory(string categoryName, List<AircraftModel> models)
    {
        // CreateCategory stores the name string as userData; OnChangedFavorite compares it with
        // "Favorites" to find that row.
        ListBoxItem li = ListBoxItem.Create(_prefabListBoxCategoryItem, categoryName);
        li.userData = categoryName;
        li.transform.SetParent(m_ListBoxAircraftTypesContainer);
        // Scale is reset after SetParent because reparenting keeps the world scale, which would
        // otherwise change the row's local scale.
        li.transform.localScale = Vector3.one;

        ListBoxItem_AircraftCategory cat = li.GetComponent<ListBoxItem_AircraftCategory>();
        cat.Initialize(models, _listBoxAircraftTypes, m_ListBoxAircraftTypesContainer, _makeToggleGroup, OnChangedFavorite);
        // All category toggles share one group, so only one category can be on at a time.
        cat.GetComponent<Toggle>().group = _categoryToggleGroup;
        return cat;
    }

    /// <summary>
    /// Example: unfavoriting one of three favorites finds the Favorites row and only removes that
    /// model. Unfavoriting the last one releases the row, and CreateFavoritesCategory then returns
    /// null, so nothing is re-added.
    /// </summary>
    private void OnChangedFavorite(AircraftModel model)
    {
        bool containsMod = UserProfile.currentUser.aircraftTypeFavorites.Contains(model.id);
        
        //refresh favorites in all categories & makes
        foreach (ListBoxItem lbi in _listBoxAircraftTypes.GetItems())
        {
            ListBoxItem_AircraftModel modelItem = lbi.GetComponent<ListBoxItem_AircraftModel>();
            if (modelItem == null)
                continue;
            if (modelItem.Model.id == model.id)
                modelItem.Refresh();
        }
        ListBoxItem favoritesItem = null;
        foreach (var child in m_ListBoxAircraftTypesContainer)
        {
            ListBoxItem childItem = ((Transform)child).GetComponent<ListBoxItem>();
            if (childItem == null)
                continue;

            // This string match is the only way the Favorites row is found, so it must stay in
            // step with the name passed to CreateCategory.
            if (childItem.userData is string && (string)childItem.userData == "Favorites")
            {
                favoritesItem = childItem;
                break;
            }
        }

        bool add = true;


        // Faves category already exists
        if (favoritesItem != null)
        {
            // When the row is rebuilt it is moved to the top with SortToTop, keeping Favorites
            // above the regular categories.
            ListBoxItem_AircraftCategory favoritesCategory = favoritesItem.GetComponent<ListBoxItem_AircraftCategory>();
            // Was not favorited previously and is favorited now, or last fave taken away...                                
            if (containsMod || UserProfile.currentUser.aircraftTypeFavorites.Count == 0)
            {
                //Delete the faves category
                favoritesCategory.Release();
                add = true;
            }
            else
            {
                //Else, didn't unfavorite last item. Don't add, just remove.
                add = false;
                favoritesCategory.RemoveModel(model.id);
            }
        }
        //Create a category that didn't previously exist
        if (add)
        {
            ListBoxItem_AircraftCategory favoritesCategory = CreateFavoritesCategory();
            if (favoritesCategory != null)
                favoritesCategory.SortToTop();
        }
    }

    /// <summary>
    /// Revenue and area come from methods on the aircraft; make, model, ICAO, wingspan, tail height
    /// and length come straight from its model, each shown with plain ToString.
    /// </summary>
    private void RefreshUI()
    {
        if (CurrentAircraft != null)
        {
            _aircraftPreview.Initialize(CurrentAircraft.GetVertices(), CurrentAircraft.GetTriangles(), CurrentAircraft.GetUVs(), CurrentAircraft.GetTexture());
            _aircraftPreview.enabled = true;
            _manufacturerText.text = CurrentAircraft.aircraftModel.make.makeName;
            _modelText.text = CurrentAircraft.aircraftModel.modelName;
            _ICAOText.text = CurrentAircraft.aircraftModel.ICAO;
            _RevenueText.text = CurrentAircraft.GetRevenue().ToString();
            _wingspanText.text = CurrentAircraft.aircraftModel.wingspan.ToString();
            _heightText.text = CurrentAircraft.aircraftModel.tailHeight.ToString();
            _lengthText.text = CurrentAircraft.aircraftModel.bodyLength.ToString();
            _areaText.text = CurrentAircraft.GetArea().ToString();
        }
    }

    /// <summary>
    /// Only the preview renderer is disabled; its GameObject, activated in OnClick_AircraftType,
    /// stays active.
    /// </summary>
    private void ClearUI()
    {
        _aircraftPreview.enabled = false;
        _manufacturerText.text = string.Empty;
        _modelText.text = string.Empty;
        _ICAOText.text = string.Empty;
        _RevenueText.text = string.Empty;
        _wingspanText.text = string.Empty;
        _heightText.text = string.Empty;
        _lengthText.text = string.Empty;
        _areaText.text = string.Empty;
    }
}
