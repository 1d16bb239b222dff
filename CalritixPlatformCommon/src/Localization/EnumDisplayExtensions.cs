using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Calritix.Platform.Common.Localization;

/// <summary>
/// Reads the user-facing name of an enum value from its [Display(Name = ...)] attribute.
/// </summary>
public static class EnumDisplayExtensions
{
    /// <summary>
    /// Returns the [Display] name of the value; a value without the attribute, or one that is not a
    /// declared member (e.g. a cast number), falls back to its ToString text.
    /// </summary>
    public static string GetDisplayName(this Enum value)
    {
        ArgumentNullException.ThrowIfNull(value);

        var text = value.ToString();
        var field = value.GetType().GetField(text, BindingFlags.Public | BindingFlags.Static);
        var name = field?.GetCustomAttribute<DisplayAttribute>()?.GetName();
        return string.IsNullOrWhiteSpace(name) ? text : name;
    }
}
