/*
 * Lets the user pick, place and save a background image for a facility, previewing each change on
 * the facility renderer before anything is sent to the server. Create builds the panel from a
 * prefab and calls OnChanged_EditMode, which checks permissions and then either copies the saved
 * background settings into a working copy or opens a file picker for a new image. Toggle handlers
 * and the per-frame input in Update (pan, zoom, rotate) only change that working copy,
 * m_EditBackgroundMeta, and push it to the renderer as a preview. Saving or deleting sends a
 * request to setFacilityBackground.php, updates UserProfile.currentUser.facilityBackgrounds on
 * success and then destroys the panel.
 */
using Crosstales.FB;
using Data.Json;
using Data.User;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserInterface.Dialogs;
using static UserInterface.Dialogs.ConfirmDialog;

namespace UserInterface.Facility
{
    /// <summary>
    /// Panel that owns one background editing session; every exit path ends in Destroy of its own
    /// GameObject.
    /// </summary>
    public sealed class BackgroundEditMode : MonoBehaviour
    {
        [SerializeField]
        public Toggle m_ToggleEditMode;
        [SerializeField]
        private GameObject m_EditModeContainer;
        [SerializeField]
        private Button m_btnDelete;
        [SerializeField]
        private Toggle m_ToggleShowSafetyMargin;
        [SerializeField]
        private Toggle m_ToggleShowWalls;
        [SerializeField]
        private Toggle m_ToggleCropToInterior;

        /// <summary>
        /// Scale added or removed per Alt+Up or Alt+Down key press while zooming.
        /// </summary>
        [SerializeField]
        private float m_PrecisionScaleRate = 0.001f;
        /// <summary>
        /// Scale added per unit of mouse scroll delta, so one scroll notch of 1 adds 0.01 with the
        /// default value.
        /// </summary>
        [SerializeField]
        private float m_ScrollScaleRate = 0.01f;

        private UserFacility m_CurrentUserFacility;
        private FacilityRenderer m_CurrentFacilityRenderer;

        private bool m_EditModeEnabled;

        /// <summary>
        /// Bytes of the picked file, kept only for .jpg files so the upload can reuse them if they
        /// are smaller than a re-encode; null for .png.
        /// </summary>
        private byte[] m_OriginalBackgroundBytes;
        /// <summary>
        /// Texture loaded from a newly picked file; it stays null while editing an existing
        /// background, which is how SaveBackground decides whether to attach a file.
        /// </summary>
        private Texture2D m_BackgroundTexture;

        /// <summary>
        /// Working copy of the background settings that every preview and the save request read
        /// from; the saved facility settings are left alone until the server confirms.
        /// </summary>
        private UserFacilityBackground m_EditBackgroundMeta;

        private const float m_MinZoom = 0.1f;
        private const float m_MaxZoom = 50f;
        /// <summary>
        /// Multiplier applied to both zoom limits in Zoom, so with 1 the scale is held between 0.1
        /// and 50.
        /// </summary>
        private float m_StartZoom = 1;

        private bool m_IsPanning;
        private Vector2 m_PanningStartPosition;

        private bool m_IsUserRotating;
        private float m_DragStartRotation;

        /// <summary>
        /// Set once a new image has been loaded, so that Cancel knows the renderer is showing an
        /// unsaved texture and must be reset to the saved background.
        /// </summary>
        private bool askedfornew;

        private void Awake()
        {
            // Keeps the editing controls hidden until SetEditMode turns them on.
            m_EditModeContainer.SetActive(false);
        }

