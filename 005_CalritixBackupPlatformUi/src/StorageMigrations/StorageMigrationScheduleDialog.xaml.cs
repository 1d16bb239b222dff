using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageMigrations;

public partial class StorageMigrationScheduleDialog : ChromelessWindow
{
    public StorageMigrationScheduleDialog(StorageMigrationScheduleViewModel viewModel)
    {
        InitializeComponent();
        // The caller reads its choices back from the same view model instance after ShowDialog.
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // An invalid form keeps the dialog open with its message, as the sibling dialogs do.
        if (DataContext is StorageMigrationScheduleViewModel { IsValid: false })
        {
            return;
        }

        DialogResult = true;
    }
}
