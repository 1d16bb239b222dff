using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Currencies catalog — manage currency definitions and related exchange rates.
/// </summary>
public partial class CurrenciesView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CurrenciesView"/> class.
    /// </summary>
    public CurrenciesView()
    {
        // Only loads the XAML; currency data is bound through a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
