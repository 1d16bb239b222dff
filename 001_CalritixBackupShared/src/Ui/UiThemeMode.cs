/*
 * Light and Dark user interface themes, numbered from zero.
 */
namespace Calritix.Backup.Shared.Ui;

public enum UiThemeMode
{
    Light = 0,
    Dark = 1
}
