/*
 * At startup, checks whether the active country and currency lists are empty and offers to fill
 * them. Both lists are fetched in parallel, and an InvalidOperationException from either ends the
 * check silently. If the user confirms, only the missing parts are synced or seeded behind a busy
 * overlay. Each step adds one result line, and all lines appear together in one information box.
 * The confirmation dialog comes from a factory and gets its owner, theme and text set before it is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.MessageBox.Ui;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Startup;

public sealed class StartupReferenceDataChecker
{
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// A factory gives each check a new dialog, because a closed WPF window cannot be shown again.
    /// </summary>
    private readonly Func<ProductSaveConfirmationDialog> confirmDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IBusyOverlayService busyOverlay;

    public StartupReferenceDataChecker(
        ICountryDirectoryService countryDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<ProductSaveConfirmationDialog> confirmDialogFactory,
        WindowThemeManager themeManager,
        IBusyOverlayService busyOverlay)
    {
        this.countryDirectoryService = countryDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.sessionStore = sessionStore;
        this.confirmDialogFactory = confirmDialogFactory;
        this.themeManager = themeManager;
        this.busyOverlay = busyOverlay;
    }

    public async Task CheckAsync(Window ownerWindow, CancellationToken cancellationToken = default)
    {
        bool needsCurrency;
        bool needsCountry;

        try
        {
            // Paralel cagirilir; toplam sure artik yalnizca en yavas check kadar.
            System.Threading.Tasks.Task<IReadOnlyList<Calritix.Backup.Platform.Ui.Models.CountryRow>> countriesTask =
                countryDirectoryService.ListAsync(onlyActive: true, cancellationToken);
            System.Threading.Tasks.Task<IReadOnlyList<Calritix.Backup.Platform.Ui.Models.CurrencyRow>> currenciesTask =
                currencyDirectoryService.ListAsync(onlyActive: true, cancellationToken);

            // WhenAll rethrows a failure from either task. Only InvalidOperationException is
            // caught below, so cancellation and other exceptions reach the caller.
            await Task.WhenAll(countriesTask, currenciesTask).ConfigureAwait(true);

            // Result does not block here, because both tasks have already completed.
            needsCountry = countriesTask.Result.Count == 0;
            needsCurrency = currenciesTask.Result.Count == 0;
        }
        catch (System.InvalidOperationException)
        {
            // Senkronizasyon henuz kurulmamis olabilir; bu durumda kullaniciyi rahatsiz etme.
            return;
        }

        // Both lists have entries, so the check ends with no dialog.
        if (!needsCountry && !needsCurrency)
        {
            return;
        }

        var messageLines = new List<string>();
        if (needsCountry)
        {
            messageLines.Add("• Ülke/Şehir/İlçe tanımları henüz senkronize edilmemiş (dünya geneli, tek seferlik - 1-2 dakika sürebilir).");
        }

        if (needsCurrency)
        {
            messageLines.Add("• Döviz tanımları (TRY/USD/EUR/GBP) henüz eklenmemiş.");
        }

        // Joined with NewLine, the empty entry leaves a blank line between the findings and the
        // question.
        messageLines.Add(string.Empty);
        messageLines.Add("Şimdi otomatik olarak tamamlansın mı?");

        var dialog = confirmDialogFactory();
        dialog.Owner = ownerWindow;
        // Skinned by hand because the dialog is created after the theme reached the open windows.
        themeManager.ApplyCurrent(dialog);
        // Throws InvalidCastException unless the factory's dialog uses a
        // ProductSaveConfirmationViewModel as its DataContext.
        var viewModel = (ProductSaveConfirmationViewModel)dialog.DataContext;
        viewModel.HeaderText = "Başlangıç Verileri Eksik";
        viewModel.Message = string.Join(System.Environment.NewLine, messageLines);

        // ShowDialog returns null or false when the dialog closes without confirmation, and both
        // end the check.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // With no session, Guid.Empty is passed as the actor to both operations.
        Guid actorId = sessionStore.Current?.UserId ?? Guid.Empty;
        var resultLines = new List<string>();

        busyOverlay.Show("Lütfen bekleyiniz, başlangıç verileri hazırlanıyor (birkaç dakika sürebilir)...");
        try
        {
            // Each step has its own try, so a failed geography sync still lets currency seeding
            // run, and both outcomes are reported.
            if (needsCountry)
            {
                try
                {
                    Calritix.Backup.Platform.Ui.Models.GeographySyncResult result =
                        await countryDirectoryService.SyncGeographyAsync(actorId, cancellationToken).ConfigureAwait(true);
                    // For example, 12 skipped districts add "(12 ilçe atlandı)" to the line, while
                    // 0 leaves the parentheses out.
                    resultLines.Add(result.DistrictsSkippedUnknownProvince > 0
                        ? $"Coğrafya: {result.CountriesAdded} ülke, {result.ProvincesAdded} şehir/il, {result.DistrictsAdded} ilçe eklendi ({result.DistrictsSkippedUnknownProvince} ilçe atlandı)."
                        : $"Coğrafya: {result.CountriesAdded} ülke, {result.ProvincesAdded} şehir/il, {result.DistrictsAdded} ilçe eklendi.");
                }
                catch (System.InvalidOperationException exception)
                {
                    resultLines.Add("Coğrafya senkronizasyonu başarısız: " + exception.Message);
                }
            }

            if (needsCurrency)
            {
                try
                {
                    Calritix.Backup.Platform.Ui.Models.CurrencySeedResult seedResult =
                        await currencyDirectoryService.SeedDefaultsAsync(actorId, cancellationToken).ConfigureAwait(true);
                    resultLines.Add($"Döviz: {seedResult.AddedCount} varsayılan tanım eklendi.");
                }
                catch (System.InvalidOperationException exception)
                {
                    resultLines.Add("Döviz varsayılanları eklenemedi: " + exception.Message);
                }
            }
        }
        finally
        {
            // Hidden in finally, so cancellation or an uncaught error cannot leave the overlay on
            // screen.
            busyOverlay.Hide();
        }

        // Holds at least one line, because one of the flags is true and each branch adds exactly
        // one line.
        AppMessageBox.Show(
            string.Join(System.Environment.NewLine, resultLines),
            "Başlangıç Verileri",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
