using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Chiron.Cloud;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Renmevia.Desktop.ViewModels;

/// <summary>
/// The Renmevia desk: sign in once, see the whole suite.
///
/// This is the control panel for the three apps you already have. Everything in it is
/// shared with them - signing in here signs them in, and Astra's and Achilles's own copies
/// of this same code show exactly what is shown here.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The "renmevia" client reads the machine-wide account store, so `Current` reflects sign-ins
    /// made by any app in the suite.
    /// </summary>
    private readonly AccountClient account = new("renmevia");
    private IDisposable? watcher;

    public ObservableCollection<ProductRow> Products { get; } = new();

    // =========================================================== sign in

    [ObservableProperty] private bool isSignedIn;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string message = "";

    [ObservableProperty] private string emailInput = "";
    [ObservableProperty] private string passwordInput = "";

    [ObservableProperty] private string who = "";
    [ObservableProperty] private string email = "";
    [ObservableProperty] private string orgLine = "";
    [ObservableProperty] private string sessionLine = "";
    [ObservableProperty] private bool isStaff;

    /// <summary>
    /// The short device code. Read out once, stored never — the full fingerprint leaves
    /// the machine only as a salted hash.
    /// </summary>
    public string Fingerprint => DeviceFingerprint.Current[..12].ToUpperInvariant();

    public MainViewModel()
    {
        BuildProducts();

        ReadSession();

        // Sign in or out anywhere in the suite and this re-reads. The accounts are the same
        // machine-wide file, so there is no second list here to fall out of step.
        watcher = SharedAccount.Watch(_ => Dispatcher.UIThread.Post(() =>
        {
            // Session first, then rows. Each rebuild replaces every row, so update info returns to
            // Unknown until the new check posts back.
            ReadSession();
            BuildProducts();
        }));

        // The constructor cannot await, so this refresh runs without blocking. It returns at once
        // when nobody is signed in.
        _ = RefreshQuietly();
    }

    private void ReadSession()
    {
        var s = account.Current;
        IsSignedIn = s is not null;
        Who = s?.Who ?? "";
        Email = s?.Email ?? "";
        IsStaff = s?.IsStaff ?? false;
        OrgLine = s is null ? "" :
            s is { ActiveOrgKind: "team" } && s.ActiveOrgName?.Length > 0
                ? s.ActiveOrgName : "Personal account";
        SessionLine = s is null ? "" :
            DateTimeOffset.UtcNow > s.OfflineUntil - TimeSpan.FromDays(3)
                ? $"Signed in — reconnect before {s.OfflineUntil:d MMM} to stay signed in"
                : $"Signed in from {s.SignedInFrom}";
    }

    private async Task RefreshQuietly()
    {
        if (!IsSignedIn) return;
        // `ReadSession` runs afterwards so a refreshed offline deadline reaches `SessionLine`.
        await account.RefreshAsync();
        ReadSession();
    }

    [RelayCommand]
    private async Task SignIn()
    {
        // Sign in, sign out and refresh share this one flag, so only one of the three runs at a
        // time.
        if (IsBusy) return;
        IsBusy = true;
        Message = "";

        var result = await account.SignInAsync(EmailInput, PasswordInput);
        // Cleared whether or not the sign-in worked.
        PasswordInput = "";
        Message = result.Ok
            ? "Signed in. Chiron, Astra and Achilles on this machine are signed in too."
            : result.Message;

        ReadSession();
        BuildProducts();  // a fresh sign-in is also a fresh licence list
        IsBusy = false;
    }

    [RelayCommand]
    private async Task SignOut()
    {
        if (IsBusy) return;
        IsBusy = true;

        await account.SignOutAsync();
        Message = "Signed out of Renmevia on this machine.";

        ReadSession();
        BuildProducts();
        IsBusy = false;
    }

    // Going back online is how a device that let its proof go stale gets into a
    // worksite again.
    [RelayCommand]
    private async Task Refresh()
    {
        if (IsBusy) return;
        IsBusy = true;
        var r = await account.RefreshAsync();
        Message = r.Message;
        ReadSession();
        BuildProducts();
        IsBusy = false;
    }

    // =========================================================== the three apps

    private void BuildProducts()
    {
        Products.Clear();
        foreach (var p in ProductRow.All())
            Products.Add(p);

        // Every rebuild starts its own check, so rows show Unknown until its result arrives.
        _ = CheckForUpdatesAsync();
    }

    /// <summary>
    /// Asks Renmevia what the newest version of each product is and shows it against what
    /// is installed. One call for all three.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        IReadOnlyList<ProductStatus> statuses = await ProductUpdates.CheckAllAsync();

        // Update rows are bound to this view, so they are written on the UI thread.
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var s in statuses)
            {
                // Rows are looked up by name when the post runs, so a check that finishes after a
                // rebuild still fills the current rows. Statuses for products not on the desk are
                // ignored.
                var row = Products.FirstOrDefault(p => p.Name == s.Product);
                if (row is null) continue;
                row.Availability = s.Availability;
                row.AvailableVersion = s.AvailableVersion;
            }
        });
    }

    /// <summary>
    /// Downloads one of the suite and starts its installer, so a laptop with nothing installed
    /// ends up with the thing it should be running.
    /// </summary>
    [RelayCommand]
    private async Task Install(ProductRow? product)
    {
        // The guard is per row, so different products can download at once, but the same product
        // only once.
        if (product is null || product.IsWorking) return;

        product.IsWorking = true;
        Message = $"Downloading {product.Name}…";

        var file = await ProductUpdates.InstallAsync(product.Name);

        product.IsWorking = false;
        // The row keeps showing "Not installed" after this, because `IsInstalled` is fixed per
        // row. Only a rebuild picks up the finished install.
        Message = file is null
            ? $"Could not download {product.Name}. Check the connection and try again."
            : $"{product.Name}'s installer is running. This window will show it once it finishes.";
    }

    /// <summary>
    /// Brings one already-installed product forward. The update is downloaded here and
    /// installed the next time that product starts.
    /// </summary>
    [RelayCommand]
    private async Task Update(ProductRow? product)
    {
        if (product is null || product.IsWorking) return;

        product.IsWorking = true;
        Message = $"Downloading the {product.Name} update…";

        var ok = await ProductUpdates.DownloadAsync(product.Name);

        product.IsWorking = false;
        Message = ok
            ? $"{product.Name} {product.AvailableVersion} is ready. It installs the next time you start {product.Name}."
            : $"Could not download the {product.Name} update.";
    }

    [RelayCommand]
    private static void Open(ProductRow? product)
    {
        var path = product?.ExecutablePath;
        // A null product, or a row that isn't installed (empty path), does nothing.
        if (string.IsNullOrEmpty(path)) return;
        // With `UseShellExecute`, the path is launched as the shell would launch it. Any launch
        // failure is swallowed.
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch { /* a missing binary is not the desk's problem to surface */ }
    }

    [RelayCommand]
    private static void OpenPanel()
        => Process.Start(new ProcessStartInfo("https://suite.example/dashboard") { UseShellExecute = true });

    public void Dispose()
    {
        watcher?.Dispose();
        // Nulling the watcher makes a second `Dispose` a no-op.
        watcher = null;
    }
}
