/*
 * Four kinds of audited change, each with an explicit integer value and a Turkish display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Audit;

public enum AuditAction
{
    [Display(Name = "Oluşturuldu")] Created = 0,

    [Display(Name = "Güncellendi")] Updated = 1,

    [Display(Name = "Silindi")] Deleted = 2,

    [Display(Name = "Durumu Değişti")] StatusChanged = 3
}
