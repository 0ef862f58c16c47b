// Stand-in for Chiron.Cloud's device fingerprint: a salted hash of this machine's id.
using System.Security.Cryptography;
using System.Text;

namespace Chiron.Cloud;

public static class DeviceFingerprint
{
    private const string Salt = "renmevia-device:";

    /// <summary>SHA-256 of the salted machine id, in hex.</summary>
    public static string Current
    {
        get
        {
            var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Salt + id)));
        }
    }
}
