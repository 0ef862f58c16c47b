using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Renmevia.Desktop.Tests.TestHome))]
// Every test points the one process-wide `RENMEVIA_HOME` at a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renmevia.Desktop.Tests;

/// <summary>A copy of the sample folder from stubs/ as this test's `RENMEVIA_HOME`, on the
/// project's own App under the headless platform.</summary>
public abstract class TestHome : IDisposable
{
    protected readonly string Home = Directory.CreateTempSubdirectory("renmevia-test-").FullName;

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    protected TestHome()
    {
        var sample = Path.Combine(AppContext.BaseDirectory, "sample-home");
        foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(Home, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        Environment.SetEnvironmentVariable("RENMEVIA_HOME", Home);
    }

    /// <summary>Runs the UI thread's posted work until `done` holds, for at most ten seconds.</summary>
    protected static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(100);
        }
        Dispatcher.UIThread.RunJobs();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("RENMEVIA_HOME", null);
        Directory.Delete(Home, recursive: true);
    }
}
