/*
 * Shows one user aircraft in a facility view, building on EntityView. Create instantiates the
 * Facility/AircraftView prefab and parents it, then calls Initialize. Initialize hands the
 * aircraft, the snapshot date and a label built from the tagline preferences to InitializeEntity,
 * then places the three gear reticles and hides them. Dragging, rotating, moving and the details
 * dialog all depend on the current user's aircraft write access. The label text is rebuilt from
 * the preferences only when RefreshLabel is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Data.Json;
using Data.User;
using UserInterface.Dialogs;

namespace UserInterface.Facility
{
  public class AircraftView : EntityView
  {
    // What a line of the aircraft's label shows (UserPrefs.labelTagline1, 2 and 3)
    public enum LabelData
    {
      Tail,
      Type,
      Owner,
      Status,
      Purpose,
      Notes
    }

    // The label's size (UserPrefs.labelTagSize), as EntityView scales the label
    public enum LabelSize
    {
      Small,
      Medium,
      Large,
      ExtraLarge
    }

    /// <summary>
    /// RetrieveLabelString returns this for a tagline with no matching LabelData, and GetLabel
    /// drops lines equal to it, so a bad tagline value only omits a line.
    /// </summary>
    private const string k_NotImplemented = "NOT_IMPLEMENTED";

    public UserAircraft userAircraft { get; private set; }

    //---------------------------------------------------------------
    // Serialized members
    //---------------------------------------------------------------
    // TruTow reticles on the landing gear
    [SerializeField] private Image m_NoseGearReticle;
    [SerializeField] private Image m_LeftGearReticle;
    [SerializeField] private Image m_RightGearReticle;

    public bool activeTruTow { get; private set; }

    // The aircraft type has no landing gear data: its reticles stand at the default gear positions, in red
    public bool redReticle
    {
      get { return !userAircraft.aircraftModel.hasLandingGear; }
    }

    public void Initialize(UserAircraft userAircraft,
                           DateTime     snapshotDate,
                           ContactPointController contactPointController,
                           Transform    labelContainer)
    {
      this.userAircraft = userAircraft;
      name = userAircraft.tail;

      InitializeEntity(userAircraft, snapshotDate, contactPointController, GetLabel(userAircraft), labelContainer);

      //------------------------------
      // TruTow reticles
      //------------------------------
      AircraftModel model = userAircraft.aircraftModel;
      InitializeReticle(m_NoseGearReticle,  model.noseGearPosition);
      InitializeReticle(m_LeftGearReticle,  model.leftGearPosition);
      InitializeReticle(m_RightGearReticle, model.rightGearPosition);
      // TruTow starts off for each new view, so all three reticles stay hidden until
      // SetTruTow(true).
      SetTruTow(false);

      this.canRotate = this.canDrag = UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft);
      // canMove copies canRotate, so dragging, rotating and moving all follow the same
      // write-access check.
      this.canMove = this.canRotate;
    }

    private void InitializeReticle(Image reticle, Vector2 gearPosition)
    {
      reticle.rectTransform.anchoredPosition = gearPosition;
      // The colour is set once, at initialization, from whether the model has landing gear data.
      reticle.color = redReticle ? Color.red : Color.white;
    }

    //-------------------------------------------------------------------------

    public void SetTruTow(bool isOn)
    {
      activeTruTow = isOn;
      m_NoseGearReticle.gameObject.SetActive(isOn);
      m_LeftGearReticle.gameObject.SetActive(isOn);
      m_RightGearReticle.gameObject.SetActive(isOn);
    }

    public void RefreshLabel()
    {
      m_txtLabel.text = GetLabel(userAircraft);
    }

    // The label's lines: the taglines chosen in the preferences
    private static string GetLabel(UserAircraft userAircraft)
    {
      UserPrefs prefs = UserProfile.currentUser.userPrefs;
      List<string> lines = new List<string>();
      // Taglines are tried in the order 1, 2, 3. For example, taglines Tail, 99 and Owner with an
      // empty owner give just the tail, because 99 is no LabelData and empty lines are skipped.
      // The label therefore never has blank lines.
      foreach (int labelData in new[] { prefs.labelTagline1, prefs.labelTagline2, prefs.labelTagline3 })
      {
        string line = RetrieveLabelString(labelData, userAircraft);
        if (!string.IsNullOrEmpty(line) && line != k_NotImplemented)
        {
          lines.Add(line);
        }
      }
      return string.Join("\n", lines);
    }

    // The aircraft's text for a LabelData value; "NOT_IMPLEMENTED" for a value that has none
    public static string RetrieveLabelString(int labelData, UserAircraft userAircraft)
    {
      // This check comes before the null test, so an undefined value gives the marker even without
      // an aircraft, while a defined one with no aircraft gives an empty string.
      if (!Enum.IsDefined(typeof(LabelData), labelData))
      {
        return k_NotImplemented;
      }
      if (userAircraft == null)
      {
        return string.Empty;
      }

      switch ((LabelData)labelData)
      {
        case LabelData.Tail:
          return userAircraft.tail;
        case LabelData.Type:
          return userAircraft.aircraftModel.make.makeName + " " + userAircraft.aircraftModel.modelName;
        case LabelData.Owner:
          return userAircraft.owner;
        case LabelData.Status:
          // The status number indexes the user's status categories, so the label shows the
          // category's name rather than the number.
          return UserProfile.currentUser.userPrefs.statusCategories[userAircraft.status].statusName;
        case LabelData.Purpose:
          return userAircraft.purpose;
        case LabelData.Notes:
          return userAircraft.generalNotes;
        default:
          return k_NotImplemented;
      }
    }

    //-------------------------------------------------------------------------

    protected override Dialog OpenDetailsDialog()
    {
      // Without write access, an info dialog is shown and null is returned instead of a details
      // dialog.
      if (UserProfile.currentUser.HasWriteAccess(WritePermission.Aircraft) == false)
      {
        InfoDialog.Create(AppConstants.infoPrefix + "You need write-access to open aircraft details.", "OK");
        return null;
      }

      return AircraftDetailsDialog.Create(userAircraft, this.snapshotDate, m_LabelContainer.parent);
    }

    //---------------------------------------------------------------
    // Static methods
    //---------------------------------------------------------------

    public static AircraftView Create(UserAircraft           userAircraft,
                                      DateTime               snapshotDate,
                                      ContactPointController contactPointController,
                                      Transform              parent = null,
                                      Transform              labelContainer = null)
    {
      GameObject go = Instantiate(Resources.Load<GameObject>("Facility/AircraftView"));
      // SetParent keeps the world position by default. A null parent leaves the view at the scene
      // root.
      go.transform.SetParent(parent);

      AircraftView aircraftView = go.GetComponent<AircraftView>();
      aircraftView.Initialize(userAircraft, snapshotDate, contactPointController, labelContainer);

      return aircraftView;
    }
  }
}
