/*
 * Displays one entity on a facility layout and lets the user edit it. It draws the entity's
 * polygon and places it from the user entity's hourly snapshot. Dragging or the arrow keys move
 * it, and Left Shift or a two-finger touch rotates it, with each change written back to the user
 * entity. Every frame, Update keeps the label on the entity and then runs rotation, keyboard
 * movement and, while the entity is selected with collision detection on, contact and
 * closest-point checks against other aircraft, obstacles and facility walls. Selection comes from
 * the attached Toggle through OnValueChanged_Toggle, which drives the outline, the color and
 * analytics tracking. InitializeEntity must run before Update, because the per-frame code reads
 * the userEntity and renderer it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.User;
using Systems.Analytics;
using Data.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UserInterface.Dialogs;
using UserInterface.Generic;
using UserInterface.Tab;
using Object = UnityEngine.Object;

namespace UserInterface.Facility
{
    /// <summary>
    /// Subclasses supply the details dialog and can react to date changes; listeners subscribe to
    /// the selection, change and pointer events to respond to edits.
    /// </summary>
    public abstract class EntityView
        : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public delegate void OnEntityCallback(EntityView entity);
        /// <summary>
        /// Raised only when the toggle turns on while not already selected; onDeselectedEntityCB is
        /// raised whenever it turns off.
        /// </summary>
        public event OnEntityCallback onSelectedEntityCB;
        public event OnEntityCallback onDeselectedEntityCB;
        /// <summary>
        /// Raised when a rotation ends, when a drag ends with every guard passing, when the details
        /// dialog closes, or through OnChangedEntity.
        /// </summary>
        public event OnEntityCallback onChangedEntityCB;
        /// <summary>
        /// Raised on every click while interactable, and at the start of every OnEndDrag before its
        /// guards run.
        /// </summary>
        public event OnEntityCallback onPointerUpCB;

        [SerializeField] public LineRendererUI m_CollisionOutline;
        [SerializeField] public float m_CollisionLineThickness = 3f;
        [SerializeField] private Transform m_LabelTransform;
        [SerializeField] protected TextMeshProUGUI m_txtLabel;
        /// <summary>
        /// Multiplies the preference-based label scale, both at initialization and every frame.
        /// </summary>
        public float labelSizeMod = 1;

        /// <summary>
        /// canDrag gates mouse or touch dragging and rotation; canMove gates only arrow-key
        /// movement.
        /// </summary>
        public bool canDrag { get; protected set; } = true;
        public bool canMove { get; protected set; } = true;
        public bool canRotate { get; protected set; } = true;

        private FacilitiesTabController m_facilitiesTabController;
        public RectTransform rectTransform { get; private set; }
        public PolygonRenderer m_EntityRenderer;
        private ContactPointController m_ContactPointController;
        protected Transform m_LabelContainer;
        /// <summary>
        /// Stored unchanged; SetSnapshotDate truncates a copy to the hour for its own lookup, while
        /// the rotation, position and collision code pass this full value.
        /// </summary>
        public DateTime snapshotDate { get; private set; }
        public UserEntity userEntity { get; private set; }

        private Dialog m_DetailsDialog;

        private bool m_IsUserRotating = false;
        /// <summary>
        /// Holds the angle sampled on the previous frame, so each frame rotates by the difference
        /// rather than by the angle itself.
        /// </summary>
        private float m_DragStartRotation = 0f;

        private Vector2 m_DragStartPosition = Vector2.zero;

        private bool m_IsUserMoving = false;
        /// <summary>
        /// Seconds left after the last arrow press before the synthetic keyboard drag is ended.
        /// </summary>
        private float m_MovingServerTimer = 0f;
        /// <summary>
        /// Synthetic pointer position built up in steps of one per arrow press; it starts at zero
        /// for each keyboard drag.
        /// </summary>
        private Vector2 m_MovingTargetPosition = Vector2.zero;

        private bool m_IsSelected = false;
        protected GameObject _setStatusMenu;

        [SerializeField] public Toggle EntityToggle;

        /// <summary>
        /// Turning detection on shows the outline only if the entity is already selected; turning
        /// it off hides the outline and contact points at once.
        /// </summary>
        public bool detectCollisions
        {
            get => m_DetectCollisions;
            set
            {
                m_DetectCollisions = value;

                if (m_DetectCollisions)
                {
                    if (m_IsSelected)
                    {
                        ShowCollisionOutline();
                    }

                    return;
                }

                m_CollisionOutline.gameObject.SetActive(false);
                m_ContactPointController.HideContactPoints();
            }
        }

        private bool m_DetectCollisions = false;

        /// <summary>
        /// Mirrors the flag onto the Toggle, and turning it off also sets isOn to false, so a
        /// non-interactable entity cannot stay toggled on.
        /// </summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;

                GetComponent<Toggle>().interactable = value;

                if (!value)
                {
                    GetComponent<Toggle>().isOn = false;
                }
            }
        }

        private bool m_Interactable;


        public int m_changedEntityActionType;

        /// <summary>
        /// The order matters here. userEntity must be assigned before SetSnapshotDate reads its
        /// snapshot, and the renderer must be initialized before its offset is copied to the
        /// collision outline. RefreshColor comes last because it needs both the renderer and
        /// userEntity.
        /// </summary>
        protected void InitializeEntity(UserEntity userEntity, DateTime snapshotDate, ContactPointController contactPointController, string label, Transform labelContainer)
        {
            this.userEntity = userEntity;
            this.m_LabelContainer = labelContainer;
            this.m_ContactPointController = contactPointController;


            EntityToggle = GetComponent<Toggle>();
            rectTransform = GetComponent<RectTransform>();

            m_EntityRenderer = GetComponent<PolygonRenderer>();
            m_EntityRenderer.Initialize(userEntity.GetVertices(), userEntity.GetTriangles(), userEntity.GetUVs(), userEntity.GetTexture());

            // The polygon is drawn from the entity's vertices at unit scale, whatever scale the
            // object had before.
            transform.localScale = Vector3.one;

            SetSnapshotDate(snapshotDate);

            m_CollisionOutline.Initialize(userEntity.GetLocalCollisionVertices(), m_CollisionLineThickness);
            m_CollisionOutline.gameObject.SetActive(false);
            m_CollisionOutline.customOffset = m_EntityRenderer.offset;

            // The label lives in a separate container with identity rotation, so it stays upright
            // while the entity rotates; Update keeps its position matched.
            m_LabelTransform.SetParent(labelContainer);
            m_LabelTransform.rotation = Quaternion.identity;
            m_LabelTransform.position = this.transform.position;
            // labelTagSize 0 to 3 maps to scales 0.6, 0.9, 1.3 and 1.7, times labelSizeMod; for
            // example, size 2 with labelSizeMod 0.5 gives 0.65. Any other value leaves the scale
            // as it was.
            if (UserProfile.currentUser.userPrefs.labelTagSize == 0) {
                m_LabelTransform.localScale = new Vector3(.6f, .6f) * labelSizeMod;
            } else if (UserProfile.currentUser.userPrefs.labelTagSize == 1) {
                m_LabelTransform.localScale = new Vector3(.9f, .9f) * labelSizeMod;
            } else if (UserProfile.currentUser.userPrefs.labelTagSize == 2) {
                m_LabelTransform.localScale = new Vector3(1.3f, 1.3f) * labelSizeMod;
            } else if (UserProfile.currentUser.userPrefs.labelTagSize == 3) {
                m_LabelTransform.localScale = new Vector3(1.7f, 1.7f) * labelSizeMod;
            }
            m_txtLabel.text = label;

            RefreshColor();
        }

        protected void DisableLabelForHangar(UserFacility userFacility)
        {
            // Only Hangar facilities hide the label; other types leave it visible.
            if (userFacility.type == UserFacility.Type.Hangar)
            {
                m_LabelTransform.gameObject.SetActive(false);
            }
        }

        public void SetSnapshotDate(DateTime date)
        {
            snapshotDate = date;
            // Drops minutes and seconds so the lookup uses the hourly snapshot; 14:37:12 becomes
            // 14:00:00.
            DateTime actualSnapshotDate = new DateTime(snapshotDate.Year, snapshotDate.Month, snapshotDate.Day, snapshotDate.Hour, 0, 0);
            UserEntitySnapshot snapshot = userEntity.GetSnapshot(actualSnapshotDate);
            GetComponent<RectTransform>().anchoredPosition = snapshot.Position;
            GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, snapshot.Rotation);
            // Hook called after the position and rotation are applied, so overrides see the entity
            // already placed for the new date.
            OnChange_Date();
        }

        protected virtual void OnChange_Date()
        {
        }

        protected virtual void Update()
        {
            // Runs before the null check, so the label keeps following the entity even when there
            // are no preferences.
            m_LabelTransform.position = this.transform.position;

            // Without preferences, this frame skips the label scaling, rotation, movement and
            // collision steps.
            if (UserProfile.currentUser.userPrefs == null)
            {
                return;
            }
            
            // Recomputed every frame so a change to the label size preference takes effect live;
            // any exception here is logged, and the rest of Update still runs.
            try {
                if (UserProfile.currentUser.userPrefs.labelTagSize == 0) {
                    m_LabelTransform.localScale = new Vector3(.6f, .6f) * labelSizeMod;
                } else if (UserProfile.currentUser.userPrefs.labelTagSize == 1) {
                    m_LabelTransform.localScale = new Vector3(.9f, .9f) * labelSizeMod;
                } else if (UserProfile.currentUser.userPrefs.labelTagSize == 2) {
                    m_LabelTransform.localScale = new Vector3(1.3f, 1.3f) * labelSizeMod;
                } else if (UserProfile.currentUser.userPrefs.labelTagSize == 3) {
                    m_LabelTransform.localScale = new Vector3(1.7f, 1.7f) * labelSizeMod;
                }
            } catch (Exception e) {
                Debug.LogError(e.ToString());
            }
            

            // Rotation and movement run before the collision step, so the collision points reflect
            // this frame's transform.
            UpdateRotation();
            UpdatePosition();
            UpdateCollision();
        }

        /// <summary>
        /// Each failed guard ends any rotation in progress, which commits the angle and notifies
        /// listeners once. Rotation needs the toggle on, canDrag, no UI element selected in the
        /// event system, and either Left Shift held or exactly two touches.
        /// </summary>
        private void UpdateRotation()
        {

            if (!canRotate)
            {
                EndRotation();
                return;
            }

            if (!interactable)
            {
                EndRotation();
                return;
            }

            if (userEntity.isLocked)
            {
                EndRotation();
                return;
            }

            bool shouldRotate = GetComponent<Toggle>().isOn;
            shouldRotate &= canDrag;
            shouldRotate &= EventSystem.current.currentSelectedGameObject == null;
            if ((!Input.GetKey(KeyCode.LeftShift) && Input.touchCount != 2) || !shouldRotate)
            {
                EndRotation();
                return;
            }

            RectTransform rectTransform = GetComponent<RectTransform>();
            // On the first frame of a rotation only the reference angle is recorded, so the entity
            // does not jump to the pointer's absolute angle.
            if (!m_IsUserRotating)
            {
                m_IsUserRotating = true;
                if(AppConstants.useMobileControls && Input.touchCount == 2)
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, (Input.touches[1].position - Input.touches[0].position).normalized);
                else
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, ((Vector2)Input.mousePosition - (Vector2)rectTransform.position).normalized);
            }

            // Pressing an arrow shifts the reference angle, so that frame rotates the opposite
            // way. With the pointer still, Left Arrow gives rotateAmount +0.5, Right Arrow -0.5,
            // Up Arrow +1 and Down Arrow -1. UpdatePosition ignores arrows while Shift is held, so
            // they rotate instead of move.
            if (Input.GetKeyDown(KeyCode.LeftArrow)) m_DragStartRotation -= 0.5f;
            if (Input.GetKeyDown(KeyCode.RightArrow)) m_DragStartRotation += 0.5f;
            if (Input.GetKeyDown(KeyCode.UpArrow)) m_DragStartRotation -= 1f;
            if (Input.GetKeyDown(KeyCode.DownArrow)) m_DragStartRotation += 1f;
            
            // With mobile controls and two touches, the angle of the line between the touches
            // replaces the angle from the entity's pivot to the mouse.
            float currRotation = Vector2.SignedAngle(Vector2.up, ((Vector2)Input.mousePosition - (Vector2)rectTransform.position).normalized);
            if(AppConstants.useMobileControls && Input.touchCount == 2)
                currRotation = Vector2.SignedAngle(Vector2.up, (Input.touches[1].position - Input.touches[0].position).normalized);
            
            // SignedAngle stays within -180 to 180. Going from 30 to 34 rotates by 4, and a wrap
            // from 179 to -179 gives -358, which is the same orientation as +2.
            float rotateAmount = currRotation - m_DragStartRotation;
            m_DragStartRotation = currRotation;
            rectTransform.Rotate(0, 0, rotateAmount);
            // The rotation is written to the entity every frame, but listeners hear of it only
            // when EndRotation runs.
            userEntity.SetRotation(snapshotDate, this.rectTransform.localEulerAngles.z);
        }

        private void EndRotation()
        {
            // This early return lets the guard paths in UpdateRotation call EndRotation every
            // frame without raising onChangedEntityCB again and again.
            if (!m_IsUserRotating)
            {
                return;
            }

            m_IsUserRotating = false;
            userEntity.SetRotation(snapshotDate, this.rectTransform.localEulerAngles.z);
            if (onChangedEntityCB != null)
            {
                onChangedEntityCB(this);
            }
        }

        private void UpdatePosition()
        {
            // Arrow keys stand in for a drag: a synthetic begin at zero, then an OnDrag to the
            // built-up target for each press. Because OnDrag moves by the difference, each press
            // moves the entity one unit of transform.position.
            bool shouldMove = Input.GetKeyDown(KeyCode.LeftArrow) ||
                              Input.GetKeyDown(KeyCode.RightArrow) ||
                              Input.GetKeyDown(KeyCode.DownArrow) ||
                              Input.GetKeyDown(KeyCode.UpArrow);
            shouldMove &= !Input.GetKey(KeyCode.LeftShift);
            shouldMove &= EventSystem.current.currentSelectedGameObject == null;
            shouldMove &= canMove;
            
            if (m_IsSelected && shouldMove)
            {
                // Each press resets the timer to one second. After one second without a press, a
                // single OnEndDrag fires, so a burst of presses gives one end-of-drag
                // notification.
                m_MovingServerTimer = 1;

                if (!m_IsUserMoving)
                {
                    m_IsUserMoving = true;

                    PointerEventData beginData = new PointerEventData(null);
                    beginData.button = PointerEventData.InputButton.Left;
                    beginData.position = Vector2.zero;
                    // Resetting the target to the same zero as the begin position means the first
                    // press moves exactly one unit; for example, Right then Up sends (1,0) and
                    // then (1,1).
                    m_MovingTargetPosition = Vector2.zero;

                    OnBeginDrag(beginData);
                }

                if (Input.GetKeyDown(KeyCode.LeftArrow)) m_MovingTargetPosition.x -= 1;
                if (Input.GetKeyDown(KeyCode.RightArrow)) m_MovingTargetPosition.x += 1;
                if (Input.GetKeyDown(KeyCode.UpArrow)) m_MovingTargetPosition.y += 1;
                if (Input.GetKeyDown(KeyCode.DownArrow)) m_MovingTargetPosition.y -= 1;

                PointerEventData movingData = new PointerEventData(null);
                movingData.button = PointerEventData.InputButton.Left;
                movingData.position = m_MovingTargetPosition;

                OnDrag(movingData);
            }
            else if (m_IsUserMoving && m_MovingServerTimer > 0)
            {
                // Counts down only while no arrow is pressed.
                m_MovingServerTimer -= Time.deltaTime;

                if (m_MovingServerTimer <= 0)
                {
                    m_IsUserMoving = false;

                    PointerEventData endData = new PointerEventData(null);
                    endData.button = PointerEventData.InputButton.Left;

                    OnEndDrag(endData);
                }
            }
        }

        private void UpdateCollision()
        {
            // Collision work runs only while the entity is both selected and has detection on.
            if (!detectCollisions)
            {
                return;
            }

            if (!m_IsSelected)
            {
                return;
            }

            UserEntitySnapshot userEntitySnapshot = userEntity.GetSnapshot(snapshotDate);

            List<Vector2> contactPoints = new List<Vector2>();

            // Get contact points against other aircraft
            foreach (UserAircraft userAircraft in UserProfile.currentUser.userAircraft)
            {
                // Facility IDs are taken at the snapshot date, so only entities in the same
                // facility at that time are checked; the entity is excluded by its own id.
                uint otherFacilityId = userAircraft.GetFacilityID(snapshotDate);
                if (otherFacilityId == userEntitySnapshot.FacilityID)
                {
                    Debug.Log($"otherfaciliy: {otherFacilityId} currentFacility: {userEntitySnapshot.FacilityID} ");
                }
                if (otherFacilityId == userEntitySnapshot.FacilityID && userAircraft.id != userEntity.id)
                {
                    // The collision buffer preference is passed negated here, as in every
                    // collision call in this view.
                    contactPoints.AddRange(userEntity.GetContactPoints(snapshotDate, userAircraft, -UserProfile.currentUser.userPrefs.collisionBuffer));
                }
            }

            // Get contact points against obstacles
            foreach (UserObstacle userObstacle in UserProfile.currentUser.userObstacles)
            {
                if (userObstacle.GetFacilityID(snapshotDate) == userEntitySnapshot.FacilityID && userObstacle.id != userEntity.id)
                {
                    contactPoints.AddRange(userEntity.GetContactPoints(snapshotDate, userObstacle, -UserProfile.currentUser.userPrefs.collisionBuffer));
                }
            }

            // Get contact points against facility walls
         
            LineRendererUI.Line[] wallLines = UserProfile.currentUser.GetUserFacilityByID(userEntitySnapshot.FacilityID).GetWalls(0, 0);
            contactPoints.AddRange(userEntity.GetContactPoints(snapshotDate, wallLines, -UserProfile.currentUser.userPrefs.collisionBuffer));

            // Add contact points to render

            for (int i = 0; i < contactPoints.Count; i++)
            {
                // The returned points are treated as local to the parent and converted to world
                // space for the contact point controller.
                contactPoints[i] = this.transform.parent.TransformPoint(contactPoints[i]);
            }


            m_ContactPointController.SetContactPoints(contactPoints.ToArray());

            // Get closest points against other aircraft and obstacles

            List<UserEntity> entities =
                new List<UserEntity>(
                    UserProfile.currentUser.userAircraft.Count + UserProfile.currentUser.userObstacles.Count);

            entities.AddRange(UserProfile.currentUser.userAircraft);
            entities.AddRange(UserProfile.currentUser.userObstacles);
            

            // Aircraft and obstacles are combined into one list and filtered by the same
            // facility-and-not-self rule used for the contact points.
            entities = entities.FindAll((UserEntity entity) => {
                uint entityFacilityId = entity.GetFacilityID(snapshotDate);

                return entityFacilityId == userEntitySnapshot.FacilityID &&
                   entity.id != userEntity.id;   
            });
            
            Vector2[] closestPoints = userEntity.GetClosestCollisionPoints(
                snapshotDate, entities.ToArray(), wallLines, -UserProfile.currentUser.userPrefs.collisionBuffer);

            // The distance is measured before the points are converted to world space, so it is in
            // layout units; it is then converted from feet to the user's preferred unit.
            float closestDistance = 0;
            if (closestPoints.Length >= 2)
            {
                closestDistance = (closestPoints[1] - closestPoints[0]).magnitude;
            }

            for (int i = 0; i < closestPoints.Length; i++)
            {
                closestPoints[i] = this.transform.parent.TransformPoint(closestPoints[i]);
            }

            closestDistance = UserProfile.currentUser.userPrefs.ConvertFeetToPreferredUnit(closestDistance);
            
            // A distance of zero, from fewer than two points or from touching points, clears the
            // closest-point display. "N2" gives two decimals, so 12.345 shows as 12.35.
            if(closestDistance > 0)
                m_ContactPointController.SetClosestPoints(closestPoints, closestDistance.ToString("N2"));
            else
                m_ContactPointController.SetClosestPoints(new Vector2[] { }, "");
        }

        /// <summary>
        /// May return null; ToggleDetailsDialog subscribes to the close event only when a dialog
        /// was opened.
        /// </summary>
        protected abstract Dialog OpenDetailsDialog();

        public void OnValueChanged_Toggle(bool isOn)
        {
            // A repeated "on" while already selected is ignored, so the selection event and
            // tracking do not restart; "off" is always processed.
            if (m_IsSelected && isOn) return;
            
            m_IsSelected = isOn;

            if (isOn)
            {
                if (detectCollisions)
                {
                    ShowCollisionOutline();
                }
                onSelectedEntityCB?.Invoke(this);
                // Tracking is keyed by the facility the entity is in at the current snapshot date
                // and is ended on deselection or destroy.
                TeldelixAnalytics.BeginTrackFacilityMovement(this.userEntity.GetFacilityID(this.snapshotDate));
            }
            else
            {
                m_ContactPointController.HideContactPoints();
                m_CollisionOutline.gameObject.SetActive(false);
                onDeselectedEntityCB?.Invoke(this);
                TeldelixAnalytics.EndTrackFacilityMovement();
            }
            
            RefreshColor();
        }

        public void ShowCollisionOutline()
        {
            // The outline is rebuilt from the current buffer each time it is shown, so a change to
            // the buffer applies on the next show; the renderer's offset keeps it aligned with the
            // polygon.
            m_CollisionOutline.Initialize(userEntity.GetLocalCollisionVertices(-UserProfile.currentUser.userPrefs.collisionBuffer), m_CollisionLineThickness);
            m_CollisionOutline.gameObject.SetActive(true);
            m_CollisionOutline.customOffset = m_EntityRenderer.offset;
        }
        
        

        /// <summary>
        /// Colors are checked in order: the locked color first, then cyan if the toggle is on and
        /// no object named "PanelAircraftSetStatus" exists, and otherwise the background color of
        /// the entity's status category.
        /// </summary>
        public virtual void RefreshColor()
        {
            _setStatusMenu = GameObject.Find("PanelAircraftSetStatus");
            if (GetComponent<Toggle>().isOn) m_EntityRenderer.color = new Color(0, 1, 1, 1);
            
            if (userEntity.isLocked)
            {
                m_EntityRenderer.color = AppConstants.lockedColor;
            }
            else if (GetComponent<Toggle>().isOn && _setStatusMenu == null)
            {
                m_EntityRenderer.color = new Color(0, 1, 1, 1);
            }
            else
            {
                StatusCategory statusCategory = UserProfile.currentUser.userPrefs.statusCategories[userEntity.status];
                m_EntityRenderer.color = statusCategory.backgroundColor;
            }
        }

        public void OnBeginDrag(PointerEventData evData)
        {
            if (evData.button != PointerEventData.InputButton.Left) return;
            if (!interactable) return;
            if (!canDrag) return;

            // Only records where the drag starts; OnDrag does the moving.
            m_DragStartPosition = evData.position;
        }

        public void OnDrag(PointerEventData evData)
        {
            if (evData.button != PointerEventData.InputButton.Left) return;
            if (!interactable) return;
            if (!canDrag) return;
            if (userEntity.isLocked) return;
            // With mobile controls, an entity must already be selected before dragging moves it.
            if (AppConstants.useMobileControls && !m_IsSelected) return;
            // Moves by the change since the last event, then advances the start. A start at
            // (100,50) and an event at (110,45) move the entity by (10,-5).
            Vector2 deltaMove = evData.position - m_DragStartPosition;

            m_DragStartPosition = evData.position;

            this.transform.position += new Vector3(deltaMove.x, deltaMove.y, 0);
            userEntity.SetPosition(snapshotDate, rectTransform.anchoredPosition);
            
        }

        public void OnEndDrag(PointerEventData evData)
        {
            // This assignment and onPointerUpCB happen before the guards, so they run even for
            // ignored drags, such as a right-button drag or one on a locked entity.
            userEntity.EntityChangeType = 3;
            onPointerUpCB?.Invoke(this);

            if (evData.button != PointerEventData.InputButton.Left) return;
            if (!interactable) return;
            if (!canDrag) return;
            if (userEntity.isLocked) return;
            if (AppConstants.useMobileControls && !m_IsSelected) return;
            
            // Listeners and analytics hear of the drag only when every guard passes.
            onChangedEntityCB?.Invoke(this);
            TeldelixAnalytics.TrackFacilityMovement();
        }

        public void OnChangedEntity()
        {
            if (onChangedEntityCB != null)
            {
                onChangedEntityCB(this);
            }
        }

        /// <summary>
        /// Any click while interactable raises onPointerUpCB; a right click, or a left click with
        /// either Control key, also toggles the actions menu.
        /// </summary>
        public void OnPointerClick(PointerEventData evData)
        {
            if (!interactable) return;
            onPointerUpCB?.Invoke(this);
            if (evData.button == PointerEventData.InputButton.Right ||
                (evData.button == PointerEventData.InputButton.Left &&
                 (Input.GetKey(KeyCode.LeftControl) || 
                  Input.GetKey(KeyCode.RightControl))))
            {
                ToggleAircraftActionsMenu();
            }
        }

        /// <summary>
        /// The long-press equivalent of a right click, active only with mobile controls.
        /// </summary>
        public void OnHold_Entity()
        {
            if (!AppConstants.useMobileControls) return;
            if (!interactable) return;
            ToggleAircraftActionsMenu();
        }

        /// <summary>
        /// Finds the scene objects by name, so each named object and its component must exist.
        /// SetIsOnWithoutNotify marks the toggle on without running OnValueChanged_Toggle, so no
        /// selection event or tracking starts here.
        /// </summary>
        private void ToggleAircraftActionsMenu()
        {
            bool menuExpanded = GameObject.Find("PanelLeftAndCentralPanels").GetComponent<CurrentToggleState>()
                .MenuPanelExpanded;

            SelectorTabsController selectorTabsController =  menuExpanded ? 
                GameObject.Find("PanelExpandedTabSelectorIcons").GetComponent<SelectorTabsController>() :
                GameObject.Find("PanelTabSelectorIconsOnly").GetComponent<SelectorTabsController>();
            
            if (SelectorTabsController.CurrentPanels == SelectorTabsController.panels.FORECASTER)
            {

                // Open the little menu next to the entity
                ForecasterHangarController hangarController =
                    GameObject.Find("Hangar Rendering").GetComponent<ForecasterHangarController>();

                // In the forecaster panel, clicking an entity that is not the hangar's selected
                // view turns off the aircraft details instead of opening a menu.
                if (hangarController.SelectedEntityView != this)
                {
                    Debug.Log("Turning off aircraft details");
                    hangarController.TurnOffAircraftDetails();
                    return;
                }
                
                this.GetComponent<Toggle>().SetIsOnWithoutNotify(true);

                hangarController.SelectedEntityView = this;
                hangarController.ToggleAircraftActionsMenu();
                RefreshColor();
            }
            else
            {

                FacilityController facilityController =
                    GameObject.Find("NewFacilities").GetComponent<FacilityController>();
                
                // Outside the forecaster panel, an entity that is not the selected view does
                // nothing.
                if (facilityController.SelectedEntityView != this)
                {
                    return;
                }

                this.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
                
                facilityController.SelectedEntityView = this;
                facilityController.ToggleAircraftActionsMenu();
                RefreshColor();

            }


            

        }

        private void ToggleDetailsDialog()
        {
            // Closing the dialog runs OnClosed_DetailsDialog, which clears the reference, so the
            // next call opens a new dialog.
            if (m_DetailsDialog != null)
            {
                m_DetailsDialog.Close();
            }
            else
            {
                m_DetailsDialog = OpenDetailsDialog();

                if (m_DetailsDialog != null)
                {
                    m_DetailsDialog.onCloseDialogCB += OnClosed_DetailsDialog;
                }
            }
        }

        private void OnClosed_DetailsDialog(Dialog dlg)
        {
            // Close events from any other dialog are ignored; closing this one unsubscribes,
            // clears the reference and notifies change listeners.
            if (m_DetailsDialog != dlg) return;

            m_DetailsDialog.onCloseDialogCB -= OnClosed_DetailsDialog;
            m_DetailsDialog = null;

            OnChangedEntity();
        }

        protected virtual void OnDestroy()
        {
            if (m_DetailsDialog != null)
            {
                m_DetailsDialog.Close();
            }

            
            // The label was moved into another container, so destroying this object would not
            // remove it.
            Object.Destroy(m_LabelTransform.gameObject);

            // Contact points and tracking belong to the selected entity, so they are cleared only
            // if this one was selected.
            if (m_IsSelected)
            {
                m_ContactPointController.HideContactPoints();
                TeldelixAnalytics.EndTrackFacilityMovement();
            }
        }
    }
}
