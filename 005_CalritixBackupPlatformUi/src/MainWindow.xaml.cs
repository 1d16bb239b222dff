using Calritix.Backup.Platform.Ui.Authentication;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Calritix.Backup.Platform.Ui;

/// <summary>
/// Main shell window — custom chrome with sidebar, page content, and status footer.
/// </summary>
public partial class MainWindow : ChromelessWindow
{
    private readonly WindowThemeManager themeManager;
    private readonly IServiceProvider serviceProvider;
    private readonly MainWindowViewModel viewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindow"/> class.
    /// </summary>
    /// <param name="themeManager">Shared theme manager for title bar, caption buttons, and windows.</param>
    /// <param name="serviceProvider">DI provider used to resolve dialogs on demand.</param>
    /// <param name="viewModel">Main shell view model.</param>
    public MainWindow(
        WindowThemeManager themeManager,
        IServiceProvider serviceProvider,
        MainWindowViewModel viewModel)
    {
        this.themeManager = themeManager;
        this.serviceProvider = serviceProvider;
        this.viewModel = viewModel;

        InitializeComponent();
        // DataContext is set after InitializeComponent so bindings declared in XAML resolve
        // against the shell view model.
        DataContext = viewModel;

        // Handlers are attached before InitializeAsync so events raised during initialization are
        // not missed.
        this.viewModel.ThemeToggleRequested += OnThemeToggleRequested;
        this.viewModel.CloseWindowRequested += OnCloseWindowRequested;
        this.viewModel.SignInRequested += OnSignInRequested;
        this.viewModel.SignOutRequested += OnSignOutRequested;

        // Paint tokens + Syncfusion caption buttons before any remote data arrives.
        themeManager.ApplySavedAsync(this);

        // Not awaited: the window can show while the view model is still loading, and failures are
        // not observed here.
        this.viewModel.InitializeAsync();
    }

    private async void OnThemeToggleRequested(object? sender, EventArgs e) =>
        await themeManager.ToggleAsync(this).ConfigureAwait(true);

    private void OnCloseWindowRequested(object? sender, EventArgs e) => Close();

    private void OnSignInRequested(object? sender, EventArgs e)
    {
        // A new SignInWindow is resolved for every request; ShowDialog can only be called once on
        // a given Window instance.
        SignInWindow window = serviceProvider.GetRequiredService<SignInWindow>();
        // Setting Owner keeps the dialog above this window and centred on it, and makes it modal
        // to it.
        window.Owner = this;
        // The current theme is applied before showing so the dialog matches the main window.
        themeManager.ApplyCurrent(window);

        // ShowDialog returns DialogResult; null or false both count as not signed in.
        bool? signedIn = window.ShowDialog();
        if (signedIn == true)
        {
            viewModel.RefreshSession();
        }
    }

    /// <summary>
    /// Unlike sign-in, declining or cancelling the dialog after sign-out closes the main window, so
    /// the shell never stays open without a session.
    /// </summary>
    private void OnSignOutRequested(object? sender, EventArgs e)
    {
        SignInWindow window = serviceProvider.GetRequiredService<SignInWindow>();
        window.Owner = this;
        themeManager.ApplyCurrent(window);

        bool? signedIn = window.ShowDialog();
        if (signedIn == true)
        {
            viewModel.RefreshSession();
        }
        else
        {
            Close();
        }
    }
}
