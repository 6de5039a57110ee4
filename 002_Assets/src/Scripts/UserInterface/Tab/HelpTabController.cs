/*
 * Drives the Help tab: it lists every entry of AppData.helpAssets in order, storing each row's
 * list index as its user data, and selecting a row looks the asset up by that index and shows it
 * in the help view. Each opening rebuilds the list and shows the first asset, and closing clears
 * the view.
 */
using UnityEngine;
using Data;
using Data.Json;
using Data.User;
using UserInterface.Generic;
using UserInterface.Help;

namespace UserInterface.Tab {
  public class HelpTabController : TabController {

    [SerializeField] GameObject m_PrefabHelpFileItem = null;
    /// <summary>
    /// Default colours that the inspector can override; backgrounds alternate with white by row.
    /// </summary>
    [SerializeField] Color m_ListBoxItemBackgroundColor  = new Color (0.972549f, 0.8901961f, 0.8980392f, 1);
    [SerializeField] Color m_ListBoxTextColor = new Color (0.5137255f, 0.19215687f, 0.2627451f, 1);

    [SerializeField] ListBox m_ListBoxHelpFiles = null;
    [SerializeField] HelpView m_HelpView = null;

    protected override void Awake () {
      base.Awake ();

      // Without Help access the object is deactivated, but the selection callback is still
      // registered.
      if ( !UserProfile.currentUser.HasTabAccess (TabPermission.Help)) {
        gameObject.SetActive ( false );
      }

      m_ListBoxHelpFiles.onSelectedItemCB += OnSelect_HelpFile;
    }

    protected override void OnOpen () {
      base.OnOpen ();

      PopulateHelpList ();

      // Each opening shows the first help asset, whatever was selected before.
      SetSelectedHelpFile ( AppData.helpAssets[ 0 ] );
    }

    void PopulateHelpList () {
      m_ListBoxHelpFiles.Clear ();

      for ( int i = 0; i < AppData.helpAssets.Count; i++ ) {
        m_ListBoxHelpFiles.AddItem ( CreateHelpFileItem ( AppData.helpAssets[ i ].title, i ) );
      }
    }

    /// <summary>
    /// The index drives the striping and is stored boxed as the row's user data, which
    /// OnSelect_HelpFile unboxes to find the asset.
    /// </summary>
    ListBoxItem CreateHelpFileItem ( string label, int itemIndex ) {
      ListBoxItem _item = ListBoxItem.Create ( m_PrefabHelpFileItem, label );
      _item.SetColor ( m_ListBoxTextColor, itemIndex % 2 == 0 ? m_ListBoxItemBackgroundColor : Color.white );
      _item.userData = itemIndex;
      return _item;
    }

    void OnSelect_HelpFile ( ListBoxItem item ) {
      int itemIndex = (int) item.userData;
      HelpAsset selectedHelpAsset = AppData.helpAssets[ itemIndex ];

      SetSelectedHelpFile ( selectedHelpAsset );
    }

    void SetSelectedHelpFile ( HelpAsset helpAsset ) {
      m_HelpView.SetHelp ( helpAsset );
    }

    protected override void OnClose () {
      base.OnClose ();

      m_HelpView.ClearHelp ();
    }
  }
}