        /// <summary>
        /// Loads the panel prefab from Resources, attaches it under parent and starts editing at
        /// once; toggleBackground is kept so the panel can switch it back off without firing its
        /// callback.
        /// </summary>
        public static BackgroundEditMode Create(UserFacility userFacility, FacilityRenderer facilityRenderer, Toggle toggleBackground, Transform parent = null)
        {
            GameObject sidebarObj = Instantiate(Resources.Load<GameObject>("Dialogs/AddBackgroundDialog"));
            sidebarObj.transform.SetParent(parent);
            sidebarObj.transform.localScale = Vector3.one;
            sidebarObj.transform.localPosition = Vector3.zero;
            sidebarObj.SetActive(true);

            var sidebar = sidebarObj.GetComponent<BackgroundEditMode>();
            sidebar.m_CurrentUserFacility = userFacility;
            sidebar.m_CurrentFacilityRenderer = facilityRenderer;
            sidebar.m_ToggleEditMode = toggleBackground;
            sidebar.askedfornew = false;
            // Runs the permission checks and chooses between editing the existing background and
            // asking for a new file.
            sidebar.OnChanged_EditMode(true);

            return sidebar;
        }
        /// <summary>
        /// Also acts as the handler for the background toggle; each failed check shows its message
        /// where there is one, turns edit mode off and destroys the panel.
        /// </summary>
        public void OnChanged_EditMode(bool isOn)
        {
            if (m_CurrentUserFacility == null)
            {
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }

            if (!UserProfile.currentUser.HasPermission(UserPermission.TruView))
            {
                InfoDialog.Create(AppConstants.infoPrefix + "Your access level does not include TruView.", "OK");
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }

            if (UserProfile.currentUser.HasWriteAccess(WritePermission.Facilities) == false)
            {
                InfoDialog.Create(AppConstants.infoPrefix + "You do not have permission to edit facilities.", "OK");
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }

            if (isOn)
            {
                if (m_CurrentUserFacility.hasBackground)
                {
                    // Copies the saved settings so that previews made while editing do not touch
                    // the stored background.
                    m_EditBackgroundMeta = new UserFacilityBackground(m_CurrentUserFacility.backgroundMeta);
                    SetEditMode(true);
                }
                else
                {
                    AskUserForBackground();
                }
            }
            else
            {
                // Turning the toggle off puts the renderer back to the saved background before the
                // panel is closed.
                m_CurrentFacilityRenderer.SetBackground(m_CurrentUserFacility.backgroundMeta, false);
                SetEditMode(false);
                Destroy(this.gameObject);
            }
        }
        /// <summary>
        /// Disables normal interaction with the facility while editing, so mouse input goes to
        /// panning and rotating the background instead.
        /// </summary>
        private void SetEditMode(bool isOn)
        {
            m_EditModeEnabled = isOn;
            m_CurrentFacilityRenderer.interactable = !isOn;
            // SetIsOnWithoutNotify avoids calling OnChanged_EditMode again through the toggle.
            m_ToggleEditMode.SetIsOnWithoutNotify(isOn);
            RefreshUI();
        }
        /// <summary>
        /// Syncs the toggles with the working copy and refreshes the preview; it needs
        /// m_EditBackgroundMeta to be set whenever edit mode is on.
        /// </summary>
        private void RefreshUI()
        {
            if (m_EditModeEnabled == false)
            {
                // Destroy takes effect at the end of the frame, so the rest of this method still
                // runs and hides the container.
                Destroy(this.gameObject);
            }

            m_EditModeContainer.SetActive(m_EditModeEnabled);

            if (m_EditModeEnabled)
            {
                m_btnDelete.interactable = m_CurrentUserFacility.hasBackground;

                if (m_CurrentUserFacility.hasBackground)
                {
                    m_ToggleShowSafetyMargin.SetIsOnWithoutNotify(true);
                    m_ToggleShowWalls.SetIsOnWithoutNotify(true);
                    m_ToggleCropToInterior.SetIsOnWithoutNotify(m_CurrentUserFacility.backgroundMeta.cropToInterior);
                }
                else
                {
                    m_ToggleShowSafetyMargin.SetIsOnWithoutNotify(true);
                    m_ToggleShowWalls.SetIsOnWithoutNotify(true);
                    m_ToggleCropToInterior.SetIsOnWithoutNotify(true);
                }
                m_ToggleShowSafetyMargin.interactable = true;
                m_ToggleShowWalls.interactable = true;

                // Ramps never show the safety margin or walls, so both options are forced off and
                // locked, overriding the values set above.
                if (m_CurrentUserFacility.type == UserFacility.FacilityType.Ramp)
                {
                    m_ToggleShowSafetyMargin.SetIsOnWithoutNotify(false);
                    m_ToggleShowWalls.SetIsOnWithoutNotify(false);

                    m_ToggleShowSafetyMargin.interactable=false;
                    m_ToggleShowWalls.interactable=false;
                }

                // Writes the toggle states back so the working copy matches what the controls show
                // before the first preview.
                m_EditBackgroundMeta.showSafetyMargin = m_ToggleShowSafetyMargin.isOn;
                m_EditBackgroundMeta.showWalls = m_ToggleShowWalls.isOn;
                m_EditBackgroundMeta.cropToInterior = m_ToggleCropToInterior.isOn;
                m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
            }
        }

