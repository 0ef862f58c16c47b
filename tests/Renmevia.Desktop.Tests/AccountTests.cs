/*
 * Headless tests of the account side of MainViewModel, each on a fresh copy of the sample home
 * that TestHome sets up. They cover signing in, refreshing and signing out with their messages, a
 * nearly expired session that can't be renewed, a sign-in written by another client that shows up
 * in the model, and the form of the machine code.
 */
using Avalonia.Headless.XUnit;
using Chiron.Cloud;
using Renmevia.Desktop.ViewModels;
using Xunit;

namespace Renmevia.Desktop.Tests;

public sealed class AccountTests : TestHome
{
    [AvaloniaFact]
    public async Task Signing_in_refreshing_and_signing_out()
    {
        // The mixed-case email still finds the account, because AccountClient trims it and
        // compares ignoring case; only the password is wrong here.
        using var model = new MainViewModel { EmailInput = "Alex@NorthGarage.example", PasswordInput = "wrong" };
        await model.SignInCommand.ExecuteAsync(null);
        Assert.False(model.IsSignedIn);
        Assert.Equal("That email and password don't match an account.", model.Message);
        Assert.Equal("", model.PasswordInput);

        model.PasswordInput = "sample-staff";
        await model.SignInCommand.ExecuteAsync(null);
        Assert.True(model.IsSignedIn);
        Assert.Equal("Signed in. Chiron, Astra and Achilles on this machine are signed in too.", model.Message);
        // The email shown is the account's stored form, not what was typed, because the session
        // copies it from the matched account.
        Assert.Equal(("Alex Morgan", "alex@northgarage.example", "North Garage", true), (model.Who, model.Email, model.OrgLine, model.IsStaff));
        // SignedInFrom is the name of the client that wrote the session, so this expects the
        // model's client to be named renmevia.
        Assert.Equal("Signed in from renmevia", model.SessionLine);
        Assert.Equal("", model.PasswordInput);

        await model.RefreshCommand.ExecuteAsync(null);
        Assert.StartsWith("Session renewed. You can work offline until ", model.Message);

        await model.SignOutCommand.ExecuteAsync(null);
        Assert.False(model.IsSignedIn);
        Assert.Equal("Signed out of Renmevia on this machine.", model.Message);
        Assert.Equal(("", ""), (model.Who, model.SessionLine));
    }

    [AvaloniaFact]
    public void A_session_a_day_from_its_deadline_that_cannot_refresh_asks_to_reconnect()
    {
        // Without accounts.json the account client reports the service unreachable, so this
        // session can't be renewed.
        File.Delete(Path.Combine(Home, "accounts.json"));
        // Property names are camelCase to match the web-default JSON options. activeOrgName is
        // left out, so it reads as null. offlineUntil is one day ahead, in round-trip form.
        File.WriteAllText(Path.Combine(Home, "session.json"), $$"""
            {"who":"Sam Rivera","email":"sam@example.com","isStaff":false,"activeOrgKind":"personal",
             "offlineUntil":"{{DateTimeOffset.UtcNow.AddDays(1):O}}","signedInFrom":"chiron"}
            """);

        using var model = new MainViewModel();

        Assert.StartsWith("Signed in — reconnect before ", model.SessionLine);
        Assert.Equal("Personal account", model.OrgLine);
        Assert.False(model.IsStaff);
    }

    [AvaloniaFact]
    public async Task A_sign_in_by_another_app_of_the_suite_shows_without_a_click()
    {
        using var model = new MainViewModel();
        Assert.False(model.IsSignedIn);

        // A separate client named chiron writes session.json without calling the model, so Until
        // pumps the UI thread while the model has to notice the change itself.
        await new AccountClient("chiron").SignInAsync("sam@example.com", "sample-personal");
        await Until(() => model.IsSignedIn);

        Assert.Equal("Sam Rivera", model.Who);
        Assert.Equal("Signed in from chiron", model.SessionLine);
    }

    [AvaloniaFact]
    public void The_machine_code_is_twelve_upper_case_hex_characters()
    {
        using var model = new MainViewModel();
        Assert.Matches("^[0-9A-F]{12}$", model.Fingerprint);
    }
}
