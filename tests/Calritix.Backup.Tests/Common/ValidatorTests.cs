/*
 * Checks the shared validators for e-mail, phone, tax identity and IBAN against fixed values.
 */
using Calritix.Platform.Validation;

namespace Calritix.Backup.Tests.Common;

public sealed class ValidatorTests
{
    [Theory]
    [InlineData("ayse.yilmaz@example.com.tr", true)]
    [InlineData("ayse.yilmaz@", false)]
    [InlineData("two@at@example.com", false)]
    [InlineData(" ", false)]
    public void EmailValidator_accepts_only_single_addresses(string value, bool expected)
    {
        // A single "@" with a domain after it is needed; a second "@", a missing domain or blank
        // input fails.
        Assert.Equal(expected, EmailValidator.IsValid(value));
    }

    [Theory]
    [InlineData("+90 (532) 123-45-67", true)]
    [InlineData("532 12 34", false)]
    [InlineData("0532x1234567", false)]
    public void PhoneValidator_needs_ten_digits_and_phone_characters(string value, bool expected)
    {
        // The first value has twelve digits among spaces, brackets and hyphens; seven digits are
        // too few and a letter is not allowed.
        Assert.Equal(expected, PhoneValidator.IsValid(value));
    }

    [Theory]
    [InlineData("10000000146", true, true)]
    [InlineData("10000000147", true, false)]
    [InlineData("01000000146", true, false)]
    [InlineData("1234567890", false, true)]
    [InlineData("0000000001", false, true)]
    [InlineData("1234567891", false, false)]
    public void TaxIdentityValidator_checks_the_check_digits(string value, bool isIndividual, bool expected)
    {
        // Eleven digits are checked as an individual's number and ten as a company's; changing the
        // last digit, or a leading zero on an eleven-digit number, fails.
        Assert.Equal(expected, TaxIdentityValidator.IsValid(value, isIndividual));
    }

    [Fact]
    public void TaxIdentityValidator_IsValidEither_accepts_both_kinds()
    {
        // IsValidEither accepts a number valid as either kind, and "12345" fits neither.
        Assert.True(TaxIdentityValidator.IsValidEither("10000000146"));
        Assert.True(TaxIdentityValidator.IsValidEither("1234567890"));
        Assert.False(TaxIdentityValidator.IsValidEither("12345"));
    }

    [Fact]
    public void IbanValidator_normalizes_and_checks_mod97()
    {
        // Normalize upper-cases the letters and drops the spaces.
        Assert.Equal("TR330006100519786457841326", IbanValidator.Normalize("tr33 0006 1005 1978 6457 8413 26"));
        Assert.True(IbanValidator.IsValidTurkish("TR33 0006 1005 1978 6457 8413 26"));
        // One changed final digit breaks the mod-97 check, and a German IBAN is refused as not
        // Turkish.
        Assert.False(IbanValidator.IsValidTurkish("TR330006100519786457841327"));
        Assert.False(IbanValidator.IsValidTurkish("DE89370400440532013000"));
    }
}
