/*
 * Backs the form for creating or editing a storage server. Setters for the name, endpoint, keys,
 * capacity and warning threshold re-run one chain of checks, which keeps ValidationMessage and
 * IsValid in step. LoadFrom fills the form from an existing row, and ToRequest turns it back into
 * a request, converting units both ways. Two async commands sit on top of the form: one creates a
 * region through a nested dialog and selects it, and the other tests the connection with the
 * current credentials. IsCapacityEditable doubles as the create/edit switch: IsEditMode is its
 * inverse, and capacity is checked only while it is true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Regions;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.MessageBox.Ui;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerEditViewModel : ViewModelBase
{
    /// <summary>
    /// The country and region services serve AddRegionAsync, the storage server service serves the
    /// connection test, and the session store supplies the user id for region creation.
    /// </summary>
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly Func<RegionEditDialog> regionEditDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IPlatformSessionStore sessionStore;

    private string dialogTitle = "Yeni Depolama Sunucusu";

    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    /// <summary>
    /// Starts true, which is create mode; setting it false marks edit mode and makes Revalidate
    /// skip the capacity check.
    /// </summary>
    private bool isCapacityEditable = true;

    public bool IsCapacityEditable
    {
        get => isCapacityEditable;
        set
        {
            if (SetProperty(ref isCapacityEditable, value))
            {
                // IsEditMode is computed from this flag, so its change has to be raised here by
                // hand.
                OnPropertyChanged(nameof(IsEditMode));
            }
        }
    }

    /// <summary>
    /// Not validated; it is set only through LoadFrom or binding and is passed as-is to the
    /// connection test.
    /// </summary>
    private string derivedBucketName = string.Empty;

    public string DerivedBucketName
    {
        get => derivedBucketName;
        set => SetProperty(ref derivedBucketName, value);
    }

    public StorageServerEditViewModel(
        IRegionDirectoryService regionDirectoryService,
        IStorageServerDirectoryService storageServerDirectoryService,
        ICountryDirectoryService countryDirectoryService,
        Func<RegionEditDialog> regionEditDialogFactory,
        WindowThemeManager themeManager,
        IPlatformSessionStore sessionStore)
    {
        this.regionDirectoryService = regionDirectoryService;
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.countryDirectoryService = countryDirectoryService;
        this.regionEditDialogFactory = regionEditDialogFactory;
        this.themeManager = themeManager;
        this.sessionStore = sessionStore;
        // AddRegionCommand has no can-execute predicate, while TestCommand is disabled during a
        // test; the IsTesting setter re-raises CanExecuteChanged so the button refreshes.
        AddRegionCommand = new AsyncRelayCommand(AddRegionAsync, null);
        TestCommand = new AsyncRelayCommand(TestConnectionAsync, () => !IsTesting);
        // Runs once at construction, so an empty form starts invalid with the name message.
        Revalidate();
    }

    public AsyncRelayCommand AddRegionCommand { get; }

    public AsyncRelayCommand TestCommand { get; }

    public bool IsEditMode => !IsCapacityEditable;

    private string name = string.Empty;
    public string Name
    {
        get => name;
        set
        {
            // Revalidate runs only when SetProperty reports a real change, so assigning an equal
            // value does not re-check.
            if (SetProperty(ref name, value))
            {
                Revalidate();
            }
        }
    }

    private string endpoint = string.Empty;
    public string Endpoint
    {
        get => endpoint;
        set
        {
            if (SetProperty(ref endpoint, value))
            {
                Revalidate();
            }
        }
    }

    /// <summary>
    /// Empty until the caller assigns options; LoadFrom can only select a region that is already in
    /// this list.
    /// </summary>
    private IReadOnlyList<RegionOption> regionOptions = Array.Empty<RegionOption>();
    public IReadOnlyList<RegionOption> RegionOptions
    {
        get => regionOptions;
        set => SetProperty(ref regionOptions, value);
    }

    private RegionOption? selectedRegion;
    /// <summary>
    /// Not validated, so saving with no region sends a null RegionId.
    /// </summary>
    public RegionOption? SelectedRegion
    {
        get => selectedRegion;
        set => SetProperty(ref selectedRegion, value);
    }

    private string accessKey = string.Empty;
    public string AccessKey
    {
        get => accessKey;
        set
        {
            if (SetProperty(ref accessKey, value))
            {
                Revalidate();
            }
        }
    }

    private string secretKey = string.Empty;
    public string SecretKey
    {
        get => secretKey;
        set
        {
            if (SetProperty(ref secretKey, value))
            {
                Revalidate();
            }
        }
    }

    private bool useSsl = true;
    public bool UseSsl
    {
        get => useSsl;
        set => SetProperty(ref useSsl, value);
    }


    /// <summary>
    /// Defaults to 2048 GB for a new server.
    /// </summary>
    private double? totalCapacityGbValue = 2048;
    public double? TotalCapacityGbValue
    {
        get => totalCapacityGbValue;
        set
        {
            if (SetProperty(ref totalCapacityGbValue, value))
            {
                Revalidate();
            }
        }
    }


    /// <summary>
    /// Held as a 0–100 percentage in the form; null means no override.
    /// </summary>
    private double? warningThresholdPercentageValue;
    public double? WarningThresholdPercentageValue
    {
        get => warningThresholdPercentageValue;
        set
        {
            if (SetProperty(ref warningThresholdPercentageValue, value))
            {
                Revalidate();
            }
        }
    }

    private bool currentIsActive;
    public bool CurrentIsActive
    {
        get => currentIsActive;
        set
        {
            if (SetProperty(ref currentIsActive, value))
            {
                OnPropertyChanged(nameof(StatusDisplay));
            }
        }
    }

    public string StatusDisplay => CurrentIsActive ? "Aktif" : "Pasif";

    private int assignedTenantCount;
    public int AssignedTenantCount
    {
        get => assignedTenantCount;
        set => SetProperty(ref assignedTenantCount, value);
    }

    private string? validationMessage;
    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    private string? testStatusMessage;
    public string? TestStatusMessage
    {
        get => testStatusMessage;
        private set
        {
            if (SetProperty(ref testStatusMessage, value))
            {
                OnPropertyChanged(nameof(HasTestStatusMessage));
            }
        }
    }

    public bool HasTestStatusMessage => !string.IsNullOrWhiteSpace(TestStatusMessage);

    private bool isTesting;
    public bool IsTesting
    {
        get => isTesting;
        private set
        {
            if (SetProperty(ref isTesting, value))
            {
                TestCommand.RaiseCanExecuteChanged();
            }
        }
    }

    private bool isValid;
    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    /// <summary>
    /// Assign RegionOptions before calling this, or the region lookup finds nothing.
    /// </summary>
    public void LoadFrom(StorageServerRow server)
    {
        Name = server.Name;
        Endpoint = server.Endpoint;
        AccessKey = server.AccessKey;
        SecretKey = server.SecretKey;
        UseSsl = server.UseSsl;
        TotalCapacityGbValue = server.TotalCapacityGb;
        // The row stores the threshold as a fraction, so 0.85 becomes 85 here; ToRequest divides
        // it back.
        WarningThresholdPercentageValue = server.WarningThresholdPercentageOverride is double value
            ? value * 100
            : null;
        CurrentIsActive = server.IsActive;
        AssignedTenantCount = server.AssignedTenantCount;

        DerivedBucketName = server.DerivedBucketName;
        // String == is ordinal, so the stored id must match Guid.ToString()'s lowercase hyphenated
        // form; otherwise SelectedRegion is null.
        SelectedRegion = server.RegionId is null
            ? null
            : RegionOptions.FirstOrDefault(r => r.RegionId.ToString() == server.RegionId);

        // Needed because the setters above call Revalidate only on change; if every loaded value
        // equalled the current one, the state would not be recomputed.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins, so only one message shows; with both
    /// name and endpoint empty, only the name message appears.
    /// </summary>
    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            SetValidation("Ad zorunludur.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Endpoint))
        {
            SetValidation("Endpoint zorunludur.");
            return;
        }

        if (string.IsNullOrWhiteSpace(AccessKey) || string.IsNullOrWhiteSpace(SecretKey))
        {
            SetValidation("Erişim anahtarı ve gizli anahtar zorunludur.");
            return;
        }


        // In edit mode a null capacity passes, and ToRequest then sends 0 bytes.
        if (IsCapacityEditable && (TotalCapacityGbValue is null || TotalCapacityGbValue <= 0))
        {
            SetValidation("Başlangıç kapasitesi sıfırdan büyük bir değer olmalıdır.");
            return;
        }

        // Both bounds are inclusive: 0 and 100 pass, while 100.5 or -1 fail.
        if (WarningThresholdPercentageValue is not null and (< 0 or > 100))
        {
            SetValidation("Uyarı eşiği 0-100 arasında bir yüzde olmalıdır.");
            return;
        }

        SetValidation(null);
    }

    /// <summary>
    /// Deriving IsValid from the message keeps the two from disagreeing after any check.
    /// </summary>
    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message is null;
    }

    /// <summary>
    /// Loads active countries into the region dialog, shows it modally, creates the region and
    /// selects it; service errors go to ValidationMessage instead of being thrown.
    /// </summary>
    private async Task AddRegionAsync(CancellationToken cancellationToken)
    {
        var dialog = regionEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Uses the currently active window as owner, falling back to the main window; both are
        // null when there is no WPF Application.
        dialog.Owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current?.MainWindow;

        // Casting the dialog's DataContext throws InvalidCastException if it holds another type,
        // and nothing here catches that.
        var viewModel = (RegionEditViewModel)dialog.DataContext;
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the later property sets and
            // ShowDialog require.
            var countries = await countryDirectoryService.ListAsync(onlyActive: true, cancellationToken)
                .ConfigureAwait(true);
            viewModel.CountryOptions = new List<CountryOption>(countries.Select(c => new CountryOption(Guid.Parse(c.CountryId), c.Name)));
        }
        catch (InvalidOperationException error)
        {
            // Writes only the message; IsValid keeps its value, and the next Revalidate replaces
            // the text.
            ValidationMessage = error.Message;
            return;
        }

        // ShowDialog returns bool?; cancel or close yields false or null, and nothing is created.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            var created = await regionDirectoryService.CreateAsync(
                viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            var createdOption = new RegionOption(Guid.Parse(created.RegionId), created.Name);
            // Builds a new list instead of mutating the old one, so SetProperty sees a new
            // reference and the bound combo box refreshes.
            RegionOptions = [.. RegionOptions, createdOption];
            SelectedRegion = createdOption;
        }
        catch (InvalidOperationException error)
        {
            ValidationMessage = error.Message;
        }
    }

    /// <summary>
    /// Region is always sent as null, with RegionId carrying the choice. Capacity converts GB to
    /// bytes: 2048 × 1024³ = 2,199,023,255,552, and any fraction of a byte is truncated by the
    /// cast. A threshold of 85 becomes 0.85, and null stays null through lifted division.
    /// </summary>
    public StorageServerEditRequest ToRequest() => new()
    {
        Name = Name,
        Endpoint = Endpoint,
        Region = null,
        RegionId = SelectedRegion?.RegionId,
        AccessKey = AccessKey,
        SecretKey = SecretKey,
        UseSsl = UseSsl,
        TotalCapacityBytes = (long)((TotalCapacityGbValue ?? 0) * 1024d * 1024d * 1024d),
        WarningThresholdPercentageOverride = WarningThresholdPercentageValue / 100.0,
    };

    /// <summary>
    /// Does not require IsValid, so the test runs with whatever is entered. Only
    /// InvalidOperationException becomes a warning dialog; other exceptions propagate after the
    /// finally block resets the status and re-enables the command.
    /// </summary>
    private async Task TestConnectionAsync(CancellationToken cancellationToken)
    {
        IsTesting = true;
        TestStatusMessage = "Bağlantı test ediliyor...";
        try
        {
            var result = await storageServerDirectoryService.TestConnectionAsync(
                Endpoint, AccessKey, SecretKey, UseSsl, DerivedBucketName, cancellationToken).ConfigureAwait(true);
            ShowTestResultDialog(result.Success, result.Message);
        }
        catch (InvalidOperationException error)
        {
            ShowTestResultDialog(false, error.Message);
        }
        finally
        {
            TestStatusMessage = string.Empty;
            IsTesting = false;
        }
    }

    /// <summary>
    /// Success gets the information icon and failure the warning icon, with the same title and OK
    /// button.
    /// </summary>
    private static void ShowTestResultDialog(bool success, string message) =>
        AppMessageBox.Show(message,
            "Bağlantı Testi",
            MessageBoxButton.OK,
            success ? MessageBoxImage.Information : MessageBoxImage.Warning);

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}
