// Stand-in for Chiron.Cloud's account client and, behind it, the Renmevia account service:
// the service's accounts are `accounts.json` and the machine-wide account store is `session.json`,
// both in the folder that `RENMEVIA_HOME` names.
using System.Text.Json;

namespace Chiron.Cloud;

public sealed record AccountSession(
    string Who, string Email, bool IsStaff, string ActiveOrgKind, string? ActiveOrgName,
    DateTimeOffset OfflineUntil, string SignedInFrom);

public sealed record AccountResult(bool Ok, string Message);

internal sealed record Account(
    string Email, string Password, string Who, bool IsStaff, string OrgKind, string? OrgName);

public sealed class AccountClient(string clientName)
{
    private const string Unreachable = "Could not reach Renmevia. Check the connection and try again.";
    private static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(14);
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    internal static string SessionFile => RenmeviaHome.PathOf("session.json");
    private static string AccountsFile => RenmeviaHome.PathOf("accounts.json");

    /// <summary>Read afresh from the machine-wide store on every call.</summary>
    public AccountSession? Current =>
        File.Exists(SessionFile) ? JsonSerializer.Deserialize<AccountSession>(File.ReadAllText(SessionFile), Json) : null;

    public Task<AccountResult> SignInAsync(string email, string password)
    {
        if (string.IsNullOrWhiteSpace(email)) return Result(false, "Enter your email.");
        if (string.IsNullOrEmpty(password)) return Result(false, "Enter your password.");
        if (LoadAccounts() is not { } accounts) return Result(false, Unreachable);

        var account = accounts.FirstOrDefault(a =>
            string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase) && a.Password == password);
        if (account is null) return Result(false, "That email and password don't match an account.");

        Write(account);
        return Result(true, $"Signed in as {account.Who}.");
    }

    public Task<AccountResult> RefreshAsync()
    {
        if (Current is not { } session) return Result(false, "Nobody is signed in.");
        if (LoadAccounts() is not { } accounts) return Result(false, Unreachable);

        var account = accounts.FirstOrDefault(a => string.Equals(a.Email, session.Email, StringComparison.OrdinalIgnoreCase));
        if (account is null) return Result(false, "This account is no longer on Renmevia.");

        var renewed = Write(account);
        return Result(true, $"Session renewed. You can work offline until {renewed.OfflineUntil:d MMM yyyy}.");
    }

    public Task SignOutAsync()
    {
        File.Delete(SessionFile);
        return Task.CompletedTask;
    }

    private static List<Account>? LoadAccounts() =>
        File.Exists(AccountsFile) ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(AccountsFile), Json) : null;

    private AccountSession Write(Account account)
    {
        var session = new AccountSession(account.Who, account.Email, account.IsStaff, account.OrgKind, account.OrgName,
            DateTimeOffset.UtcNow + OfflineGrace, clientName);
        // Written beside the store and moved over it, so no app of the suite reads half a file.
        Directory.CreateDirectory(RenmeviaHome.Folder);
        var temporary = SessionFile + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(session, Json));
        File.Move(temporary, SessionFile, overwrite: true);
        return session;
    }

    private static Task<AccountResult> Result(bool ok, string message) => Task.FromResult(new AccountResult(ok, message));
}
