/// <summary>
/// Ways a license was acquired, including free, review and invalid purchases.
/// </summary>
internal enum PurchaseType
{
    Normal,
    Upgrade,
    Review,
    Free,
    Invalid,
}
