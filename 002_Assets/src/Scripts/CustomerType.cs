// The customer type of an aircraft, as CustomerTypeDropdown picks it by index (UserAircraft.customerType:
// 0 the base's own aircraft, 1 public).
public enum CustomerType
{
    Base,
    Public
}
