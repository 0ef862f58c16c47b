// Stand-in for Chiron.Cloud's product updates and, behind them, the Renmevia update service:
// installed products are `apps/<Name>/`, the service's feed is `feed/<Name>/`, both in the folder
// that `RENMEVIA_HOME` names.
using System.Diagnostics;

namespace Chiron.Cloud;

public enum ProductAvailability { Unknown, UpToDate, UpdateAvailable }

public sealed record ProductStatus(string Product, ProductAvailability Availability, string AvailableVersion);

public static class ProductUpdates
{
    public static bool IsInstalled(string name) => File.Exists(ExecutablePathFor(name));

    public static string ExecutablePathFor(string name) =>
        Path.GetFullPath(RenmeviaHome.PathOf("apps", name, OperatingSystem.IsWindows() ? name + ".exe" : name));

    public static string InstalledVersionOf(string name) =>
        IsInstalled(name) ? File.ReadAllText(RenmeviaHome.PathOf("apps", name, "version")).Trim() : "";

    /// <summary>A status for each installed product that the feed has a version of. No feed is a
    /// service that can't be reached: no statuses.</summary>
    public static Task<IReadOnlyList<ProductStatus>> CheckAllAsync()
    {
        var statuses = new List<ProductStatus>();
        var feed = RenmeviaHome.PathOf("feed");
        if (Directory.Exists(feed))
        {
            foreach (var name in Directory.GetDirectories(feed).Select(Path.GetFileName).OfType<string>())
            {
                var published = Path.Combine(feed, name, "version");
                if (!IsInstalled(name) || !File.Exists(published)) continue;
                var available = File.ReadAllText(published).Trim();
                var newer = Version.Parse(available) > Version.Parse(InstalledVersionOf(name));
                statuses.Add(new(name, newer ? ProductAvailability.UpdateAvailable : ProductAvailability.UpToDate, available));
            }
        }
        return Task.FromResult<IReadOnlyList<ProductStatus>>(statuses);
    }

    /// <summary>Downloads the product's installer and starts it as the shell would. Null when
    /// the feed has none.</summary>
    public static Task<string?> InstallAsync(string name)
    {
        var installer = RenmeviaHome.PathOf("feed", name, "installer");
        if (!File.Exists(installer)) return Task.FromResult<string?>(null);

        var file = Download(installer, RenmeviaHome.PathOf("downloads"), name + "-installer");
        Process.Start(new ProcessStartInfo(file) { UseShellExecute = true })?.Dispose();
        return Task.FromResult<string?>(file);
    }

    /// <summary>Downloads the product's update into `pending/`, where the product installs it the
    /// next time it starts. False when the feed has none.</summary>
    public static Task<bool> DownloadAsync(string name)
    {
        var update = RenmeviaHome.PathOf("feed", name, "update");
        if (!File.Exists(update)) return Task.FromResult(false);

        Download(update, RenmeviaHome.PathOf("pending", name), "update");
        return Task.FromResult(true);
    }

    private static string Download(string source, string folder, string fileName)
    {
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, fileName);
        File.Copy(source, file, overwrite: true);
        return file;
    }
}
