// Stand-in for Chiron.Cloud's watch on the machine-wide account store (`session.json`).
namespace Chiron.Cloud;

public static class SharedAccount
{
    /// <summary>Calls back, from the watcher's thread, on every change, creation or removal of
    /// the store. Disposing the result stops the watching.</summary>
    public static IDisposable Watch(Action<FileSystemEventArgs> callback)
    {
        Directory.CreateDirectory(RenmeviaHome.Folder);
        var watcher = new FileSystemWatcher(RenmeviaHome.Folder, Path.GetFileName(AccountClient.SessionFile));
        watcher.Changed += (_, e) => callback(e);
        watcher.Created += (_, e) => callback(e);
        watcher.Deleted += (_, e) => callback(e);
        watcher.Renamed += (_, e) => callback(e);
        watcher.EnableRaisingEvents = true;
        return watcher;
    }
}
