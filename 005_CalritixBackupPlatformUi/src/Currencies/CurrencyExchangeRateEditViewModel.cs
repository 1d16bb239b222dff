/*
 * Holds the exchange rate form: a currency picked from AvailableCurrencies, a positive rate, a
 * date and a source. The currency, rate and date setters revalidate on change, checking in that
 * order. SelectedSource starts at the first entry of CurrencyRateSourceOption.All and is not part
 * of validation. ToRequest converts the values with null-forgiving dereferences, so it assumes
 * that Validate has returned true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Currencies;

/// <summary>
/// Kur ekleme/düzenleme penceresinin ViewModel'i — para birimi listesinden BİR döviz
/// seçilip TL karşılığı, tarihi ve kaynağı girilir.
/// </summary>
public sealed class CurrencyExchangeRateEditViewModel : ViewModelBase
{
    private CurrencyRow? selectedCurrency;
    private double? rateValue;
    /// <summary>
    /// Defaults to today, so a new form needs only a currency and a rate to become valid.
    /// </summary>
    private DateTime? asOfDate = DateTime.Today;
    private CurrencyRateSourceOption selectedSource = CurrencyRateSourceOption.All[0];
    private string? validationMessage;
    private bool isValid;

    public CurrencyExchangeRateEditViewModel()
    {
        // Starts invalid with the currency message, since no currency is selected yet.
        Revalidate();
    }

    /// <summary>
    /// Starts empty; the currency choices come only from what is added here.
    /// </summary>
    public ObservableCollection<CurrencyRow> AvailableCurrencies { get; } = new();

    public IReadOnlyList<CurrencyRateSourceOption> SourceOptions => CurrencyRateSourceOption.All;

    public CurrencyRateSourceOption SelectedSource
    {
        get => selectedSource;
        set => SetProperty(ref selectedSource, value);
    }

    public CurrencyRow? SelectedCurrency
    {
        get => selectedCurrency;
        set { if (SetProperty(ref selectedCurrency, value)) { Revalidate(); } }
    }

    public double? RateValue
    {
        get => rateValue;
        set { if (SetProperty(ref rateValue, value)) { Revalidate(); } }
    }

    public DateTime? AsOfDate
    {
        get => asOfDate;
        set { if (SetProperty(ref asOfDate, value)) { Revalidate(); } }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) { OnPropertyChanged(nameof(HasValidationMessage)); } }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (SelectedCurrency is null)
        {
            ValidationMessage = "Döviz seçimi zorunludur.";
            IsValid = false;
            return;
        }

        // Zero and negative values fail. For example, 0 and -1.5 are rejected and 34.25 passes.
        if (RateValue is null || RateValue.Value <= 0)
        {
            ValidationMessage = "Kur geçerli bir pozitif sayı olmalıdır.";
            IsValid = false;
            return;
        }

        if (AsOfDate is null)
        {
            ValidationMessage = "Tarih zorunludur.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }

    public CurrencyExchangeRateEditRequest ToRequest() => new()
    {
        CurrencyId = Guid.Parse(SelectedCurrency!.CurrencyId),
        RateToTry = (decimal)RateValue!.Value,
        AsOfUtc = new DateTimeOffset(
            AsOfDate!.Value, TimeZoneInfo.Local.GetUtcOffset(AsOfDate.Value)),
        Source = SelectedSource.Value,
    };
}
