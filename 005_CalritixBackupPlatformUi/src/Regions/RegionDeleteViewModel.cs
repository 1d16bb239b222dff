/*
 * Supplies the delete dialog's header text, rebuilt on each read from RegionName, which starts
 * empty rather than null.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Regions;

public sealed class RegionDeleteViewModel : ViewModelBase
{
    public string RegionName { get; set; } = string.Empty;

    public string HeaderText =>
        $"'{RegionName}' bölgesini KALICI olarak silmek üzeresiniz";
}
