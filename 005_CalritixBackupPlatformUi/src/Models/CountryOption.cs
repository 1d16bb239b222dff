/*
 * Country pick-list item; ToString returns Name, so list controls show it.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record CountryOption(Guid CountryId, string Name)
{
    public override string ToString() => Name;
}
