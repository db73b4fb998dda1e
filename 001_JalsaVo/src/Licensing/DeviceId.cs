/*
 * Gives each machine an id that is computed once per process. Build takes the 64-bit registry
 * MachineGuid, or an id stored in the user's application data folder when that is missing. It adds
 * a fixed prefix, hashes the result with SHA-256 and returns "DEV-" plus the first 8 hash bytes as
 * lowercase hex. FriendlyName is a readable machine and user label.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace JalsaVo.Licensing;

/// Stable per-machine device id, derived from the Windows MachineGuid.
public static class DeviceId
{
    private static string? _cached;

    /// <summary>
    /// Built on first read, then reused for the rest of the process.
    /// </summary>
    public static string Current => _cached ??= Build();

    public static string FriendlyName
    {
        get
        {
            // If either environment property throws, a fixed label is returned.
            try { return Environment.MachineName + " / " + Environment.UserName; }
            catch { return "جهاز"; }
        }
    }

    private static string Build()
    {
        var machineGuid = ReadMachineGuid() ?? ReadOrCreatePersistentId();
        var seed = "mt-jalsavo:" + machineGuid;
        // SHA-256 gives 32 bytes and only the first 8 are kept, so the id is "DEV-" plus 16 hex
        // characters, 20 characters in all.
        var digest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)), 0, 8).ToLowerInvariant();
        return "DEV-" + digest;
    }

    private static string? ReadMachineGuid()
    {
        try
        {
            // The 64-bit view is opened explicitly so a 32-bit process still reads the real key.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            var value = key?.GetValue("MachineGuid") as string;
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
        catch { return null; }
    }

    /// Fallback only: a machine without a MachineGuid gets its own stable id,
    /// persisted in the user's application data folder.
    private static string ReadOrCreatePersistentId()
    {
        try
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRONOR JalsaVo");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "device.id");
            if (File.Exists(path))
            {
                var existing = File.ReadAllText(path).Trim();
                // An empty or whitespace-only file falls through and is replaced by a new id.
                if (!string.IsNullOrWhiteSpace(existing)) return existing;
            }
            // Format "N" gives 32 hex digits with no hyphens.
            var id = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, id);
            return id;
        }
        catch { return Environment.MachineName; }
    }
}
