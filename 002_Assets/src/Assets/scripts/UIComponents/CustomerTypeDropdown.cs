using TMPro;
using UnityEngine;
using System;

/// <summary>
/// Handles customer‐type selection and relays OnCustomerTypeChanged to anyone interested.
/// </summary>
public class CustomerTypeDropdown : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;

    // Fires whenever user picks a new option:
    public event Action<CustomerType> OnCustomerTypeChanged;

    public CustomerType CurrentType { get; private set; }

    void Awake()
    {
        dropdown.onValueChanged.AddListener(HandleChanged);
        // Also trigger once at start to latch the initial value:
        HandleChanged(dropdown.value);
    }

    void OnDestroy()
    {
        dropdown.onValueChanged.RemoveListener(HandleChanged);
    }

    private void HandleChanged(int index)
    {
        CurrentType = (CustomerType)index;
        OnCustomerTypeChanged?.Invoke(CurrentType);
        RecalculateFor(CurrentType);
    }

    private void RecalculateFor(CustomerType type)
    {
    }
}