        /// <summary>
        /// The three toggle handlers each change one flag on the working copy and refresh the
        /// preview; nothing is saved until Save is pressed.
        /// </summary>
        public void OnChanged_ShowSafetyMargin(bool isOn)
        {
            m_EditBackgroundMeta.showSafetyMargin = isOn;
            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }

        public void OnChanged_ShowWalls(bool isOn)
        {
            m_EditBackgroundMeta.showWalls = isOn;
            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }
        public void OnChanged_CropToInterior(bool isOn)
        {
            m_EditBackgroundMeta.cropToInterior = isOn;
            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }
        public void OnClick_Cancel()
        {
            // Only a newly loaded image has replaced the renderer's texture, so only then is the
            // saved background restored.
            if(askedfornew)
            m_CurrentFacilityRenderer.SetBackground(m_CurrentUserFacility.backgroundMeta, false);
            SetEditMode(false);
            Destroy(this.gameObject);
        }

        public void OnClick_Save()
        {
            SaveBackground();
        }

        /// <summary>
        /// Opens a file dialog limited to jpg and png; an empty path means the dialog was dismissed
        /// and simply closes the panel.
        /// </summary>
        private void AskUserForBackground()
        {
            var imgfilter = new[] { new ExtensionFilter("Image Files", "jpg", "png")};
            var path = FileBrowser.Instance.OpenSingleFile("Select Background", "", "", imgfilter);

            if (string.IsNullOrEmpty(path))
            {
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }

            if (File.Exists(path) == false)
            {
                InfoDialog.Create(AppConstants.errorPrefix + "File does not exist.", "OK");
                Debug.LogWarning("File not found: " + path);
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }

            byte[] fileData = File.ReadAllBytes(path);
            // The 2x2 size is a placeholder, because LoadImage resizes the texture to the image it
            // decodes.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (texture.LoadImage(fileData) == false)
            {
                InfoDialog.Create(AppConstants.errorPrefix + "Could not load image.", "OK");
                SetEditMode(false);
                Destroy(this.gameObject);
                return;
            }
            // Clamp stops the image edges from repeating when the texture is drawn.
            texture.wrapMode = TextureWrapMode.Clamp;
            m_BackgroundTexture = texture;
            // Only a .jpg is kept as raw bytes, since the upload is always named and sent as a
            // JPEG; other formats are re-encoded at save time.
            if (Path.GetExtension(path).ToLower() == ".jpg")
                m_OriginalBackgroundBytes = fileData;
            else
                m_OriginalBackgroundBytes = default;
            askedfornew = true;
            SetBackground(texture);
            SetEditMode(true);
           
        }

        /// <summary>
        /// Starts a fresh working copy for the new image and picks an initial scale that fits it
        /// into the facility.
        /// </summary>
        private void SetBackground(Texture2D bgTexture)
        {
            m_EditBackgroundMeta = new UserFacilityBackground();
            m_EditBackgroundMeta.facilityID = m_CurrentUserFacility.id;

            var scaleX = m_CurrentUserFacility.GetWidth() / bgTexture.width;
            var scaleY = m_CurrentUserFacility.GetHeight() / bgTexture.height;
            // Takes the smaller ratio so that the whole image fits in both directions; for a 4000
            // by 2000 facility and a 1000 by 1000 image the ratios are 4 and 2, and 2 is used.
            m_EditBackgroundMeta.scale = (scaleX < scaleY) ? scaleX : scaleY;
            m_CurrentFacilityRenderer.SetBackgroundTexture(bgTexture);
        }

        /// <summary>
        /// Blocks the panel while the request is in flight and sends the working copy's position,
        /// rotation, scale and flags, adding the image only when a new one was loaded.
        /// </summary>
        private void SaveBackground()
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            TeldelixWebRequest<JsonResponse> request;

            var requestParams = new ModifyUserFacilityBackgroundRequest(m_CurrentUserFacility.id,
                m_EditBackgroundMeta.position,
                m_EditBackgroundMeta.rotation,
                m_EditBackgroundMeta.scale,
                m_EditBackgroundMeta.metaFlags);

