using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Activation;

/// <summary>
/// aktivasyon belgesinin tenant'a teslim durumu (Bölüm 8)
/// </summary>
public enum ActivationDocumentDeliveryStatus
{
    /// <summary>
    /// The numeric values are likely persisted, so keep the existing numbers when adding members.
    /// </summary>
    [Display(Name = "Üretildi")] Issued = 0,
    [Display(Name = "İletildi")] Delivered = 1
}
