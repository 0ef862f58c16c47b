// Stand-in for the Chiron.Cloud library: the one folder that holds all of its state.
namespace Chiron.Cloud;

internal static class RenmeviaHome
{
    /// <summary>The setting `RENMEVIA_HOME`; when unset, `Renmevia` in the machine-wide
    /// application-data folder.</summary>
    public static string Folder =>
        Environment.GetEnvironmentVariable("RENMEVIA_HOME") is { Length: > 0 } home
            ? home
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Renmevia");

    public static string PathOf(params string[] parts) => Path.Combine([Folder, .. parts]);
}
