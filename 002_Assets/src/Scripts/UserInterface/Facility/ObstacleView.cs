/*
 * Builds and colours the on-screen view of one obstacle. Create loads the "Facility/ObstacleView"
 * prefab and calls Initialize. Initialize sizes the view to the obstacle bounds at the snapshot
 * date, centres the entity renderer and builds a textured lock-fill polygon, plus an outline for
 * one obstacle type. RefreshColor picks renderer and fill colours from the Toggle state, the lock
 * flag, the user's status categories and whether a status panel is currently present. A details
 * dialog can be opened, and facility selections made in it are re-raised through this view's
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Data;
using Data.Json;
using Data.Config;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Generic;

namespace UserInterface.Facility
{
  public class ObstacleView : EntityView
  {
    public UserObstacle userObstacle { get; private set; }

    //---------------------------------------------------------------
    // Serialized members
    //---------------------------------------------------------------
    [SerializeField] private LineRendererUI     m_Outline;
    /// <summary>
    /// Textured polygon over the obstacle; it is enabled only while the entity is locked.
    /// </summary>
    [SerializeField] private PolygonRenderer    m_LockFill;

    public event ObstacleDetailsDialog.OnSelectFacilityCallback onSelectFacilityCB;

    //-------------------------------------------------------------------------

    public void Initialize(UserObstacle     userObstacle,
                           DateTime         snapshotDate,
                           ContactPointController contactPointController,
                           Transform        labelContainer)
    {
      //------------------------------
      // Initialize renderer
      //------------------------------
      this.userObstacle = userObstacle;
      name = userObstacle.description;

      //------------------------------
      // Additional initialization
      //------------------------------

      GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, userObstacle.GetBounds(snapshotDate).width);
      GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   userObstacle.GetBounds(snapshotDate).height);

      InitializeEntity(userObstacle, snapshotDate, contactPointController, userObstacle.description, labelContainer);
      // Negating the centre point shifts the drawn shape so the obstacle's centre sits at the view
      // origin.
      m_EntityRenderer.customOffset = -userObstacle.GetCenterPoint();
      float texScale = 1.0f;
      Vector2 size = userObstacle.GetBounds(snapshotDate).size;
      // The texture scale is 5% of the shorter side, e.g. bounds of 40 x 100 give 40 * 0.05 = 2.0.
      if (size.x < size.y) {
        texScale = size.x * 0.05f;
      } else {
        texScale = size.y * 0.05f;
      }
      // Throws if the user's status categories have no entry for the obstacle's status.
      StatusCategory statusCategory = UserProfile.currentUser.userPrefs.statusCategories[userObstacle.status];
      m_LockFill.Initialize(userObstacle.GetVertices(texScale), userObstacle.GetTriangles(), userObstacle.GetUVs(), userObstacle.GetTexture());
      m_LockFill.color = statusCategory.backgroundColor;
      m_LockFill.enabled = userEntity.isLocked;
      // Only obstacles whose type id equals 8 get an outline; on all others the outline is
      // disabled instead.
      if (userObstacle.obstacleType.id == 8) {
        m_Outline.Initialize(userObstacle.GetVertices());
      } else {
        m_Outline.enabled = false;
      }
      // These are copied after customOffset is set above, so the fill and outline line up with the
      // entity renderer.
      m_LockFill.customOffset = m_EntityRenderer.offset;
      m_Outline.customOffset = m_EntityRenderer.offset;
    }

    //-------------------------------------------------------------------------

    protected override void Update()
    {
      base.Update();
    }

    public override void RefreshColor()
    {
      // Without a logged-in user there are no preferences to look colours up in, so nothing is
      // changed.
      if (UserProfile.currentUser.isLoggedIn == false)
      {
        return;
      }
      // The scene is searched by name on every call; when this panel is present, selected views
      // keep their status colours instead of the cyan highlight.
      _setStatusMenu = GameObject.Find("PanelAircraftSetStatus");
      StatusCategory statusCategory = UserProfile.currentUser.userPrefs.statusCategories[userEntity.status];

      Color fill;
      if (GetComponent<Toggle>().isOn)
      {
        fill = new Color(0f, 1f, 1f, 1);
      }
      else
      {
        fill = statusCategory.backgroundColor;
      }

      // Locked obstacles draw the outline in the locked colour and show the status or selection
      // colour through the lock fill instead.
      if (userEntity.isLocked)
      {
        m_EntityRenderer.color = AppConstants.lockedColor;
        m_LockFill.color = fill;
        Toggle toggle = GetComponent<Toggle>();
        if (toggle.isOn && _setStatusMenu == null)
        {
          m_EntityRenderer.color = new Color(0f, 1f, 1f, 1);
        }
        // This overrides the fill set above: locked, selected, panel present ends with the locked
        // colour on the renderer and the status background in the fill, not cyan.
        if (toggle.isOn && _setStatusMenu != null)
        {
          statusCategory = UserProfile.currentUser.userPrefs.statusCategories[userEntity.status];
          m_EntityRenderer.color = AppConstants.lockedColor;
          m_LockFill.color = statusCategory.backgroundColor;
        }
      }
      else
      {
        // Unlocked views are cyan only when selected with no status panel present; otherwise they
        // show the status background colour.
        if (GetComponent<Toggle>().isOn && _setStatusMenu == null)
        {
          m_EntityRenderer.color = new Color(0f, 1f, 1f, 1);
        }
        else
        {
          statusCategory = UserProfile.currentUser.userPrefs.statusCategories[userEntity.status];
          m_EntityRenderer.color = statusCategory.backgroundColor;
        }
      }
      // Keeps the fill visible only while the entity is locked, whatever colour was chosen above.
      m_LockFill.enabled = userEntity.isLocked;
    }

    //-------------------------------------------------------------------------

    protected override Dialog OpenDetailsDialog()
    {
      // Returns null both when this build has the obstacle HUD disabled and when obstacle write
      // access is missing; only the latter shows a message.
      if (BuildConfig.current.obstacleHUDEnabled == false)
      {
        return null;
      }

      if (UserProfile.currentUser.HasWriteAccess(WritePermission.Obstacles) == false)
      {
        InfoDialog.Create(AppConstants.infoPrefix + "You need write-access to open obstacle details.", "OK");
        return null;
      }

      // The dialog is given the facility ID the obstacle belongs to at the current snapshot date;
      // it is not kept in a field, so later date changes don't reach it.
      ObstacleDetailsDialog dialog = ObstacleDetailsDialog.Create(userObstacle, userObstacle.GetFacilityID(this.snapshotDate), m_LabelContainer.parent);
      dialog.onSelectFacilityCB += OnSelectFacility;
      return dialog;
    }

    private void OnSelectFacility(UserFacility facility)
    {
      if (onSelectFacilityCB != null)
        onSelectFacilityCB(facility);
    }

    //-------------------------------------------------------------------------

    public static ObstacleView Create(UserObstacle           userObstacle,
                                      DateTime               snapshotDate,
                                      ContactPointController contactPointController,
                                      Transform              parent = null,
                                      Transform              labelContainer = null)
    {
      // Requires a prefab at Resources path "Facility/ObstacleView" carrying an ObstacleView
      // component.
      GameObject go = Instantiate(Resources.Load<GameObject>("Facility/ObstacleView"));
      go.transform.SetParent(parent);

      ObstacleView obstacleView = go.GetComponent<ObstacleView>();
      obstacleView.Initialize(userObstacle, snapshotDate, contactPointController, labelContainer);

      return obstacleView;
    }

  }
}