            if (m_BackgroundTexture != null)
            {
                // Upload the original file unless the re-encoded texture is smaller.
                byte[] uploadBytes = m_OriginalBackgroundBytes;
                byte[] textureBytes = m_BackgroundTexture.EncodeToJPG();
                // For a .jpg of 800 KB that re-encodes to 500 KB the re-encoded bytes are sent;
                // for a .png the original bytes are null, so the re-encode is always used.
                if (uploadBytes == null || textureBytes.Length < uploadBytes.Length)
                {
                    uploadBytes = textureBytes;
                }

                var bgFile = new UnityEngine.Networking.MultipartFormFileSection("BGFile", uploadBytes, "Background.jpg", "application/octet-stream");
                request = new TeldelixWebRequest<JsonResponse>(
                    WebConfig.webHostAPI + "setFacilityBackground.php",
                    requestParams,
                    bgFile);
            }
            else
            {
                request = new TeldelixWebRequest<JsonResponse>(
                    WebConfig.webHostAPI + "setFacilityBackground.php",
                    requestParams);
            }

            StartCoroutine(OnSaveBackgroundResponse(request));
        }

        /// <summary>
        /// Handles the save reply; the panel stays open and usable on any failure so the user can
        /// try again.
        /// </summary>
        private IEnumerator OnSaveBackgroundResponse(TeldelixWebRequest<JsonResponse> request)
        {
            // Sends and waits for all queued requests first, so this change reaches the server
            // after any earlier pending ones.
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            yield return request.SendWebRequest();

            // we got results back, enable interaction
            GetComponentInParent<CanvasGroup>().interactable = true;

            // uh oh
            if (request.isError)
            {
                // On a transport error LogOut is called and the panel is left as it is.
                request.LogOut();
                yield break;
            }

            JsonResponse response = request.response;
            // Codes 1 to 3 are handled here; any other code falls to the generic error display.
            switch (response.error.err_numb)
            {
                // Success: the working copy becomes the stored background for this facility, its
                // version goes up by one and the renderer is updated.
                case 1:
                    m_CurrentFacilityRenderer.SetBackground(m_EditBackgroundMeta);
                    UserProfile.currentUser.facilityBackgrounds[m_CurrentUserFacility.id] = m_EditBackgroundMeta;

                    UserFacilityBackground bgMeta;
                    // If no entry is found, one is created with version 0 so the increment below
                    // gives version 1.
                    if(UserProfile.currentUser.facilityBackgrounds.TryGetValue(m_CurrentUserFacility.id, out bgMeta) == false)
                    {
                        bgMeta = new UserFacilityBackground();
                        bgMeta.facilityID = m_CurrentUserFacility.id;
                        bgMeta.version = 0;

                        UserProfile.currentUser.facilityBackgrounds[m_CurrentUserFacility.id] = bgMeta;
                    }

                    bgMeta.position = m_EditBackgroundMeta.position;
                    bgMeta.rotation = m_EditBackgroundMeta.rotation;
                    bgMeta.scale = m_EditBackgroundMeta.scale;
                    bgMeta.metaFlags = m_EditBackgroundMeta.metaFlags;
                    bgMeta.version += 1;

                    if (m_BackgroundTexture != null)
                    {
                        // A newly uploaded image is applied to the renderer here; an edit of an
                        // existing background keeps the current texture.
                        m_CurrentFacilityRenderer.SetBackgroundTexture(m_BackgroundTexture);
                    }
                    m_CurrentFacilityRenderer.SetBackgroundMetaOnly(bgMeta);

                    SetEditMode(false);
                    Destroy(this.gameObject);
                    
                    // These fields are still cleared because Destroy only takes effect at the end
                    // of the frame.
                    m_BackgroundTexture = null;
                    m_OriginalBackgroundBytes = null;

                    break;

                case 2: // Upload Error
                    InfoDialog.Create(AppConstants.errorPrefix + "There was an error uploading the background. Please try again.", "OK");
                    break;

                case 3:
                    // For code 3 the server's own description is shown to the user.
                    InfoDialog.Create(AppConstants.errorPrefix + response.error.err_desc, "OK");
                    break;

                default:
                    request.ShowError();
                    break;
            }
        }
        /// <summary>
        /// With no saved background there is nothing on the server to delete, so any local entry is
        /// removed and the panel closes; otherwise the user must confirm first.
        /// </summary>
        public void OnClick_Delete() {
            if (!m_CurrentUserFacility.hasBackground) {
                UserProfile.currentUser.facilityBackgrounds.Remove(m_CurrentUserFacility.id);
                SetEditMode(false);
                Destroy(this.gameObject);
            } else {
                OnConfirmCallback confirm = (bool didConfirm) => {
                    if (didConfirm)
                        DeleteBackground();
                };

                string description = "Are you sure you want to delete this facility's background?";
                ConfirmDialog.Create(description, "OK", confirm);
            }
        }

