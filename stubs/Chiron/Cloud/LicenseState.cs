// Stand-in for Chiron.Cloud's licence state and the Renmevia licence service behind it. The
// service can't be had, so this one always refuses: no product has a licence, and nothing grants one.
namespace Chiron.Cloud;

public enum EntitlementStatus { Ok, DueSoon, None }

public sealed class LicenseState
{
    private LicenseState() { }

    public static LicenseState Load(string product) => new();

    public EntitlementStatus Evaluate(DateTimeOffset now) => EntitlementStatus.None;

    public string Describe(DateTimeOffset now) => "No licence on this account";
}
