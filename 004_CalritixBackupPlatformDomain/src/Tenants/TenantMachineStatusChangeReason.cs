using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

/// <summary>
/// Members have implicit values in declaration order, with Reactivated as 0; add new reasons only
/// at the end, or stored values will point to different reasons. The summaries are in Turkish like
/// the labels.
/// </summary>
public enum TenantMachineStatusChangeReason
{
    /// <summary>Cihaz yeniden serbest bırakıldı (örn. başka cihaz onaylandı, koltuk boşaldı)</summary>
    [Display(Name = "Yeniden Aktifleştirme")]
    Reactivated,

    /// <summary>Cihaz kayıp/çalıntı bildirildi</summary>
    [Display(Name = "Cihaz Kaybı/Çalıntı")]
    DeviceLostOrStolen,

    /// <summary>Yetkisiz veya şüpheli giriş denemeleri nedeniyle</summary>
    [Display(Name = "Güvenlik Endişesi")]
    SecurityConcern,

    /// <summary>Tenant sözleşme sonu veya cihaz kullanım süresi dolumu nedeniyle artık kullanılmıyor</summary>
    [Display(Name = "Cihaz Emekliye Ayrıldı")]
    DeviceRetired,

    /// <summary>Cihaz/kullanıcı koltuk üst limiti aşıldığı için otomatik askıya alındı</summary>
    [Display(Name = "Koltuk/Kota Sınırı Aşıldı")]
    SeatLimitExceeded,

    /// <summary>Yönetici geçici olarak askıya aldı (soruşturma, ödeme gecikmesi vb.)</summary>
    [Display(Name = "Geçici Askıya Alma")]
    TemporarySuspension,

    /// <summary>Diğer</summary>
    [Display(Name = "Diğer")]
    Other
}
