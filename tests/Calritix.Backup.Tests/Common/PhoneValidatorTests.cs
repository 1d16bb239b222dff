using Calritix.Platform.Common.Phone;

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
    public void PhoneNumberDeepValidator_checks_the_numbering_plan(string value, bool expected)
    {
        Assert.Equal(expected, PhoneNumberDeepValidator.IsValid(value));
    }
}
