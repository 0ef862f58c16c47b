/*
 * Headless tests of the product rows and their commands on the sample home. They check what each
 * row shows once the update check has run, installing and failing to install, readying an update,
 * and opening an installed product.
 */
using Avalonia.Headless.XUnit;
using Chiron.Cloud;
using Renmevia.Desktop.ViewModels;
using Xunit;

namespace Renmevia.Desktop.Tests;

public sealed class ProductTests : TestHome
{
    [AvaloniaFact]
    public async Task The_rows_show_each_product_and_an_installed_one_behind_the_feed_offers_its_update()
    {
        using var model = new MainViewModel();
        // Availability stays Unknown until the update check ends, so waiting on the first row
        // keeps the asserts below from racing it.
        await Until(() => model.Products[0].Availability != ProductAvailability.Unknown);

        Assert.Equal(["Chiron", "Astra", "Achilles"], model.Products.Select(p => p.Name));
        var (chiron, astra) = (model.Products[0], model.Products[1]);
        Assert.Equal((true, "2.0.0", true, false), (chiron.IsInstalled, chiron.InstalledVersion, chiron.CanOpen, chiron.CanInstall));
        // Installed 2.0.0 compares as older than the feed's 2.1.0 under Version.Parse, so Chiron
        // offers an update.
        Assert.True(chiron.CanUpdate);
        // The licence half never varies, because LicenseState answers no licence for every
        // product.
        Assert.Equal("No licence on this account · 2.1.0 available", chiron.StateLine);
        // Astra isn't installed, so the update check gives it no status and its installed version
        // reads as empty.
        Assert.Equal((false, "", true, false), (astra.IsInstalled, astra.InstalledVersion, astra.CanInstall, astra.CanUpdate));
        Assert.Equal("Not installed on this machine", astra.StateLine);
    }

    [AvaloniaFact]
    public async Task Install_starts_the_installer_or_says_it_could_not_download()
    {
        using var model = new MainViewModel();

        // InstallAsync copies Astra's installer into downloads and starts it. The wait is for the
        // version file that the running installer writes, and a refresh must then pick it up.
        await model.InstallCommand.ExecuteAsync(model.Products[1]);
        Assert.Equal("Astra's installer is running. This window will show it once it finishes.", model.Message);
        await Until(() => File.Exists(Path.Combine(Home, "apps", "Astra", "version")));
        await model.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("1.4.0", model.Products[1].InstalledVersion);

        // The feed has no installer for Achilles, so InstallAsync returns null, and the row must
        // leave its working state.
        await model.InstallCommand.ExecuteAsync(model.Products[2]);
        Assert.Equal("Could not download Achilles. Check the connection and try again.", model.Message);
        Assert.False(model.Products[2].IsWorking);
    }

    [AvaloniaFact]
    public async Task Update_readies_the_update_for_the_next_start()
    {
        using var model = new MainViewModel();
        // The ready message names the available version, so the update waits until the check has
        // filled it in.
        await Until(() => model.Products[0].AvailableVersion != "");

        await model.UpdateCommand.ExecuteAsync(model.Products[0]);

        Assert.Equal("Chiron 2.1.0 is ready. It installs the next time you start Chiron.", model.Message);
        Assert.True(File.Exists(Path.Combine(Home, "pending", "Chiron", "update")));
    }

    [AvaloniaFact]
    public async Task Open_starts_the_installed_product()
    {
        using var model = new MainViewModel();

        model.OpenCommand.Execute(model.Products[0]);
        // The started file is what the launched program writes. Until gives up after ten seconds
        // without failing, which is why the assert follows.
        await Until(() => File.Exists(Path.Combine(Home, "apps", "Chiron", "started")));

        Assert.True(File.Exists(Path.Combine(Home, "apps", "Chiron", "started")));
    }
}
