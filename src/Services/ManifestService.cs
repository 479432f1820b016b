/*
 * Downloads a version's manifest.txt and returns its lines, trimmed, one entry per line.
 */
using System.Net.Http;

namespace GallaRix.Services;

internal class ManifestEntry
{
}

public static class ManifestService
{
    private static readonly HttpClient httpClient =
        new();

    public static async Task<List<string>> GetManifestAsync(string version)
    {
        string url =
            $"{ServerSettings.DownloadsUrl}/{version}/manifest.txt";

        string content =
            await httpClient.GetStringAsync(url);

        // Empty entries are dropped before trimming, so a line holding only '\r' or spaces stays
        // in the list as an empty string.
        return content
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .ToList();
    }
}
