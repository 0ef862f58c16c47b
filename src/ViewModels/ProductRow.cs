using Chiron.Cloud;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Renmevia.Desktop.ViewModels;

/// <summary>One of the three apps as shown on the desk: what it is, and what this account
/// holds on it.</summary>
public sealed partial class ProductRow : ObservableObject
{
    public required string Name { get; init; }
    public required string Tagline { get; init; }
    public required string IconKey { get; init; }

    /// <summary>
    /// Install and licence state are init-only. They change on screen only when `BuildProducts`
    /// replaces the rows.
    /// </summary>
    public required bool IsInstalled { get; init; }
    public required string ExecutablePath { get; init; }

    public required string LicenceLine { get; init; }
    public required bool IsLicensed { get; init; }

    public required string InstalledVersion { get; init; }

    /// <summary>
    /// What the latest published version is, set once an update check has run. Until then
    /// there is deliberately nothing here to compare against.
    /// </summary>
    [ObservableProperty] private ProductAvailability availability = ProductAvailability.Unknown;

    /// <summary>The version the update would bring the installed copy up to. Empty until a
    /// check has run.</summary>
    [ObservableProperty] private string availableVersion = "";

    /// <summary>
    /// True while this one product is being downloaded or handed to its installer. Only the
    /// product being worked on is disabled — the other two stay usable.
    /// </summary>
    [ObservableProperty] private bool isWorking;

    /// <summary>
    /// These are computed, so each has to be raised by hand from the change hooks below. A new
    /// dependency needs a new raise there.
    /// </summary>
    public bool CanOpen => IsInstalled && !IsWorking;
    public bool CanInstall => !IsInstalled && !IsWorking;
    public bool CanUpdate => Availability == ProductAvailability.UpdateAvailable && !IsWorking;

    public string StateLine
    {
        get
        {
            // The label follows `IsInstalled`, not which command is running. Working takes
            // precedence over every other state.
            if (IsWorking)
                return IsInstalled ? "Updating…" : "Installing…";
            if (!IsInstalled)
                return "Not installed on this machine";
            if (Availability == ProductAvailability.UpdateAvailable)
                return $"{LicenceLine} · {AvailableVersion} available";
            return LicenceLine;
        }
    }

    partial void OnAvailabilityChanged(ProductAvailability value)
    {
        // `Availability` feeds both `StateLine` and `CanUpdate`.
        OnPropertyChanged(nameof(StateLine));
        OnPropertyChanged(nameof(CanUpdate));
    }

    partial void OnAvailableVersionChanged(string value)
    {
        // `AvailableVersion` feeds only `StateLine`.
        OnPropertyChanged(nameof(StateLine));
    }

    partial void OnIsWorkingChanged(bool value)
    {
        OnPropertyChanged(nameof(StateLine));
        OnPropertyChanged(nameof(CanOpen));
        OnPropertyChanged(nameof(CanInstall));
        OnPropertyChanged(nameof(CanUpdate));
    }

    /// <summary>
    /// Yield order is display order. Names must match `ProductStatus.Product` for update results to
    /// land on a row.
    /// </summary>
    public static IEnumerable<ProductRow> All()
    {
        yield return For("Chiron", "All-makes diagnostics", "IconScan");
        yield return For("Astra",  "Vehicle interface bridge", "IconShare");
        yield return For("Achilles", "Diagnostic operator", "IconModel");
    }

    private static ProductRow For(string name, string tagline, string icon)
    {
        // The executable path is resolved only when installed. Otherwise it stays empty, which
        // `Open` treats as nothing to launch.
        var installed = ProductUpdates.IsInstalled(name);
        var license = LicenseState.Load(name);
        var status = license.Evaluate(DateTimeOffset.UtcNow);

        // `DueSoon` still counts as licensed. Both licence values use the time of building, so a
        // later lapse shows only after the next rebuild.
        return new ProductRow
        {
            Name = name,
            Tagline = tagline,
            IconKey = icon,
            IsInstalled = installed,
            ExecutablePath = installed ? ProductUpdates.ExecutablePathFor(name) : "",
            InstalledVersion = ProductUpdates.InstalledVersionOf(name),
            IsLicensed = status is EntitlementStatus.Ok or EntitlementStatus.DueSoon,
            LicenceLine = license.Describe(DateTimeOffset.UtcNow),
        };
    }
}
