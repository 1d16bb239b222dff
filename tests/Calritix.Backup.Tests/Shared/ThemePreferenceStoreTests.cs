/*
 * Checks that a store with nothing saved loads Light, and that Dark saved by one store is read
 * back by a fresh store for the same product.
 */
using Calritix.Backup.Shared.Ui;
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Tests.Shared;

public sealed class ThemePreferenceStoreTests
{
    [Fact]
    public async Task Saved_theme_is_loaded_back_and_a_first_run_is_light()
    {
        // A unique product name isolates the stored preference from other runs, and the finally
        // block deletes its application data folder.
        var product = "Calritix.Tests." + Guid.NewGuid().ToString("N");
        try
        {
            var store = new ThemePreferenceStore(product);
            Assert.Equal(UiThemeMode.Light, await store.LoadAsync());

            await store.SaveAsync(UiThemeMode.Dark);

            Assert.Equal(UiThemeMode.Dark, await new ThemePreferenceStore(product).LoadAsync());
        }
        finally
        {
            var root = CalritixAppPaths.GetApplicationDataRoot(product);
            if (Directory.Exists(root))
            {
                Directory.Delete(root, recursive: true);
            }
        }
    }
}
