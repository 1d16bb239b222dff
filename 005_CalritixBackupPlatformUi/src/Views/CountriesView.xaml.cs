using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Countries — hierarchical studies from country through tasks.
/// </summary>
public partial class CountriesView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CountriesView"/> class.
    /// </summary>
    public CountriesView()
    {
        // Only loads the XAML; the country hierarchy is bound through a DataContext assigned
        // elsewhere.
        InitializeComponent();
    }
}
