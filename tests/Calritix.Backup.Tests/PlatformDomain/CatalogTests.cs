/*
 * Tests for reference-data entities: countries, provinces, districts, regions, currencies with
 * exchange rates, and blacklisted identities. Factory methods and updates trim input, upper- or
 * lower-case codes according to kind, and turn blank optional fields into null. Invalid input
 * throws DomainException, and a refused update leaves the existing fields as they were.
 */
using Calritix.Backup.Platform.Domain.Blacklist;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Currencies;
using Calritix.Backup.Platform.Domain.Geography;
using Calritix.Backup.Platform.Domain.Regions;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class CatalogTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Geography_records_normalize_codes_and_names()
    {
        // ISO codes are trimmed and upper-cased and the name is trimmed. A new country starts
        // active, and a blank ISO3 code becomes null.
        var country = Country.Register(" tr ", " tur ", " Türkiye ", T0);
        Assert.Equal(("TR", "TUR", "Türkiye", true), (country.Iso2Code, country.Iso3Code, country.Name, country.IsActive));
        Assert.Null(Country.Register("de", " ", "Almanya", T0).Iso3Code);

        // The province code is optional: it is trimmed when given and null when blank.
        var province = Province.Register(country.Id, " 34 ", " İstanbul ", T0);
        Assert.Equal(("34", "İstanbul"), (province.Code, province.Name));
        Assert.Null(Province.Register(country.Id, " ", "Ankara", T0).Code);

        Assert.Equal("Kadıköy", District.Register(province.Id, " Kadıköy ", T0).Name);

        // A blank region code becomes null. UpdateLocation sets the trimmed code and clears the
        // province when given null.
        var region = Region.Register(" Marmara ", " ", country.Id, province.Id, T0);
        Assert.Equal(("Marmara", (string?)null, province.Id), (region.Name, region.Code, region.ProvinceId!.Value));
        region.UpdateLocation("Trakya", " TRK ", country.Id, null);
        Assert.Equal(("TRK", (ProvinceId?)null), (region.Code, region.ProvinceId));
    }

    [Fact]
    public void Geography_refuses_bad_codes_and_blank_names()
    {
        // A three-letter value in the ISO2 slot and a blank ISO2 are refused. Blank names for a
        // province, district or region are refused as well.
        Assert.Throws<DomainException>(() => Country.Register("TUR", null, "Türkiye", T0));
        Assert.Throws<DomainException>(() => Country.Register(" ", null, "Türkiye", T0));
        Assert.Throws<DomainException>(() => Province.Register(CountryId.New(), "34", " ", T0));
        Assert.Throws<DomainException>(() => District.Register(ProvinceId.New(), "", T0));
        Assert.Throws<DomainException>(() => Region.Register(" ", null, CountryId.New(), null, T0));

        var district = District.Register(ProvinceId.New(), "Kadıköy", T0);
        // A refused rename leaves Name unchanged.
        Assert.Throws<DomainException>(() => district.UpdateDefinition(" "));
        Assert.Equal("Kadıköy", district.Name);

        var country = Country.Register("TR", "TUR", "Türkiye", T0);
        // Valid new codes paired with a blank name are refused as a whole, so the codes also stay
        // TR and TUR.
        Assert.Throws<DomainException>(() => country.UpdateDefinition("DE", "DEU", " "));
        Assert.Equal(("TR", "TUR", "Türkiye"), (country.Iso2Code, country.Iso3Code, country.Name));

        var province = Province.Register(country.Id, "34", "İstanbul", T0);
        // A new code paired with a blank name is likewise refused, and both the code and the name
        // stay as registered.
        Assert.Throws<DomainException>(() => province.UpdateDefinition("06", " "));
        Assert.Equal(("34", "İstanbul"), (province.Code, province.Name));
    }

    [Fact]
    public void Currency_code_is_three_characters_and_rates_are_positive()
    {
        // The code is trimmed and upper-cased, the name and symbol are trimmed, and the currency
        // starts active.
        var currency = Currency.Register(" usd ", " Dolar ", " $ ", CurrencyRateSource.Automatic, T0);
        Assert.Equal(("USD", "Dolar", "$", true), (currency.Code, currency.Name, currency.Symbol, currency.IsActive));
        // A two-letter code is refused, and so is a blank symbol, since the symbol is required.
        Assert.Throws<DomainException>(() => Currency.Register("US", "Dolar", "$", CurrencyRateSource.Manual, T0));
        Assert.Throws<DomainException>(() => Currency.Register("EUR", "Avro", " ", CurrencyRateSource.Manual, T0));
        // A blank symbol also fails an update, leaving name, symbol and rate source as registered.
        Assert.Throws<DomainException>(() => currency.UpdateDefinition("Amerikan Doları", " ", CurrencyRateSource.Manual));
        Assert.Equal(("Dolar", "$", CurrencyRateSource.Automatic), (currency.Name, currency.Symbol, currency.RateSource));

        // A zero rate is refused, so rates must be strictly positive. UpdateRate applies the same
        // rule and keeps the old rate when it refuses.
        Assert.Throws<DomainException>(() => CurrencyExchangeRate.Create(currency.Id, 0m, CurrencyRateSource.Manual, T0, T0));
        var rate = CurrencyExchangeRate.Create(currency.Id, 32.5m, CurrencyRateSource.Automatic, T0, T0);
        Assert.Throws<DomainException>(() => rate.UpdateRate(-1m));
        Assert.Equal(32.5m, rate.RateToTry);
        rate.UpdateRate(33m);
        Assert.Equal(33m, rate.RateToTry);
    }

    [Fact]
    public void BlacklistedIdentity_normalizes_then_checks_the_format_by_kind()
    {
        // Email values are trimmed and lower-cased, and the reason is trimmed. Normalize applies
        // the same rule to lookup input, so a differently cased address maps to the stored value.
        var email = BlacklistedIdentity.Register(BlacklistedIdentityKind.Email, " Spam@Example.COM ", " spam ", T0);
        Assert.Equal(("spam@example.com", "spam"), (email.Value, email.Reason));
        Assert.Equal(email.Value, BlacklistedIdentity.Normalize(BlacklistedIdentityKind.Email, "SPAM@example.com"));
        // Machine values are only trimmed and keep their case.
        Assert.Equal("AbC", BlacklistedIdentity.Normalize(BlacklistedIdentityKind.Machine, " AbC "));

        // An eleven-digit id is accepted while a five-digit one is refused below. A machine value
        // only has to be non-blank.
        Assert.Equal("10000000146", BlacklistedIdentity.Register(BlacklistedIdentityKind.TaxOrNationalId, "10000000146", "r", T0).Value);
        Assert.Equal("any-fp", BlacklistedIdentity.Register(BlacklistedIdentityKind.Machine, "any-fp", "r", T0).Value);

        // Checks by kind refuse an email with no @, a two-digit phone, a five-digit tax or
        // national id, and a blank machine value; a blank reason is refused for any kind.
        Assert.Throws<DomainException>(() => BlacklistedIdentity.Register(BlacklistedIdentityKind.Email, "not-mail", "r", T0));
        Assert.Throws<DomainException>(() => BlacklistedIdentity.Register(BlacklistedIdentityKind.Phone, "12", "r", T0));
        Assert.Throws<DomainException>(() => BlacklistedIdentity.Register(BlacklistedIdentityKind.TaxOrNationalId, "12345", "r", T0));
        Assert.Throws<DomainException>(() => BlacklistedIdentity.Register(BlacklistedIdentityKind.Machine, " ", "r", T0));
        Assert.Throws<DomainException>(() => BlacklistedIdentity.Register(BlacklistedIdentityKind.Machine, "fp", " ", T0));
    }
}
