/*
 * Holds the rows of one record's notification history for a read-only dialog. HasItems and
 * SummaryText are computed from Rows on every read and are announced again whenever a new list is
 * assigned.
 */
using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Notifications;

public sealed class NotificationHistoryViewModel : ViewModelBase
{
    private string dialogTitle = "Bildirim Geçmişi";
    /// <summary>
    /// Starts as an empty list, so HasItems is false and SummaryText shows the empty-history text
    /// until a caller assigns rows.
    /// </summary>
    private IReadOnlyList<NotificationHistoryRow> rows = [];

    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    public IReadOnlyList<NotificationHistoryRow> Rows
    {
        get => rows;
        set
        {
            if (SetProperty(ref rows, value))
            {
                OnPropertyChanged(nameof(HasItems));
                OnPropertyChanged(nameof(SummaryText));
            }
        }
    }

    /// <summary>
    /// Rows is replaced wholesale by the caller after the dialog is built; its setter re-announces
    /// this and the summary.
    /// </summary>
    public bool HasItems => Rows.Count > 0;

    /// <summary>
    /// The list is counted twice, once per outcome. For example, three rows with two successful
    /// give "3 gönderim denemesi (2 başarılı, 1 başarısız)".
    /// </summary>
    public string SummaryText => Rows.Count == 0
        ? "Bu kayıt için henüz gönderilmiş bir bildirim yok."
        : $"{Rows.Count} gönderim denemesi ({Rows.Count(r => r.WasSuccessful)} başarılı, {Rows.Count(r => !r.WasSuccessful)} başarısız).";
}
