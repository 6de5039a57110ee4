using UnityEngine;
using UnityEngine.UI;
using UserInterface.Help;

namespace UserInterface.Tab
{
	/// <summary>
	/// Slides this RectTransform between three anchored positions. Each state change resets the
	/// timer and takes the current position as the start, so a new slide begins from wherever the
	/// tab is, even mid-slide.
	/// </summary>
	public class TabController : MonoBehaviour
	{
		public enum State { Closed, Open, Hidden }
		// Editor Properties
		[SerializeField] private float m_LerpDuration = 0.333f;
		public Color m_tabButtonColor {get; set;}
		[SerializeField] public Vector2 m_PositionClosed;
		[SerializeField] public Vector2 m_PositionOpened;
		[SerializeField] private Vector2 m_PositionHidden;
		[SerializeField] private TooltipButton m_TabTooltipButton = null;
		[SerializeField] private Transform m_BtnRectTransform = null;

		// Component References
		private CanvasScaler m_CanvasScaler;
		private RectTransform m_RectTransform;

		// Runtime Vars
		private State m_CurrentState = State.Closed; // That's Closed, not Close. All the cool kids use the past tense. 
		private Vector2 m_LerpStartPosition;
		private float m_LerpTimer;
		private string m_OriginalTooltipText;

		#region Getters
		// these are publics so that subscenes can find whatever tab is open
		public bool isOpen { get { return m_CurrentState == State.Open; } }
		#endregion

		public void InitializePosition(Vector2 positionOpened, Vector2 positionHidden, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
		{
			m_PositionOpened = positionOpened;
			m_PositionHidden = positionHidden;

			RectTransform rectT = GetComponent<RectTransform>();
			rectT.anchorMin = anchorMin;
			rectT.anchorMax = anchorMax;
			rectT.pivot = pivot;

			// Only the opened and hidden positions are replaced; the closed position keeps its
			// serialized value.
			rectT.anchoredPosition = m_PositionClosed;
		}

		protected virtual void Awake()
		{
			m_CanvasScaler = GetComponentInParent<CanvasScaler>();
			m_RectTransform = GetComponent<RectTransform>();
			m_RectTransform.anchoredPosition = m_PositionClosed;
			// The timer starts at the full duration, so the first Update places the tab at the
			// closed position instead of sliding in.
			m_LerpTimer = m_LerpDuration;
			m_tabButtonColor = GetComponentInChildren<Image>().color;
			// Requires an Image on this object or a child, and an assigned tooltip button. The
			// text read here is what OnClose restores.
			m_OriginalTooltipText = m_TabTooltipButton.TooltipText;
		}

		protected virtual void Update()
		{
			// Vector2.Lerp clamps t to 1, so once a slide ends the tab stays on its target.
			m_LerpTimer += Time.deltaTime;

			switch (m_CurrentState)
			{
				case State.Closed:
					m_RectTransform.anchoredPosition = Vector2.Lerp(m_LerpStartPosition, m_PositionClosed, m_LerpTimer / m_LerpDuration);
					break;
				case State.Open:
					// Only the open target is aspect-corrected, and it is recomputed every frame.
					m_RectTransform.anchoredPosition = Vector2.Lerp(m_LerpStartPosition, GetAspectPosition(m_PositionOpened), m_LerpTimer / m_LerpDuration);
					break;
				case State.Hidden:
					m_RectTransform.anchoredPosition = Vector2.Lerp(m_LerpStartPosition, m_PositionHidden, m_LerpTimer / m_LerpDuration);
					break;
			}
		}

		// Positions are specified according to a 16:9 aspect ratio.
		// We need to change the values for different aspect ratios.
		// For example, wider ratios require off-screen tabs to be moved a bit more off-screen
		// to avoid showing when the tab is supposed to be closed.
		private Vector2 GetAspectPosition(Vector2 position)
		{
			float currentAspect = (float)Screen.width / Screen.height;
			float usedAspect = m_CanvasScaler.referenceResolution.x / m_CanvasScaler.referenceResolution.y;
			// For example, a 1920x1200 screen (1.6) with a 1920x1080 reference (about 1.778) gives
			// 0.9, so an x of 400 becomes 360. The y value is left unchanged.
			float modAspect = currentAspect / usedAspect;
			
			return new Vector2(position.x * modAspect, position.y);
		}

		public void Open()
		{
			m_CurrentState = State.Open;
			m_LerpTimer = 0;
			m_LerpStartPosition = m_RectTransform.anchoredPosition;

			var tabNav = this.GetComponent<TabNavigation>();
			if(tabNav != null){
				tabNav.enabled = true;
			}
			
			OnOpen();
		}

		protected virtual void OnOpen()
		{
			m_TabTooltipButton.TooltipText = "Close Tab";
		}

		public void Close()
		{
			m_CurrentState = State.Closed;
			m_LerpTimer = 0;
			m_LerpStartPosition = m_RectTransform.anchoredPosition;

			var tabNav = this.GetComponent<TabNavigation>();
			if(tabNav != null){
				tabNav.enabled = false;
			}

			OnClose();
		}

		protected virtual void OnClose()
		{
			m_TabTooltipButton.TooltipText = m_OriginalTooltipText;
		}

		public void Show()
		{
			// Returns to Closed without touching TabNavigation or the tooltip text, unlike Close.
			m_CurrentState = State.Closed;
			m_LerpTimer = 0;
			m_LerpStartPosition = m_RectTransform.anchoredPosition;
		}

		// Sticky tabs remain visible off to the side when closed.
		public void Hide()
		{
			m_CurrentState = State.Hidden;
			m_LerpTimer = 0;
			m_LerpStartPosition = m_RectTransform.anchoredPosition;
		}
	}
}