        /// <summary>
        /// Sends a delete request for this facility, built with the second constructor argument set
        /// to true, and blocks the panel while waiting.
        /// </summary>
        private void DeleteBackground()
        {
            GetComponentInParent<CanvasGroup>().interactable = false;

            var requestParams = new ModifyUserFacilityBackgroundRequest(m_CurrentUserFacility.id, true);
            TeldelixWebRequest<JsonResponse> request = new TeldelixWebRequest<JsonResponse>(
                WebConfig.webHostAPI + "setFacilityBackground.php",
                requestParams);

            StartCoroutine(OnDeleteBackgroundResponse(request));
        }

        /// <summary>
        /// Follows the same queue flush and error handling as the save reply; on success both the
        /// renderer and the local entry are cleared.
        /// </summary>
        private IEnumerator OnDeleteBackgroundResponse(TeldelixWebRequest<JsonResponse> request)
        {
            RequestQueue.Flush();
            yield return new WaitUntil(() => RequestQueue.IsEmpty());

            yield return request.SendWebRequest();

            // we got results back, enable interaction
            GetComponentInParent<CanvasGroup>().interactable = true;

            // uh oh
            if (request.isError)
            {
                request.LogOut();
                yield break;
            }

            JsonResponse response = request.response;
            if (response.error.err_numb == 1)
            {
                m_CurrentFacilityRenderer.SetBackground(null);
                UserProfile.currentUser.facilityBackgrounds.Remove(m_CurrentUserFacility.id);
                SetEditMode(false);
                Destroy(this.gameObject);
            }
            else
            {
                request.ShowError();
            }
        }
        /// <summary>
        /// Reads input only while the pointer is over the facility view; leaving the view ends any
        /// pan or rotation, so the next one starts from a fresh anchor.
        /// </summary>
        private void Update()
        {
            if (m_CurrentFacilityRenderer.IsMouseOverView)
            {
                if (AppConstants.useMobileControls == false)
                {
                    // On desktop, holding Left Alt or the middle button pans, unless the left
                    // button is also down.
                    if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetMouseButton(2)) && (!Input.GetMouseButton(0)))
                    {
                        UpdatePanning();
                    }
                    else
                    {
                        StopPanning();
                    }

                    if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.UpArrow))
                    {
                        Zoom(Input.mousePosition, m_PrecisionScaleRate);
                    }
                    if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.DownArrow))
                    {
                        Zoom(Input.mousePosition, -m_PrecisionScaleRate);
                    }
                    // Each scroll step zooms by the scroll delta times m_ScrollScaleRate.
                    if (Input.mouseScrollDelta.y != 0)
                    {
                        Zoom(Input.mousePosition, Input.mouseScrollDelta.y * m_ScrollScaleRate);
                    }
                }
                else
                {
                    // On mobile, one finger or the left mouse button pans the background.
                    if (Input.GetMouseButton(0) || Input.touchCount == 1)
                    {
                        UpdatePanning();
                    }
                    else
                    {
                        StopPanning();
                    }

                    // on mobile, pinch to scale
                    if (Input.touchCount == 2)
                    {
                        Touch touchZero = Input.GetTouch(0);
                        Touch touchOne = Input.GetTouch(1);

                        // Find the position in the previous frame of each touch.
                        Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                        Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                        // Find the magnitude of the vector (the distance) between the touches in each frame.
                        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                        // Find the difference in the distances between each frame.
                        float deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
                        const float kPinchSensitivity = 375f;

                        // If the gap between two fingers grows from 200 to 275 pixels in one
                        // frame, the difference of 75 over 375 adds 0.2 to the scale.
                        Zoom(Input.mousePosition, deltaMagnitudeDiff / kPinchSensitivity);
                    }
                }

                // Rotation is checked every frame over the view; UpdateRotation decides for itself
                // whether Shift or two touches are active.
                UpdateRotation();
            }
            else
            {
                StopPanning();
                StopRotation();
            }
        }

        /// <summary>
        /// Moves the background by how far the pointer moved since last frame, measured in the
        /// renderer's local rectangle coordinates.
        /// </summary>
        private void UpdatePanning()
        {
            Vector2 localMousePosition;
            Vector2 mousePosition = Input.mousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_CurrentFacilityRenderer.GetComponent<RectTransform>(), mousePosition, null, out localMousePosition);

            // On the first frame of a pan the anchor is set to the current point, so the first
            // delta is zero and the image does not jump.
            if (!m_IsPanning)
            {
                m_IsPanning = true;
                m_PanningStartPosition = localMousePosition;
            }

            Vector2 delta = localMousePosition - m_PanningStartPosition;
            // Moving the anchor every frame makes each delta frame to frame; a move from (10,0) to
            // (14,3) adds (4,3) to the position.
            m_PanningStartPosition = localMousePosition;
            m_EditBackgroundMeta.position += (Vector3)delta;

            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }
        private void StopPanning()
        {
            m_IsPanning = false;
        }

        /// <summary>
        /// Adds amount to the scale, so steps are linear and not proportional, and keeps the result
        /// within m_StartZoom times 0.1 to 50.
        /// </summary>
        private void Zoom(Vector2 zoomToPosition, float amount)
        {
            var newZoom = m_EditBackgroundMeta.scale;

            // Returns early when already at a limit and pushing further, which avoids a needless
            // preview refresh.
            if ((newZoom <= m_StartZoom * m_MinZoom && amount < 0) ||
                (newZoom >= m_StartZoom * m_MaxZoom && amount > 0))
            {
                // Already at the limit in this direction.
                return;
            }

            newZoom += amount;
            // Clamps the overshoot: a scale of 0.105 with amount -0.01 would give 0.095 and is set
            // to 0.1.
            if (newZoom <= m_StartZoom * m_MinZoom)
            {
                newZoom = m_StartZoom * m_MinZoom;
            }
            else if (newZoom >= m_StartZoom * m_MaxZoom)
            {
                newZoom = m_StartZoom * m_MaxZoom;
            }

            m_EditBackgroundMeta.scale = newZoom;
            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }

        /// <summary>
        /// Rotates by the change in angle of the pointer around the background's position, or of
        /// the line between two touches, since the last frame.
        /// </summary>
        private void UpdateRotation()
        {
            // Does nothing while a UI element has focus, so Shift and arrow keys meant for that
            // control do not rotate the image.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                StopRotation();
                return;
            }

            if (Input.GetKey(KeyCode.LeftShift) == false && Input.touchCount != 2)
            {
                StopRotation();
                return;
            }

            Vector3 backgroundPosition = m_CurrentFacilityRenderer.backgroundWorldPosition;
            // When rotation starts the current angle becomes the baseline, so the first frame adds
            // no rotation.
            if (!m_IsUserRotating)
            {
                m_IsUserRotating = true;

                if (AppConstants.useMobileControls && Input.touchCount == 2)
                {
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, (Input.touches[1].position - Input.touches[0].position).normalized);
                }
                else
                {
                    m_DragStartRotation = Vector2.SignedAngle(Vector2.up, ((Vector2)Input.mousePosition - (Vector2)backgroundPosition).normalized);
                }
            }

            // The arrow keys shift the stored previous angle, which changes the difference taken
            // below; with a previous angle of 30 and no pointer movement, Left Arrow gives 29.5
            // and adds 0.5 degrees, and Up Arrow adds 1 degree.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                m_DragStartRotation -= 0.5f;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                m_DragStartRotation += 0.5f;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                m_DragStartRotation -= 1;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                m_DragStartRotation += 1;
            }

            // SignedAngle from Vector2.up gives degrees between -180 and 180, with
            // counterclockwise as positive.
            float angle = Vector2.SignedAngle(Vector2.up, ((Vector2)Input.mousePosition - (Vector2)backgroundPosition).normalized);
            if (AppConstants.useMobileControls && Input.touchCount == 2)
            {
                angle = Vector2.SignedAngle(Vector2.up,(Input.touches[1].position - Input.touches[0].position).normalized);
            }
            float diff = angle - m_DragStartRotation;
            // Storing the current angle keeps each difference frame to frame, so the rotation
            // follows the pointer without adding up twice.
            m_DragStartRotation = angle;

            m_EditBackgroundMeta.rotation += diff;
            m_CurrentFacilityRenderer.SetBackgroundMetaOnly(m_EditBackgroundMeta, true);
        }

        /// <summary>
        /// Clearing the flag makes the next rotation take a new baseline angle in UpdateRotation.
        /// </summary>
        private void StopRotation()
        {
            if (m_IsUserRotating == false)
            {
                return;
            }

            m_IsUserRotating = false;
        }
    }
}
