using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class DatePropertyComponentBinding : MonoBehaviour {
		[SerializeField]
		private DateProperty m_property;

		[SerializeField]
		private Behaviour m_component;
		
		[SerializeField]
		private bool m_invert;
		
		private IDateTime m_data;


		private void Start() {
			m_data = GetComponentInParent<IDateTime>();
			
			if (m_data == null) {
				Debug.LogError("An IDateTime is required to bind date properties");
				return;
			}
			
			m_data.OnPropertyChanged.AddListener(OnPropertyChanged);
			
			OnPropertyChanged(m_property, m_data.GetProperty(m_property));
		}

		private void OnDestroy() {
			if (m_data != null) {
				m_data.OnPropertyChanged.RemoveListener(OnPropertyChanged);
				m_data = null;
			}
		}
		
		
		
		private void OnPropertyChanged(DateProperty property, bool value) {
			if (m_property != property || m_component == null) {
				return;
			}
			
			bool newValue = value;
			if (m_invert) {
				newValue = !newValue;
			}

			m_component.enabled = newValue;
		}
		
		#if UNITY_EDITOR
		internal DateProperty TestProperty { get => m_property; set => m_property = value; }
		#endif

	}
}
