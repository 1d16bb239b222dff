using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Operation categories — hierarchical browse and activity checkboxes for managers.
/// </summary>
public partial class CategoriesView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CategoriesView"/> class.
    /// </summary>
    public CategoriesView()
    {
        // Only loads the XAML; the category tree is bound through a DataContext assigned
        // elsewhere.
        InitializeComponent();
    }
}
