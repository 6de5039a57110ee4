/*
 * Draws one facility as a pannable, zoomable UI plan and fills it with facility, obstacle and
 * aircraft views for a snapshot date. Awake must run first, because it builds every child renderer
 * and container the other methods use. Initialize then lays out the polygon backing, the masked
 * background image, the grids, safety lines, walls, doors and name label, and calls
 * CreateEntities. Each entity view joins one ToggleGroup and reports selection, change and pointer
 * events back here, and these are raised again through the public events. Refresh and
 * SetSnapshotDate rebuild the entities from the stored facility ID and date, and Update turns
 * mouse, keyboard and touch input into panning and zooming.
 */
#region Imports
using Data;
using Data.Json;
using Data.User;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UserInterface.Dialogs;
using UserInterface.Generic;
using static UserInterface.Generic.LineRendererUI;
#endregion Imports

namespace UserInterface.Facility
{
    public class FacilityRenderer : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region Events

        /// <summary>
        /// Signature shared by the selection and change events; the argument is null when the
        /// selection is cleared.
        /// </summary>
        public delegate void OnEntityCallback(EntityView entity);
        /// <summary>
        /// Raised from OnSelected_Entity on every selection and also with null on deselection, so
        /// listeners must handle a null view.
        /// </summary>
        public event OnEntityCallback onSelectedEntityCB = null;
        public event OnEntityCallback onChangedEntityCB = null;
        public delegate void OnOpenFacilityCallback(UserFacility userFacility);
        /// <summary>
        /// Raised when an entity view asks to open a facility, passing that facility through
        /// unchanged.
        /// </summary>
        public event OnOpenFacilityCallback onOpenFacilityCB = null;

        /// <summary>
        /// Static hook fired at the end of each CreateEntities call that gets past the hierarchy
        /// check, after all views are created and sorted.
        /// </summary>
        public static Action EntitiesCreated;

        #endregion // Events

        #region Unity Interface

        /// <summary>
        /// Aircraft and facility labels are always shown, while obstacle labels follow the current
        /// user's displayObstacleLabels preference.
        /// </summary>
        public void ShowEntityLabels()
        {
            if (m_AircraftLabelContainer == null) return; // Awake hasn't run: the labels follow the prefs when the screen opens
            m_AircraftLabelContainer.gameObject.SetActive(true);
            m_ObstacleLabelContainer.gameObject.SetActive(UserProfile.currentUser.userPrefs.displayObstacleLabels);
            m_FacilityLabelContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Guarded the same way as ShowEntityLabels, so it is harmless before Awake; Awake itself
        /// calls it to start with labels hidden.
        /// </summary>
        public void HideEntityLabels()
        {
            if (m_AircraftLabelContainer == null) return;
            m_AircraftLabelContainer.gameObject.SetActive(false);
            m_ObstacleLabelContainer.gameObject.SetActive(false);
            m_FacilityLabelContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Line thickness passed to GetGridLines for minor grid lines, in the facility's local
        /// units.
        /// </summary>
        [SerializeField]
        float m_MinorGridWidth = 1.0f;
        [SerializeField]
        float m_MajorGridWidth = 2.0f;
        /// <summary>
        /// Thickness of the wall outline; half of it also sets the door renderer's normal offset in
        /// Initialize.
        /// </summary>
        [SerializeField]
        float m_WallWidth = 3.0f;
        [SerializeField]
        float m_DoorWidth = 6.0f;
        [SerializeField]
        TMP_FontAsset m_NameFontAsset = null;
        [SerializeField]
        Material m_NameFontMaterial = null;
        /// <summary>
        /// When false, Initialize keeps the current scale and Update ignores every zoom input.
        /// </summary>
        [SerializeField]
        bool m_UseZoom = true;
        [SerializeField]
        ContactPointController m_ContactPointController = null;
        /// <summary>
        /// Checked on selection: when this toggle is off, the newly selected view has collision
        /// detection turned off.
        /// </summary>
        [SerializeField]
        Toggle _cadToggle;
        /// <summary>
        /// Chooses which controller handles the aircraft actions menu on selection and deselection.
        /// </summary>
        [SerializeField]
        bool _isForecaster;
        [SerializeField]
        FacilityController _facilityController;
        [SerializeField]
        ForecasterHangarController _forecasterFacilityController;

        /// <summary>
        /// Zero means no facility is loaded; Initialize refuses ID 0, and Refresh treats 0 as
        /// nothing to rebuild.
        /// </summary>
        private uint m_UserFacilityID;
        /// <summary>
        /// Date used to build normal views; departing aircraft instead use the day before this
        /// date.
        /// </summary>
        private DateTime m_SnapshotDate;
        private RectTransform m_BackContainer;
        private PolygonRenderer m_BackRenderer;
        /// <summary>
        /// Same polygon as the back renderer but carrying a Mask with its graphic hidden, so
        /// children under it are clipped to the facility outline.
        /// </summary>
        private PolygonRenderer m_BackMask;
        private RawImage m_BackgroundImage;
        public LineRendererUI m_MinorGridRenderer;
        public LineRendererUI m_MajorGridRenderer;
        private LineRendererUI m_WallRenderer;
        private LineRendererUI m_DoorRenderer;
        public LineRendererUI m_SafetyRenderer;
        /// <summary>
        /// Transparent image sized to four times the facility bounds; showFadedOverlay only toggles
        /// its active state.
        /// </summary>
        private Image m_FadedOverlay;
        private TextMeshProUGUI m_txtFacilityName;
        private RectTransform m_FacilityContainer;
        private RectTransform m_ObstacleContainer;
        private RectTransform m_AircraftContainer;
        /// <summary>
        /// Obstacle and aircraft views are all created in this container, so a single layer order
        /// can be applied to them together.
        /// </summary>
        private RectTransform m_ConsolidatedEntityContainer;
        /// <summary>
        /// The three label containers are siblings of this object, not children, so this object's
        /// pan and zoom do not move or scale them.
        /// </summary>
        private RectTransform m_FacilityLabelContainer;
        private RectTransform m_AircraftLabelContainer;
        private RectTransform m_ObstacleLabelContainer;
        private ToggleGroup m_EntityGroup;

        /// <summary>
        /// The zoom limits are multipliers of m_StartZoom, not absolute scales; m_MinZoom is also
        /// the step for Alt+Up and Alt+Down.
        /// </summary>
        private const float m_MinZoom = 0.5f;
        private const float m_MaxZoom = 5f;
        /// <summary>
        /// Replaced in Initialize by the fitted zoom for the facility; 0.85 is only the value
        /// before the first Initialize.
        /// </summary>
        private float m_StartZoom = 0.85f;

        public ReadOnlyCollection<FacilityView> facilityViews{ get { return m_FacilityViews.AsReadOnly(); } }
        private List<FacilityView> m_FacilityViews = new List<FacilityView>();
        public ReadOnlyCollection<ObstacleView> obstacleViews { get { return m_ObstaclesViews.AsReadOnly(); } }
        public List<ObstacleView> m_ObstaclesViews = new List<ObstacleView>();
        public ReadOnlyCollection<AircraftView> aircraftViews { get { return m_AircraftViews.AsReadOnly(); } }
        public List<AircraftView> m_AircraftViews = new List<AircraftView>();
        /// <summary>
        /// Obstacle and aircraft views merged and sorted by sort layer in CreateEntities; emptied
        /// only by RemoveAllEntitiesFromConsolidatedEntities.
        /// </summary>
        public List<EntityView> m_ConsolidatedEntities = new List<EntityView>();
        public List<UserEntity> EntitiesToRender = new List<UserEntity>();
        public EntityView m_SelectedEntityView = null;
        private bool m_IsMouseOverView = false;
        /// <summary>
        /// Centre of the facility's vertex bounds, set in Initialize and used as the origin for
        /// placing the background image.
        /// </summary>
        private Vector3 m_FacilityCenterPt = Vector3.zero;

        #endregion

        #region Properties
        /// <summary>
        /// Set by pointer enter and exit, and cleared by an entity pointer-up on mobile; Update
        /// pans and zooms only while it is true.
        /// </summary>
        public bool IsMouseOverView => m_IsMouseOverView;

        /// <summary>
        /// The setter pushes the value to every existing view, and views created later copy the
        /// stored value in their Add methods.
        /// </summary>
        public bool detectCollisions
        {
            get { return m_DetectCollisions; }
            set
            {
                m_DetectCollisions = value;

                foreach (var entityView in m_FacilityViews)
                    entityView.detectCollisions = m_DetectCollisions;
                foreach (var entityView in m_ObstaclesViews)
                    entityView.detectCollisions = m_DetectCollisions;
                foreach (var entityView in m_AircraftViews)
                    entityView.detectCollisions = m_DetectCollisions;
            }
        }

        /// <summary>
        /// Besides updating each view, the setter stops raycasts on all four entity containers when
        /// false, so entities cannot be clicked.
        /// </summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;

                // The group may have no toggle on when the view is not interactable or when mobile
                // controls are used; otherwise one toggle must stay on.
                m_EntityGroup.allowSwitchOff = !value || AppConstants.useMobileControls;

                foreach (var entityView in m_FacilityViews)
                    entityView.interactable = value;
                foreach (var entityView in m_ObstaclesViews)
                    entityView.interactable = value;
                foreach (var entityView in m_AircraftViews)
                    entityView.interactable = value;

                m_FacilityContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
                m_ObstacleContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
                m_AircraftContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
                m_ConsolidatedEntityContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
            }
        }

