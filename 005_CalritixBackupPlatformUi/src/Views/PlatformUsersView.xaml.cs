using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Platform staff — manage operator logins shared across all clients.
/// </summary>
public partial class PlatformUsersView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PlatformUsersView"/> class.
    /// </summary>
    public PlatformUsersView()
    {
        // Only loads the XAML; staff data is bound through a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
