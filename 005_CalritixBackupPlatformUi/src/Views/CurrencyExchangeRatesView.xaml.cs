using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Exchange rates — tracked currencies with rate versions and public fetch controls.
/// </summary>
public partial class CurrencyExchangeRatesView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CurrencyExchangeRatesView"/> class.
    /// </summary>
    public CurrencyExchangeRatesView()
    {
        // Only loads the XAML; rate data is bound through a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
