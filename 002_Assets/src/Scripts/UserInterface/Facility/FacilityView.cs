/*
 * Builds and drives the on-screen view of one facility. The static Create loads the
 * "Facility/FacilityView" prefab, parents it and calls Initialize. Initialize configures the
 * renderer, sizes the RectTransform to the facility bounds, hands off to the base entity setup and
 * gates dragging, rotating and moving on facility write access. Each frame, Update repaints the
 * selection colour and lock outline. Opening details creates an efficiency dialog whose facility
 * selections are re-raised through this view's own event, and later snapshot-date changes are
 * pushed into that dialog.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Data.Json;
using Data.Config;
using Data.User;
using UserInterface.Dialogs;
using UserInterface.Generic;
using Data;

namespace UserInterface.Facility
{
  public class FacilityView : EntityView
  {
    public UserFacility userFacility { get; private set; }

    //---------------------------------------------------------------
    // Serialized members
    //---------------------------------------------------------------
    [SerializeField] private FacilityRenderer m_FacilityRenderer;
    /// <summary>
    /// Outline traced around the facility vertices; it is shown only while the entity is locked.
    /// </summary>
    [SerializeField] private LineRendererUI   m_LockOutline;

    public event FacilityEfficiencyDialog.OnSelectFacilityCallback onSelectFacilityCB;

    /// <summary>
    /// Most recently opened details dialog. It stays null until OpenDetailsDialog succeeds, so
    /// OnChange_Date does nothing before then.
    /// </summary>
    private FacilityEfficiencyDialog m_FacilityDialog;

    public void Initialize(UserFacility userFacility,
                           DateTime     snapshotDate,
                           ContactPointController contactPointController,
                           Transform               labelContainer)
    {
      this.userFacility = userFacility;
      name = userFacility.nameA + " " + userFacility.nameB;

      //------------------------------
      // Initialize renderer
      //------------------------------
      m_FacilityRenderer.Initialize(userFacility, snapshotDate);
      // Turns off collision, interaction and the faded overlay on the renderer, and fixes the name
      // font size at 22.
      m_FacilityRenderer.detectCollisions = false;
      m_FacilityRenderer.interactable     = false;
      m_FacilityRenderer.showFadedOverlay = false;
      m_FacilityRenderer.nameFontSize     = 22;

      m_LockOutline.Initialize(userFacility.GetVertices());
      // The outline starts hidden; RefreshColor turns it on every frame while the entity is
      // locked.
      m_LockOutline.enabled = false;

      //------------------------------
      // Additional initialization
      //------------------------------

      GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, userFacility.GetBounds().width);
      // Width and height come from the facility bounds, so the view's rect matches the facility
      // footprint, e.g. bounds of 120 x 80 give a 120 x 80 rect.
      GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   userFacility.GetBounds().height);

      // Base setup gets the same "nameA nameB" text used for the GameObject name as its label.
      InitializeEntity(userFacility, snapshotDate, contactPointController, userFacility.nameA + " " + userFacility.nameB, labelContainer);
      
      this.DisableLabelForHangar(userFacility);

      // The chained assignment sets canDrag, then canRotate, to the write-access result; canMove
      // copies it, so users without facility write access can't move, drag or rotate the view.
      this.canRotate = this.canDrag = UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities);
      this.canMove = this.canRotate;
    }

    //-------------------------------------------------------------------------

    protected override void OnChange_Date()
    {
      // Forwards the current snapshot date to the last opened dialog, if any.
      m_FacilityDialog?.SetSnapshotDate(snapshotDate);
    }

    //-------------------------------------------------------------------------

    protected override void Update()
    {
      base.Update();
      // Repainting every frame keeps the colour in step with the Toggle and lock state without any
      // event wiring.
      RefreshColor();
    }

    public override void RefreshColor()
    {
      // A toggled-on (selected) view gets a cyan backing; otherwise it uses the shared facility
      // backing colour.
      if (GetComponent<Toggle>().isOn)
      {
        m_FacilityRenderer.backColor = new Color(0f, 1f, 1f, 1);
      }
      else
      {
        m_FacilityRenderer.backColor = AppConstants.facilityBackingColor;
      }
      m_LockOutline.enabled = userEntity.isLocked;
    }

    //-------------------------------------------------------------------------

    protected override Dialog OpenDetailsDialog()
    {
      if (BuildConfig.current.facilityHUDEnabled == false)
      {
        // Returns null both when this build has the facility HUD disabled and when write access is
        // missing; only the latter tells the user why.
        return null;
      }

      if (UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities) == false)
      {
        InfoDialog.Create(AppConstants.infoPrefix + "You need write-access to open facility details.", "OK");
        return null;
      }

      // Kept in a field so that OnChange_Date can update this dialog's snapshot date later.
      m_FacilityDialog = FacilityEfficiencyDialog.Create(userFacility, false, this.snapshotDate, m_LabelContainer.parent);
      m_FacilityDialog.onSelectFacilityCB += OnSelectFacility;
      return m_FacilityDialog;
    }

    private void OnSelectFacility(UserFacility facility)
    {
      onSelectFacilityCB?.Invoke(facility);
    }

    //---------------------------------------------------------------
    // Static methods
    //---------------------------------------------------------------

    public static FacilityView Create(UserFacility            userFacility,
                                      DateTime                snapshotDate,
                                      ContactPointController  contactPointController,
                                      Transform               parent = null,
                                      Transform               labelContainer = null)
    {
      // Requires a prefab at Resources path "Facility/FacilityView" carrying a FacilityView
      // component.
      GameObject go = Instantiate(Resources.Load<GameObject>("Facility/FacilityView"));
      go.transform.SetParent(parent);

      FacilityView facilityView = go.GetComponent<FacilityView>();
      // Initialize runs after parenting, so the RectTransform sizing applies under the new parent.
      facilityView.Initialize(userFacility, snapshotDate, contactPointController, labelContainer);

      return facilityView;
    }

  }
}
