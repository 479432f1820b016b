/*
 * Reads the installed game's version from the executable's file-version resource and the server's
 * latest version from latest.txt. Both are normalised to at most three dot-separated parts so they
 * can be compared. The local reading is cached in LocalVersion, with "unknown" marking a missing
 * or unreadable version. GetLocalGameVersion returns display text, and GetLocalGameVersionRaw
 * returns the cached value after refreshing it.
 */
using System.IO;
using System.Diagnostics;
using System.Net.Http;

namespace GallaRix.Services;

public static class VersionService
{
    private static readonly HttpClient httpClient =
        new();

    /// <summary>
    /// Changes only when GetLocalGameVersion runs, so direct readers see the last refresh.
    /// </summary>
    public static string LocalVersion { get; private set; } = "unknown";

    private static string GameExePath =>
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlveDex.exe");

    public static bool GameExists()
    {
        return File.Exists(GameExePath);
    }

    public static string GetLocalGameVersion()
    {
        if (!File.Exists(GameExePath))
        {
            LocalVersion = "unknown";
            return "Version: unbekannt";
        }

        try
        {
            var info = FileVersionInfo.GetVersionInfo(GameExePath);
            string version = info.FileVersion?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(version))
            {
                LocalVersion = "unknown";
                return "Version: unbekannt";
            }

            LocalVersion = NormalizeVersion(version);
            return "Version: " + LocalVersion;
        }
        catch
        {
            LocalVersion = "unknown";
            return "Version: unbekannt";
        }
    }

    public static string GetLocalGameVersionRaw()
    {
        // Called only to refresh LocalVersion; the display string it returns is discarded.
        GetLocalGameVersion();
        return LocalVersion;
    }

    public static async Task<string> GetServerGameVersionAsync()
    {
        try
        {
            string version = (await httpClient.GetStringAsync(
                ServerSettings.DownloadsUrl + "/latest.txt"))
                .Trim();

            return NormalizeVersion(version);
        }
        catch
        {
            // Any failure yields an empty string, which callers treat as the server version being
            // unavailable.
            return "";
        }
    }

    public static async Task<bool> IsGameUpToDateAsync()
    {
        string localVersion = GetLocalGameVersionRaw();

        if (localVersion == "unknown")
            return false;

        string latestVersion = await GetServerGameVersionAsync();

        // Here a missing server version becomes an exception instead of a false result.
        if (string.IsNullOrWhiteSpace(latestVersion))
            throw new HttpRequestException(
                "Aktuelle Spielversion konnte nicht abgerufen werden.");

        return string.Equals(localVersion, latestVersion, StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeVersion(string version)
    {
        version = version.Trim();

        var parts = version.Split('.');

        if (parts.Length >= 3)
        {
            return $"{parts[0]}.{parts[1]}.{parts[2]}";
        }

        return version;
    }
}
