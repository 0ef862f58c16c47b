/*
 * Headless tests of MainWindow over MainViewModel. One checks the window's size and text before
 * and after signing in through its own boxes. The other checks that the web dashboard is handed to
 * whichever xdg-open comes first on PATH.
 */
using System.Runtime.Versioning;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Renmevia.Desktop.ViewModels;
using Renmevia.Desktop.Views;
using Xunit;

namespace Renmevia.Desktop.Tests;

public sealed class WindowTests : TestHome
{
    [AvaloniaFact]
    public async Task Start_shows_the_door_then_the_hub_with_the_account_once_signed_in()
    {
        using var model = new MainViewModel();
        var window = new MainWindow { DataContext = model };
        window.Show();
        // Before sign-in the window is the small 400 by 392 door; the check below expects it to
        // have grown once signed in.
        Assert.Equal(new(400, 392), window.ClientSize);

        var boxes = window.GetVisualDescendants().OfType<TextBox>().ToList();
        // The boxes are found by watermark, and their text reaches the model only through the
        // window's bindings; the command itself is then run directly.
        boxes.Single(b => b.Watermark as string == "Email").Text = "alex@northgarage.example";
        boxes.Single(b => b.Watermark as string == "Password").Text = "sample-staff";
        await model.SignInCommand.ExecuteAsync(null);
        // Waits for the update check so that the state line already includes the available
        // version.
        await Until(() => model.Products[0].AvailableVersion != "");

        Assert.Equal(new(820, 624), window.ClientSize);
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Alex Morgan", texts);
        Assert.Contains("alex@northgarage.example", texts);
        Assert.Contains("North Garage", texts);
        Assert.Contains("Signed in from renmevia", texts);
        Assert.Contains("2.0.0", texts);
        Assert.Contains("No licence on this account · 2.1.0 available", texts);
        Assert.Contains(model.Fingerprint, texts);
        Assert.Contains("Signed in. Chiron, Astra and Achilles on this machine are signed in too.", texts);
        window.Close();
    }

    [AvaloniaFact, UnsupportedOSPlatform("windows")]
    public async Task Open_on_the_web_hands_the_dashboard_to_the_systems_opener()
    {
        var opener = Path.Combine(Home, "bin");
        Directory.CreateDirectory(opener);
        // A shell script named xdg-open that writes its first argument to the file opened; placed
        // first on PATH, it is found before any system opener.
        File.WriteAllText(Path.Combine(opener, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opener}/opened'\n");
        // Owner read and execute are enough for the shell to run the script.
        File.SetUnixFileMode(Path.Combine(opener, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
        try
        {
            using var model = new MainViewModel();
            model.OpenPanelCommand.Execute(null);
            await Until(() => File.Exists(Path.Combine(opener, "opened")));
        }
        finally
        {
            // PATH is process-wide, so it is put back even when the model or the wait throws.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        // Until doesn't fail on timeout, so if the script never ran, reading opened throws here
        // instead.
        Assert.Equal("https://suite.example/dashboard", File.ReadAllText(Path.Combine(opener, "opened")).Trim());
    }
}
