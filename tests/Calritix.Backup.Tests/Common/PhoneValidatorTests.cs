/*
 * Checks the blacklist form's phone entry: Turkish numbers with or without +90 and foreign numbers
 * pass, while a short number, an all-zero number after +90 and plain text fail.
 */
using Calritix.Backup.Platform.Ui.Blacklist;

namespace Calritix.Backup.Tests.Common;

public sealed class PhoneValidatorTests
{
    [Theory]
    [InlineData("0532 123 45 67", true)]
    [InlineData("+90 532 123 45 67", true)]
    [InlineData("+44 20 7946 0958", true)]
    [InlineData("0532 123 45", false)]
    [InlineData("+90 000 000 00 00", false)]
    [InlineData("telefon", false)]
    public void Blacklist_phone_entry_checks_the_numbering_plan(string value, bool expected)
    {
        var form = new BlacklistAddViewModel
        {
            SelectedKind = BlacklistAddViewModel.KindOptions.Single(option => option.Kind == "Phone"),
            Reason = "Sahte başvuru",
            Value = value,
        };

        Assert.Equal(expected, form.Validate());
        // A failed check sets the Turkish message; a passed one leaves it null.
        Assert.Equal(expected ? null : "Geçerli bir telefon numarası girin.", form.ValidationMessage);
    }
}
