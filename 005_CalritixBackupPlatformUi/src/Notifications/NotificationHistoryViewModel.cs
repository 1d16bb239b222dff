using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Notifications;

public sealed class NotificationHistoryViewModel
{
    public string DialogTitle { get; set; } = "Bildirim Geçmişi";

    public IReadOnlyList<NotificationHistoryRow> Rows { get; set; } = [];

    /// <summary>
    /// Rows can be replaced wholesale but no change notification is raised, so set Rows before
    /// binding.
    /// </summary>
    public bool HasItems => Rows.Count > 0;

    /// <summary>
    /// Each row counts as one attempt, e.g. 5 rows with 3 successful read "5 ... (3 ..., 2 ...)".
    /// </summary>
    public string SummaryText => Rows.Count == 0
        ? "Bu kayıt için henüz gönderilmiş bir bildirim yok."
        : $"{Rows.Count} gönderim denemesi ({Rows.Count(r => r.WasSuccessful)} başarılı, {Rows.Count(r => !r.WasSuccessful)} başarısız).";
}
