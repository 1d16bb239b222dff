namespace Calritix.Backup.Platform.Domain.Products;

/// <summary>
/// Product category pricing basis options
/// </summary>
public enum PricingBasis
{
    /// <summary>
    /// Members carry no explicit values, so StorageBased is 0 and UserBased is 1; reordering
    /// changes stored values.
    /// </summary>
    StorageBased,  // Storage-Based
    UserBased,    // User/Seat-Based

    /// <summary>
    /// Legacy remnant that SeatLimitPolicy still recognises; last so stored values do not shift.
    /// </summary>
    None
}