        public bool showFadedOverlay
        {
            get { return m_FadedOverlay.gameObject.activeSelf; }
            set { m_FadedOverlay.gameObject.SetActive(value); }
        }

        public Color backColor
        {
            get { return m_BackRenderer.color; }
            set { m_BackRenderer.color = value; }
        }

        /// <summary>
        /// Setting this fits the name label into a square around the facility centre and uses the
        /// value as the auto-size maximum; the getter returns the current font size instead.
        /// </summary>
        public float nameFontSize
        {
            get { return m_txtFacilityName.fontSize; }
            set
            {
                //get the size of the facility and that of the label text, adjust accordingly
                m_txtFacilityName.transform.localScale = Vector3.one;

                // Requires a loaded facility; with m_UserFacilityID still 0 the lookup result is
                // used without a null check.
                UserFacility facility = UserProfile.currentUser.GetUserFacilityByID(m_UserFacilityID);
                Rect facilityRect = facility.GetBounds();
                Vector2[] vertices = facility.GetVertices();
                // botLeft starts at the lowest float and keeps the largest x and y found below the
                // centre, so it ends at the vertex coordinates nearest the centre from below;
                // topRight does the same from above.
                Vector2 botLeft = new Vector2(float.MinValue, float.MinValue);
                Vector2 topRight = new Vector2(float.MaxValue, float.MaxValue);
                // Example: vertices at x = 0, 2, 8, 10 with centre 5 give botLeft.x = 2 and
                // topRight.x = 8, an inner width of 6.
                foreach (Vector2 v in vertices)
                {
                    if (v.x < facilityRect.center.x)
                        if (v.x > botLeft.x)
                            botLeft.x = v.x;
                    if (v.y < facilityRect.center.y)
                        if (v.y > botLeft.y)
                            botLeft.y = v.y;
                    if (v.x > facilityRect.center.x)
                        if (v.x < topRight.x)
                            topRight.x = v.x;
                    if (v.y > facilityRect.center.y)
                        if (v.y < topRight.y)
                            topRight.y = v.y;
                }

                // Rect built from the inner corners, then squared to its shorter side: 6 wide and
                // 4 high becomes 4 by 4.
                Rect airsideRect = new Rect();
                airsideRect.min = botLeft;
                airsideRect.max = topRight;
                if (airsideRect.width > airsideRect.height)
                {
                    airsideRect.width = airsideRect.height;
                }
                if (airsideRect.height > airsideRect.width)
                {
                    airsideRect.height = airsideRect.width;
                }

                // Label is centred on this object's origin and sized to the square; auto sizing
                // then picks a font size between fontSizeMin and the given value.
                m_txtFacilityName.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
                m_txtFacilityName.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
                m_txtFacilityName.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                m_txtFacilityName.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, airsideRect.width);
                m_txtFacilityName.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, airsideRect.height);
                m_txtFacilityName.fontSizeMax = value;
                m_txtFacilityName.enableAutoSizing = true;
            }
        }

        public Vector3 backgroundWorldPosition
        {
            // World position of the background image's transform, which moves when
            // SetBackgroundMetaOnly reparents or offsets it.
            get { return m_BackgroundImage.GetComponent<RectTransform>().transform.position; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Storing the date alone is not enough; Refresh rebuilds every entity view for it.
        /// </summary>
        public void SetSnapshotDate(DateTime snapshotDate)
        {
            m_SnapshotDate = snapshotDate;
            Refresh();
        }

        /// <summary>
        /// Returns true when no facility is loaded; otherwise it returns CreateEntities' result,
        /// which is false if the facility hierarchy is not valid on the stored date.
        /// </summary>
        public bool Refresh()
        {
            if (m_UserFacilityID == 0)
                return true;

            // Selection is cleared before the views are destroyed, so listeners get a null
            // selection and not a view that is about to disappear.
            DeselectEntity();
            RemoveAllEntities();
            return CreateEntities(m_SnapshotDate, m_UserFacilityID);
        }

        #endregion

        #region Unity Lifecycle
        /// <summary>
        /// Every renderer and container is created here in code, and their creation order under
        /// each parent sets the draw order, later siblings drawing on top.
        /// </summary>
        void Awake()
        {
            // The background image, safety lines and both grids sit under the back mask, so they
            // are clipped to the facility polygon; walls and doors are direct children and are not
            // clipped.
            m_BackContainer = CreateChildObject<RectTransform>("Back Container", transform);
            m_BackRenderer = CreateChildObject<PolygonRenderer>("Back Renderer", m_BackContainer);
            m_BackMask = CreateChildObject<PolygonRenderer>("Back Mask", m_BackContainer);
            m_BackgroundImage = CreateChildObject<RawImage>("Background Image", m_BackMask.transform);
            m_SafetyRenderer = CreateChildObject<LineRendererUI>("Safety Renderer", m_BackMask.transform);
            m_MinorGridRenderer = CreateChildObject<LineRendererUI>("MinorGrid Renderer", m_BackMask.transform);
            m_MajorGridRenderer = CreateChildObject<LineRendererUI>("MajorGrid Renderer", m_BackMask.transform);
            m_WallRenderer = CreateChildObject<LineRendererUI>("Wall Renderer", transform);
            m_DoorRenderer = CreateChildObject<LineRendererUI>("Door Renderer", transform);
            m_FadedOverlay = CreateChildObject<Image>("Faded Overlay", transform);
            m_txtFacilityName = CreateChildObject<TextMeshProUGUI>("Name Label", transform);

            // Entity containers come after the plan renderers, so entities are drawn over the
            // walls, overlay and name label.
            m_ObstacleContainer = CreateChildObject<RectTransform>("Obstacle Container", transform);
            m_FacilityContainer = CreateChildObject<RectTransform>("Facility Container", transform);
            m_AircraftContainer = CreateChildObject<RectTransform>("Aircraft Container", transform);
            m_ConsolidatedEntityContainer = CreateChildObject<RectTransform>("Consolidated Entity Container", transform);

            // The CanvasGroup on each container is what the interactable setter uses to block or
            // pass raycasts.
            m_FacilityContainer.gameObject.AddComponent<CanvasGroup>();
            m_ObstacleContainer.gameObject.AddComponent<CanvasGroup>();
            m_AircraftContainer.gameObject.AddComponent<CanvasGroup>();
            m_ConsolidatedEntityContainer.gameObject.AddComponent<CanvasGroup>();

            // Moved last so the contact point controller draws above all the containers created
            // before it.
            m_ContactPointController.transform.SetAsLastSibling();
            m_EntityGroup = gameObject.AddComponent<ToggleGroup>();
            // Same rule as the interactable setter at startup: switch-off is allowed only with
            // mobile controls.
            m_EntityGroup.allowSwitchOff = AppConstants.useMobileControls;

            // A second set of containers for labeling
            m_AircraftLabelContainer = new GameObject("Aircraft Label Container").AddComponent<RectTransform>();
            m_AircraftLabelContainer.SetParent(transform.parent); // Screen Container as a parent
            m_AircraftLabelContainer.localScale = Vector3.one;
            m_AircraftLabelContainer.anchoredPosition = Vector3.zero;

            m_ObstacleLabelContainer = new GameObject("Obstacle Label Container").AddComponent<RectTransform>();
            m_ObstacleLabelContainer.SetParent(transform.parent); // Screen Container as a parent
            m_ObstacleLabelContainer.localScale = Vector3.one;
            m_ObstacleLabelContainer.anchoredPosition = Vector3.zero;

            m_FacilityLabelContainer = new GameObject("Facility Label Container").AddComponent<RectTransform>();
            m_FacilityLabelContainer.SetParent(transform.parent); // Screen Container as a parent
            m_FacilityLabelContainer.localScale = Vector3.one;
            m_FacilityLabelContainer.anchoredPosition = Vector3.zero;

            HideEntityLabels();

            // The mask graphic itself stays invisible; only its shape clips the children.
            m_BackMask.gameObject.AddComponent<Mask>().showMaskGraphic = false;

            // Grids and safety lines grow to one side of their path, walls to the other, and doors
            // around their centre line.
            m_SafetyRenderer.thicknessDirection = ThicknessDirection.Right;
            m_MinorGridRenderer.thicknessDirection = ThicknessDirection.Right;
            m_MajorGridRenderer.thicknessDirection = ThicknessDirection.Right;
            m_WallRenderer.thicknessDirection = ThicknessDirection.Left;
            m_DoorRenderer.thicknessDirection = ThicknessDirection.Center;
            // Constant thickness is set for the grids, walls and doors but not for the safety
            // lines.
            m_MinorGridRenderer.constantThickness = true;
            m_MajorGridRenderer.constantThickness = true;
            m_WallRenderer.constantThickness = true;
            m_DoorRenderer.constantThickness = true;

            // An extra toggle in the entity group; DeselectEntity switches it on so the group
            // still has one toggle on while no entity is selected.
            GameObject emptyObject = new GameObject("Empty Toggle");
            emptyObject.transform.SetParent(this.transform);
            m_EmptyToggle = emptyObject.AddComponent<Toggle>();
            m_EmptyToggle.group = m_EntityGroup;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Helper Function to create a child object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private T CreateChildObject<T>(string name, Transform parent) where T : UnityEngine.Component
        {
            // The new child is centred on its parent with zero size, so callers set size and
            // position themselves.
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent);
            child.transform.localScale = Vector3.one;
            child.AddComponent<RectTransform>();
            child.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            child.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            child.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            child.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
            child.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            // Reuses a component the object already has, such as the RectTransform just added when
            // T is RectTransform, instead of adding a second one.
            if (child.GetComponent<T>() != null)
                return child.GetComponent<T>();
            else
                return child.AddComponent<T>();
        }

        /// <summary>
        /// Initializes this instance with the specified facility. 
        /// Adds aircraft and parked aircraft from the current snapshot if they are located within the specified facility or a child facility of the specified facility.
        /// </summary>
        /// <param name="userFacility">The facility.</param>
        public bool Initialize(UserFacility userFacility, DateTime snapshotDate)
        {
            // Facility ID 0 is refused because the rest of the class uses 0 to mean nothing is
            // loaded.
            if (userFacility == null)
                throw new ArgumentNullException("userFacility");
            if (userFacility.id == 0)
                throw new ArgumentException("Facility ID must be a value greater than zero!");

            // Clear disables every renderer and removes old entities, so each one used below is
            // switched back on here.
            Clear();
            m_UserFacilityID = userFacility.id;
            m_SnapshotDate = snapshotDate;

            m_BackRenderer.enabled = true;
            m_BackMask.enabled = true;
            m_MinorGridRenderer.enabled = true;
            m_MajorGridRenderer.enabled = true;
            m_WallRenderer.enabled = true;
            m_DoorRenderer.enabled = true;
            m_SafetyRenderer.enabled = true;

            // Create the renderers
            Vector2[] vertices = userFacility.GetVertices();
            Rect bounds = GetBounds(vertices);

            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // Each direct child is shifted by minus the bounds centre, putting the facility's
            // centre at this object's origin.
            foreach (RectTransform item in transform)
                item.anchoredPosition = -bounds.center;
            m_FacilityCenterPt = bounds.center;

            // Fitted zoom is the smaller of the width and height ratios: an 800 by 600 area over
            // 400 by 200 bounds gives 2 and 3, so 2.
            Vector2 areaRect = GetComponent<RectTransform>().rect.size;
            Vector2 scale = new Vector2(areaRect.x / bounds.width, areaRect.y / bounds.height);
            if (scale.x < scale.y) m_StartZoom = scale.x;
            else m_StartZoom = scale.y;
            // Then rounded to a quarter and reduced to 85 percent: a ratio of 1.1 becomes
            // round(4.4) / 4 = 1.0, then 0.85; a ratio of 2 becomes 1.7.
            m_StartZoom = Mathf.Round(m_StartZoom * 4) / 4; //round to 0.25 decimal places
            m_StartZoom *= 0.85f; // zoom back for guaranteed view

            if (m_UseZoom)
            {
                transform.localScale = new Vector3(m_StartZoom, m_StartZoom, 1);
            }

            m_BackRenderer.Initialize(vertices, userFacility.GetTriangles(), userFacility.GetUVs());
            m_BackRenderer.color = AppConstants.facilityBackingColor;

            m_BackMask.Initialize(vertices, userFacility.GetTriangles(), userFacility.GetUVs());
            m_BackMask.color = AppConstants.facilityBackingColor;

            // The background is placed after the back renderers exist, since it is parented under
            // the mask or the back renderer.
            SetBackground(userFacility.backgroundMeta);

            Rect gridBounds = GetBounds(userFacility.GetVertices());

            float rampSpacing = UserProfile.currentUser.userPrefs.rampGrid;
            float majorSpacing = UserProfile.currentUser.userPrefs.majorGrid;
            float minorSpacing = UserProfile.currentUser.userPrefs.minorGrid;

            Line[] majorLines = null;
            Line[] minorLines = null;
            // A ramp gets only one grid, spaced by the ramp preference and drawn as major lines;
            // other facilities can get both.
            if (userFacility.type == UserFacility.FacilityType.Ramp)
            {
                // A spacing below 0.01 turns that grid off, which also keeps GetGridLines from
                // throwing on tiny spacings.
                if (rampSpacing >= 0.01f)
                    majorLines = GetGridLines(gridBounds, rampSpacing, m_MajorGridWidth);
            }
            else
            {
                if (majorSpacing >= 0.01f)
                    majorLines = GetGridLines(gridBounds, majorSpacing, m_MajorGridWidth);
                if (minorSpacing >= 0.01f)
                    minorLines = GetGridLines(gridBounds, minorSpacing, m_MinorGridWidth);
            }

            if (majorLines != null)
            {
                m_MajorGridRenderer.Initialize(majorLines);
                m_MajorGridRenderer.color = AppConstants.majorGridColor;
            }
            else
            {
                m_MajorGridRenderer.enabled = false;
            }

            if (minorLines != null)
            {
                m_MinorGridRenderer.Initialize(minorLines);
                m_MinorGridRenderer.color = AppConstants.minorGridColor;
            }
            else
            {
                m_MinorGridRenderer.enabled = false;
            }

            m_SafetyRenderer.Initialize(userFacility.GetSafetyLines());
            m_SafetyRenderer.color = AppConstants.safetyMarginColor;

            // Walls follow the facility polygon vertices directly, with m_WallWidth as thickness.
            m_WallRenderer.Initialize(vertices, m_WallWidth);
            m_WallRenderer.color = AppConstants.wallColor;
            m_DoorRenderer.Initialize(userFacility.GetDoorLines(m_DoorWidth));
            // Doors are offset along the normal by minus half the wall width, -1.5 with the
            // default width of 3.
            m_DoorRenderer.normalOffset = -m_WallWidth / 2;
            m_DoorRenderer.color = AppConstants.doorColor;

            // Cover the renderers by a transparent image
            RectTransform imageTransform = m_FadedOverlay.GetComponent<RectTransform>();
            imageTransform.anchoredPosition = Vector2.zero;
            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bounds.width * 4);
            imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bounds.height * 4);
            // Fully transparent white, so the overlay shows nothing until its colour is changed.
            m_FadedOverlay.color = new Color(1, 1, 1, 0);

            // Wide starting box for the name label; nameFontSize later refits it to the facility.
            m_txtFacilityName.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 2048); // to make sure it is sealed enough, will be adjusted later
            m_txtFacilityName.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 480); // will be adjusted later
            m_txtFacilityName.GetComponent<RectTransform>().anchoredPosition = Vector2.zero; // will be adjusted later
            m_txtFacilityName.font = m_NameFontAsset;
            m_txtFacilityName.fontSharedMaterial = m_NameFontMaterial;
            m_txtFacilityName.fontSize = 104;
            m_txtFacilityName.fontSizeMin = 4;
            m_txtFacilityName.fontStyle = FontStyles.Bold;
            m_txtFacilityName.raycastTarget = false;
            m_txtFacilityName.color = new Color(0.196078452f, 0.196078452f, 0.196078452f, 1);
            m_txtFacilityName.alignment = TextAlignmentOptions.Center;
            m_txtFacilityName.enableWordWrapping = false;
            // Counter-scales the label against half of the zoom set above: a zoom of 1.7 gives a
            // label scale of about 0.294.
            m_txtFacilityName.transform.localScale = new Vector3(1 / transform.localScale.x / 2, 1 / transform.localScale.y / 2, 1);
            m_txtFacilityName.gameObject.AddComponent<SetTransformRotation>();

            // Entities are built last, after all renderers, using the validated facility ID.
            return CreateEntities(snapshotDate, userFacility.id);
        }

        /// <summary>
        /// Sets the background image and offset. Hides it for a NULL texture.
        /// </summary>
        /// <param name="backgroundMeta">The background meta.</param>
        public void SetBackground(UserFacilityBackground backgroundMeta, bool useMetaBorderFlags = false)
        {
            // With no background, the image is hidden and the walls, doors and safety lines are
            // set by facility type.
            if (backgroundMeta == null)
            {
                SetBackgroundTexture(null);
                SetBackgroundMetaOnly(null);
                return;
            }

            // Texture is set before the meta because SetBackgroundTexture resets position,
            // rotation and scale, which the meta then overrides.
            SetBackgroundTexture(backgroundMeta?.GetTextureFromCache());
            SetBackgroundMetaOnly(backgroundMeta, useMetaBorderFlags);
        }

        public void SetBackgroundMetaOnly(UserFacilityBackground backgroundMeta, bool useMetaBorderFlags = false)
        {
            // Without meta flags, visibility follows facility type: ramps hide safety lines, walls
            // and doors, and other facility types show them.
            if (backgroundMeta == null || !useMetaBorderFlags)
            {
                if (UserProfile.currentUser.GetUserFacilityByID(m_UserFacilityID).type == UserFacility.FacilityType.Ramp)
                {
                    m_SafetyRenderer.enabled = false;
                    m_WallRenderer.enabled = false;
                    m_DoorRenderer.enabled = false;
                }
                else
                {
                    m_SafetyRenderer.enabled = true;
                    m_WallRenderer.enabled = true;
                    m_DoorRenderer.enabled = true;
                }
            }

            if (backgroundMeta == null)
                return;

            // Cropping puts the image under the mask, clipped to the polygon; otherwise it goes
            // under the unmasked back renderer and can show outside the walls.
            if (backgroundMeta.cropToInterior)
            {
                m_BackgroundImage.GetComponent<RectTransform>().SetParent(m_BackMask.transform, true);
                // First sibling keeps the image beneath the grids and safety lines that share its
                // parent.
                m_BackgroundImage.GetComponent<RectTransform>().SetAsFirstSibling();
            }
            else
            {
                m_BackgroundImage.GetComponent<RectTransform>().SetParent(m_BackRenderer.transform, true);
                m_BackgroundImage.GetComponent<RectTransform>().SetAsFirstSibling();
            }
            // The meta's position is an offset from the facility centre; rotation is about z and
            // scale is uniform.
            m_BackgroundImage.GetComponent<RectTransform>().anchoredPosition = m_FacilityCenterPt + backgroundMeta.position;
            m_BackgroundImage.transform.localEulerAngles = new Vector3(0, 0, backgroundMeta.rotation);
            m_BackgroundImage.transform.localScale = new Vector3(backgroundMeta.scale, backgroundMeta.scale, backgroundMeta.scale);

            // With meta flags, the door renderer follows showWalls, not a separate setting.
            if (useMetaBorderFlags)
            {
                m_SafetyRenderer.enabled = backgroundMeta.showSafetyMargin;
                m_WallRenderer.enabled = backgroundMeta.showWalls;
                m_DoorRenderer.enabled = backgroundMeta.showWalls;
            }
        }

        /// <summary>
        /// A null texture only disables the image and leaves its placement unchanged.
        /// </summary>
        public void SetBackgroundTexture(Texture2D backgroundTexture)
        {
            if (backgroundTexture == null)
            {
                m_BackgroundImage.enabled = false;
                return;
            }

            m_BackgroundImage.texture = backgroundTexture;
            m_BackgroundImage.enabled = true;
            // Sizes the image to the texture's pixel size and resets its placement to the facility
            // centre with no rotation or scale.
            m_BackgroundImage.SetNativeSize();
            m_BackgroundImage.GetComponent<RectTransform>().anchoredPosition = m_FacilityCenterPt;
            m_BackgroundImage.transform.localRotation = Quaternion.identity;
            m_BackgroundImage.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Creates the entities.
        /// </summary>
        /// <returns><c>true</c>, if entities were created, <c>false</c> otherwise.</returns>
        /// <param name="snapshotDate">Snapshot date.</param>
        /// <param name="userFacilityID">User facility I.</param>
        public bool CreateEntities(DateTime snapshotDate, uint userFacilityID)
        {
            // Requires the ID to resolve to a facility, since the result is used without a null
            // check.
            UserFacility selectedFacility = UserProfile.currentUser.GetUserFacilityByID(userFacilityID);
            if (!selectedFacility.IsValidHierarchy(snapshotDate))
                return false;

            // Add Facilities in the selected facility
            UserFacility[] facilities = UserProfile.currentUser.GetFacilitiesInFacility(snapshotDate, userFacilityID);
            for (int i = 0; i < facilities.Length; ++i)
                AddFacility(facilities[i]);

            // Sort facility labels by their layer.
            m_FacilityViews.Sort((FacilityView a, FacilityView b) => a.userEntity.sortLayer.CompareTo(b.userEntity.sortLayer));
            foreach (var item in m_FacilityViews)
                item.transform.SetAsLastSibling();

            // Add Obstacles in the selected facility
            UserObstacle[] obstacles = UserProfile.currentUser.GetObstaclesInFacility(snapshotDate, userFacilityID);
            foreach (var item in obstacles)
            {
                // Obstacles go into the consolidated container, not the obstacle container, so
                // they can be layered together with aircraft.
                ObstacleView view = ObstacleView.Create(item, snapshotDate, m_ContactPointController, m_ConsolidatedEntityContainer, m_ObstacleLabelContainer);
                view.onSelectedEntityCB += OnSelected_Entity;
                view.onDeselectedEntityCB += OnDeselected_Entity;
                view.onChangedEntityCB += OnChanged_Entity;
                view.onPointerUpCB += OnEntityPointerUp;
                view.onSelectFacilityCB += OnOpen_Facility;

                view.GetComponent<Toggle>().group = m_EntityGroup;

                view.detectCollisions = m_DetectCollisions;
                view.interactable = m_Interactable;
                m_ObstaclesViews.Add(view);
            }

            // Sort obstacle labels by their layer.
            m_ObstaclesViews.Sort((ObstacleView a, ObstacleView b) => a.userEntity.sortLayer.CompareTo(b.userEntity.sortLayer));
            foreach (var item in m_ObstaclesViews)
                item.transform.SetAsLastSibling();

            // Add Aircraft in the selected facility (don't use the converted snapshot)
            UserAircraft[] aircraft = UserProfile.currentUser.GetAircraftInFacility(snapshotDate, userFacilityID);

            // Aircraft present at 23:59:59 on the previous day are checked as possible departures.
            DateTime yesterday = snapshotDate.AddDays(-1);
            TimeSpan dayEnd = new TimeSpan(23, 59, 59);
            DateTime yesterdayEnd = yesterday + dayEnd;

            UserAircraft[] aircraftFromYesterday = UserProfile.currentUser.GetAircraftInFacility(yesterdayEnd, userFacilityID);

            Dictionary<int, int> movingHours = new Dictionary<int, int>();
            // Keys are indexes into aircraftFromYesterday; values are the hour of the TimeOut in
            // each aircraft's snapshot for the snapshot date, or 0 with no TimeOut.
            for (int i = 0; i < aircraftFromYesterday.Length; ++i)
            {
                // Only aircraft missing from the snapshot-date list are considered departing.
                if (!aircraft.Contains(aircraftFromYesterday[i]))
                {
                    UserEntitySnapshot currentSnapshot = aircraftFromYesterday[i].GetSnapshot(snapshotDate);

                    if (currentSnapshot.TimeOut.HasValue)
                        movingHours.Add(i, currentSnapshot.TimeOut.Value.Hour);
                    else
                        movingHours.Add(i, 0);
                }
            }
            // Aircraft whose TimeIn, cut to the whole hour, is later than the snapshot are nulled
            // and skipped below.
            for (var h = 0; h < aircraft.Length; ++h)
            {
                //if, for whatever reason, we have successfully received new data 
                //that proves an aircraft on our inbound list came today and is still in the facility, we should not show it
                DateTime? aircraftTimeIn = aircraft[h].GetDateInSnapshotForDate(snapshotDate).TimeIn;
                // A TimeIn at 14:35 gives 14:00 that day, so a snapshot at 13:00 hides the
                // aircraft; with no TimeIn the default date is used, which no snapshot precedes,
                // so it stays.
                DateTime timeInDate = aircraftTimeIn.HasValue ? aircraftTimeIn.Value.Date : default(DateTime);
                int timeInHour = aircraftTimeIn.HasValue ? aircraftTimeIn.Value.Hour : 0;
                var aircraftCameTodayAt = new DateTime(timeInDate.Year, timeInDate.Month, timeInDate.Day, timeInHour, 0, 0);
                if (snapshotDate < aircraftCameTodayAt)
                    aircraft[h] = null;
            }

            List<UserAircraft> departingAircraft = new List<UserAircraft>();

            foreach (var movingData in movingHours)
            {
                // Shown only if it leaves in a later hour than the snapshot: a TimeOut hour of 14
                // shows at 10:00 but not at 14:00 or later, and hour 0 never shows.
                if(movingData.Value > snapshotDate.Hour)
                {
                    departingAircraft.Add(aircraftFromYesterday[movingData.Key]);
                }
            }
            for (int i = 0; i < departingAircraft.Count(); ++i)
                if (departingAircraft[i] != null)
                    AddDepartingAircraft(departingAircraft[i]);

            for (int i = 0; i < aircraft.Length; ++i)
                if (aircraft[i] != null)
                    AddAircraft(aircraft[i]);

            // Sort the aircraft labels by layer.
            m_AircraftViews.Sort((AircraftView a, AircraftView b) => a.userEntity.sortLayer.CompareTo(b.userEntity.sortLayer));
            foreach (var item in m_AircraftViews)
                item.transform.SetAsLastSibling();


            // --------  Sorting Entities ---------------
            m_ConsolidatedEntities.AddRange(m_ObstaclesViews);
            m_ConsolidatedEntities.AddRange(m_AircraftViews);

            // Sort the consolidated list to sort of the entities in the back
            m_ConsolidatedEntities.Sort((EntityView a, EntityView b) => a.userEntity.sortLayer.CompareTo(b.userEntity.sortLayer));


            // Add the consolidated entities to the views in one hierarchy to layer them
            foreach (var item in m_ConsolidatedEntities)
                item.transform.SetAsLastSibling();

            // --------  Sorting Entities Done ---------------


            if (EntitiesCreated != null)
            {
                EntitiesCreated();
            }

            return true;
        }

        /// <summary>
        /// Gets the grid that fits inside the provided bounds.
        /// </summary>
        /// <remarks>
        /// The lines are drawn from <paramref name="bounds"/>.min to a value greater than <paramref name="bounds"/>.max.
        /// This ensures the entire area is covered with a grid, inclding the area between the min vertex and the grid origin.
        /// </remarks>
        /// <returns>The grid.</returns>
        /// <param name="bounds">Bounds.</param>
        /// <param name="spacing">Spacing between lines.</param>
        /// <exception cref="ArgumentOutOfRangeException">spacing is too small</exception>
        private Line[] GetGridLines(Rect bounds, float spacing, float thickness)
        {
            // The check only guards against a zero or near-zero spacing that would create a huge
            // or endless line count.
            if (spacing <= 0.001f)
                throw new ArgumentOutOfRangeException("spacing", "spacing is too small.");

            // Get the appropriate number of grid lines for this range.
            int numberLinesW = Mathf.CeilToInt(bounds.width / spacing) + 1;
            int numberLinesH = Mathf.CeilToInt(bounds.height / spacing) + 1;

            // Create the grid segments
            Line[] lines = new Line[numberLinesW + numberLinesH];
            for (int i = 0; i < numberLinesW; ++i)
            {
                // Vertical lines span exactly min.y to max.y; only their x positions run past the
                // bounds.
                Vector2 startVtx = new Vector2(bounds.min.x + i * spacing, bounds.min.y);
                Vector2 endVtx = new Vector2(bounds.min.x + i * spacing, bounds.max.y);
                lines[i] = new Line(startVtx, endVtx, thickness);
            }

            for (int i = 0; i < numberLinesH; ++i)
            {
                Vector2 startVtx = new Vector2(bounds.min.x, bounds.min.y + i * spacing);
                Vector2 endVtx = new Vector2(bounds.max.x, bounds.min.y + i * spacing);
                lines[numberLinesW + i] = new Line(startVtx, endVtx, thickness);
            }

            return lines;
        }
        /// <summary>
        /// Gets the bounding rectangle that encompasses the specified vertices.
        /// </summary>
        /// <returns>The bounding rectangle.</returns>
        /// <param name="vertices">List of vertices.</param>
        private Rect GetBounds(Vector2[] vertices)
        {
            // An empty array gives a zero-sized rect at the origin.
            Vector2 bottomLeft = vertices.Length > 0 ? vertices[0] : Vector2.zero;
            Vector2 topRight = bottomLeft;
            for (int i = 0; i < vertices.Length; ++i)
            {
                if (vertices[i].x < bottomLeft.x)
                    bottomLeft.x = vertices[i].x;
                if (vertices[i].y < bottomLeft.y)
                    bottomLeft.y = vertices[i].y;
                if (vertices[i].x > topRight.x)
                    topRight.x = vertices[i].x;
                if (vertices[i].y > topRight.y)
                    topRight.y = vertices[i].y;
            }

            return new Rect() { min = bottomLeft, max = topRight };
        }

        /// <summary>
        /// Creates the visual representation for the facility.
        /// </summary>
        /// <param name="facility">The facility.</param>
        private void AddFacility(UserFacility facility)
        {
            // Without the ActiveCampus permission, no child facility views are created.
            if (!UserProfile.currentUser.HasPermission(UserPermission.ActiveCampus))
                return;

            Debug.Log("Creating Facility View");
            // Facility views use their own container, below the consolidated one, so they are
            // always drawn under obstacles and aircraft.
            FacilityView view = FacilityView.Create(facility, m_SnapshotDate, m_ContactPointController, m_FacilityContainer, m_FacilityLabelContainer);
            view.onSelectedEntityCB += OnSelected_Entity;
            view.onDeselectedEntityCB += OnDeselected_Entity;
            view.onChangedEntityCB += OnChanged_Entity;
            view.onPointerUpCB += OnEntityPointerUp;
            view.onSelectFacilityCB += OnOpen_Facility;

            view.GetComponent<Toggle>().group = m_EntityGroup;

            view.detectCollisions = m_DetectCollisions;
            view.interactable = m_Interactable;
            m_FacilityViews.Add(view);
        }

        /// <summary>
        /// Creates the visual representation for the aircraft.
        /// </summary>
        /// <param name="aircraft">The aircraft.</param>
        private void AddDepartingAircraft(UserAircraft aircraft)
        {
            // Departing aircraft are built from the day before the snapshot, since they are not in
            // the snapshot-date list.
            DateTime date = m_SnapshotDate.AddDays(-1);

            AircraftView view = AircraftView.Create(aircraft, date, m_ContactPointController, m_ConsolidatedEntityContainer, m_AircraftLabelContainer);
            view.onSelectedEntityCB += OnSelected_Entity;
            view.onDeselectedEntityCB += OnDeselected_Entity;
            view.onChangedEntityCB += OnChanged_Entity;
            view.onPointerUpCB += OnEntityPointerUp;
            // View width is the model's body length and height its wingspan, in the facility's
            // local units.
            view.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, aircraft.aircraftModel.bodyLength);
            view.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, aircraft.aircraftModel.wingspan);

            view.GetComponent<Toggle>().group = m_EntityGroup;

            view.detectCollisions = m_DetectCollisions;
            view.interactable = m_Interactable;
            m_AircraftViews.Add(view);
        }

        /// <summary>
        /// Unlike AddDepartingAircraft, this uses the stored snapshot date; it is public, so views
        /// can be added outside CreateEntities.
        /// </summary>
        public void AddAircraft(UserAircraft aircraft)
        {
            AircraftView view = AircraftView.Create(aircraft, m_SnapshotDate, m_ContactPointController, m_ConsolidatedEntityContainer, m_AircraftLabelContainer);
            view.onSelectedEntityCB += OnSelected_Entity;
            view.onDeselectedEntityCB += OnDeselected_Entity;
            view.onChangedEntityCB += OnChanged_Entity;
            view.onPointerUpCB += OnEntityPointerUp;
            view.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, aircraft.aircraftModel.bodyLength);
            view.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, aircraft.aircraftModel.wingspan);

            view.GetComponent<Toggle>().group = m_EntityGroup;

            view.detectCollisions = m_DetectCollisions;
            view.interactable = m_Interactable;
            m_AircraftViews.Add(view);
        }

        /// <summary>
        /// Called with null to clear the selection; listeners are told first, then the collision
        /// and menu handling applies only to a non-null view.
        /// </summary>
        void OnSelected_Entity(EntityView entity)
        {
            m_SelectedEntityView = entity;

            if (onSelectedEntityCB != null)
                onSelectedEntityCB(entity);

            if (!_cadToggle.isOn && m_SelectedEntityView != null)
            {
                m_SelectedEntityView.detectCollisions = false;

                if (_isForecaster)
                {
                    _forecasterFacilityController.TurnOffAircraftActionsMenu();
                }

            }

        }

        void OnDeselected_Entity(EntityView entity)
        {
            // Ignores deselection of a view that is no longer the current selection, so a late
            // callback cannot clear a newer one.
            if (m_SelectedEntityView == entity)
            {
                OnSelected_Entity(null);

                if (_isForecaster)
                {
                    // In forecaster mode the menu is toggled and then turned off.
                    _forecasterFacilityController.ToggleAircraftActionsMenu();
                    _forecasterFacilityController.TurnOffAircraftActionsMenu();
                }
                else if (_facilityController != null)
                {
                    _facilityController.ToggleAircraftActionsMenu();
                }

            }
        }

        void OnChanged_Entity(EntityView entity)
        {
            if (onChangedEntityCB != null)
                onChangedEntityCB(entity);
        }

        void OnOpen_Facility(UserFacility facility)
        {
            onOpenFacilityCB?.Invoke(facility);
        }

        public void Clear()
        {
            // m_BackRenderer is set only in Awake, so a null value means the children do not exist
            // yet.
            if (m_BackRenderer == null) // We have not been initialized (called on start)
                return;

            m_BackRenderer.enabled = false;
            m_BackMask.enabled = false;
            m_BackgroundImage.enabled = false;
            m_MinorGridRenderer.enabled = false;
            m_MajorGridRenderer.enabled = false;
            m_WallRenderer.enabled = false;
            m_DoorRenderer.enabled = false;
            m_SafetyRenderer.enabled = false;
            m_txtFacilityName.text = "";

            RemoveAllEntities();
        }

        /// <summary>
        /// Removes all entities from the view.
        /// </summary>
        public void RemoveAllEntities()
        {
            RemoveAllFacilities();
            RemoveAllObstacles();
            RemoveAllAircraft();
            RemoveAllEntitiesFromConsolidatedEntities();
        }

        public void RemoveAllEntitiesFromConsolidatedEntities()
        {
            // Destroys every child of the consolidated container, whatever its type.
            foreach (RectTransform rect in m_ConsolidatedEntityContainer)
            {
                Destroy(rect.gameObject);
            }
            m_ConsolidatedEntities.Clear();
        }

        public void RemoveAllFacilities()
        {
            foreach (RectTransform item in m_FacilityContainer)
                Destroy(item.gameObject);
            m_FacilityViews.Clear();
        }
        public void RemoveAllObstacles()
        {
            foreach (RectTransform item in m_ObstacleContainer)
                Destroy(item.gameObject);
            // Obstacle views live in the consolidated container, so they are found there by
            // component; the list is cleared either way.
            foreach (RectTransform item in m_ConsolidatedEntityContainer)
            {
                if (item.TryGetComponent(out ObstacleView obstacle))
                    Destroy(obstacle.gameObject);
            }
            m_ObstaclesViews.Clear();
        }

        public void RemoveAllAircraft()
        {
            foreach (RectTransform item in m_AircraftContainer)
                Destroy(item.gameObject);
            foreach (RectTransform item in m_ConsolidatedEntityContainer)
            {
                if (item.TryGetComponent(out AircraftView aircraft))
                    Destroy(aircraft.gameObject);
            }
            m_AircraftViews.Clear();
        }

        #endregion

        #region Mouse Interaction

        private bool m_IsPanning = false;
        private Vector2 m_PanningStartPosition;

        /// <summary>
        /// Nothing moves while the view is not interactable.
        /// </summary>
        void Update()
        {
            if (!m_Interactable)
                return;

            if (!AppConstants.useMobileControls)
            {
                if (m_IsMouseOverView)
                {
                    // Desktop panning runs while Left Alt or the middle button is held, but not
                    // while the left button is down.
                    if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetMouseButton(2)) && !Input.GetMouseButton(0))
                    {
                        UpdatePanning();
                    }
                    else
                    {
                        StopPanning();
                    }

                    if (m_UseZoom)
                    {
                        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.UpArrow))
                            Zoom(Input.mousePosition, m_MinZoom);
                        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.DownArrow))
                            Zoom(Input.mousePosition, -m_MinZoom);
                        // Each scroll step changes zoom by half its delta, for example +0.5 for
                        // one notch up.
                        if (Input.mouseScrollDelta.y != 0)
                            Zoom(Input.mousePosition, Input.mouseScrollDelta.y / 2f);
                    }
                }
                else
                {
                    StopPanning();
                }
            }
            else //mobile
            {
                // On mobile, panning and pinching work only with no entity selected and the
                // pointer over the view.
                if (m_SelectedEntityView == null && m_IsMouseOverView)
                {
                    if (Input.GetMouseButton(0) || Input.touchCount == 1)
                        UpdatePanning();
                    else
                        StopPanning();

                    if (m_UseZoom)
                    {
                        if (Input.touchCount == 2)
                        {
                            Touch touchZero = Input.GetTouch(0);
                            Touch touchOne = Input.GetTouch(1);

                            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                            float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                            float currentMagnitude = (touchZero.position - touchOne.position).magnitude;
                            // Pinch changes zoom by the change in finger distance divided by 75:
                            // spreading by 150 pixels adds 2.
                            float difference = currentMagnitude - prevMagnitude;

                            Zoom( Input.mousePosition, difference / 75 );
                            return;
                        }

                    }
                }
                else
                {
                    StopPanning();
                }
            }
        }

        /// <summary>
        /// Moves the view by the mouse change since the previous frame, in reference-resolution
        /// units; the first frame only records the start.
        /// </summary>
        private void UpdatePanning()
        {
            Vector2 mousePosition = GetMouseInScaledSpace();

            if (!m_IsPanning)
            {
                m_IsPanning = true;
                m_PanningStartPosition = mousePosition;
            }

            Vector2 diff = mousePosition - m_PanningStartPosition;
            m_PanningStartPosition = mousePosition;
            GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition + diff;
        }
        private void StopPanning()
        {
            m_IsPanning = false;
        }
        private void Zoom(Vector2 zoomToPosition, float amount)
        {
            float currentZoom = transform.localScale.x;
            // Zoom is held between 0.5 and 5 times the fitted zoom: with a fitted zoom of 1.7 that
            // is 0.85 to 8.5.
            if ((currentZoom <= m_StartZoom * m_MinZoom && amount < 0)
                || (currentZoom >= m_StartZoom * m_MaxZoom && amount > 0))
                return;

            currentZoom += amount;

            if (currentZoom <= m_StartZoom * m_MinZoom)
                currentZoom = m_StartZoom * m_MinZoom;
            else if (currentZoom >= m_StartZoom * m_MaxZoom)
                currentZoom = m_StartZoom * m_MaxZoom;

            float diff = currentZoom - transform.localScale.x;

            //get distance from center of layer
            Vector2 distance = GetComponent<RectTransform>().InverseTransformPoint(zoomToPosition);
            distance *= diff;

            // offset be difference in distance
            GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition - distance;

            transform.localScale = new Vector3(currentZoom, currentZoom, 1);
        }
        /// <summary>
        /// Scales screen pixels to the parent CanvasScaler's reference resolution: 1920 by 1080 on
        /// a 3840 by 2160 screen halves the mouse position.
        /// </summary>
        private Vector2 GetMouseInScaledSpace()
        {
            var mousePosition = new Vector2();
            var scaler = GetComponentInParent<CanvasScaler>();
            Vector2 screenScale = scaler.referenceResolution;
            screenScale.x = screenScale.x / Screen.width;
            screenScale.y = screenScale.y / Screen.height;
            mousePosition.x = Input.mousePosition.x * screenScale.x;
            mousePosition.y = Input.mousePosition.y * screenScale.y;
            return mousePosition;
        }

        #endregion

        #region IPointerDown Implementation

        void OnEntityPointerUp(EntityView entity)
        {
            // On mobile, a pointer-up on an entity clears the over-view flag, which stops panning
            // until the pointer enters again.
            if (AppConstants.useMobileControls)
                m_IsMouseOverView = false;
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            m_IsMouseOverView = true;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            m_IsMouseOverView = false;
        }
        public void OnPointerDown(PointerEventData evData)
        {
            // On desktop a press on this view clears the selection; on mobile the selection is
            // kept.
            if (!AppConstants.useMobileControls)
            {
                DeselectEntity();
            }
        }

        public void DeselectEntity()
        {
            if (m_SelectedEntityView != null)
            {
                // After all toggles are turned off, the empty toggle is turned on without a
                // callback, then listeners get a null selection.
                m_EntityGroup.SetAllTogglesOff(true);
                m_EmptyToggle.SetIsOnWithoutNotify(true);
                OnSelected_Entity(null);
            }
        }

        #endregion // IPointerDown Implementation

        Toggle m_EmptyToggle = null;
        private bool m_DetectCollisions = false;
        private bool m_Interactable = true;
        /// <summary>
        /// Records whether screenshot mode hid the safety lines, so leaving it re-enables them only
        /// in that case.
        /// </summary>
        private bool m_SafetyHiddenForScreenshot = false;

        public void SetScreenshotMode(bool active)
        {
            // The back renderer is hidden while active and always re-enabled on exit; the safety
            // lines are hidden only if they were visible.
            m_BackRenderer.enabled = !active;
            if (active ? m_SafetyRenderer.enabled : m_SafetyHiddenForScreenshot)
            {
                m_SafetyRenderer.enabled = !active;
                m_SafetyHiddenForScreenshot = active;
            }
        }
    }
}
