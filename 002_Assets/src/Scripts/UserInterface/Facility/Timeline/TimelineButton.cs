/*
 * Thin wrapper for a timeline entry that exposes its Toggle's state and interactability, its
 * background colour and its label's font style. Initialize puts the toggle into a ToggleGroup and
 * sets the label text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Facility.Timeline
{
  public sealed class TimelineButton : MonoBehaviour
  {
    [SerializeField] private Image m_Background;
    [SerializeField] private Toggle m_Toggle;
    [SerializeField] private Text m_txtLabel;

    public bool interactable
    {
      get { return m_Toggle.interactable; }
      set { m_Toggle.interactable = value; }
    }

    public bool isOn
    {
      get { return m_Toggle.isOn; }
      set { m_Toggle.isOn = value; }
    }

    public Color backgroundColor
    {
      get { return m_Background.color; }
      set { m_Background.color = value; }
    }

    public FontStyle fontStyle
    {
      get { return m_txtLabel.fontStyle; }
      set { m_txtLabel.fontStyle = value; }
    }  
    
    /// <summary>
    /// Changes the toggle state without raising its onValueChanged event, unlike the isOn setter.
    /// </summary>
    public void SetIsOnWithoutNotify(bool isOn)
    {
      m_Toggle.SetIsOnWithoutNotify(isOn);
    }

    public void Initialize(ToggleGroup toggleGroup, string label)
    {
      // Joining the group means that turning this toggle on turns off the group's other toggles.
      m_Toggle.group = toggleGroup;
      m_txtLabel.text = label;
    }
  }
}
