/*
 * Builds two maps from relative path to SHA-256 hex, which PatchService compares. One comes from
 * every file under the launcher folder, the other from the server's hashes.txt for a given
 * version. Keys use forward slashes so local paths match server entries.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using GallaRix.Utilities;

namespace GallaRix.Services;

internal class HashService
{
    public static Dictionary<string, string> GetLocalHashes()
    {
        var hashes = new Dictionary<string, string>();

        var root = AppDomain.CurrentDomain.BaseDirectory;

        foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            // Windows separators become '/', so data\a.pak becomes data/a.pak to match the
            // server's keys.
            var relativePath = Path.GetRelativePath(root, file).Replace("\\", "/");

            hashes[relativePath] = HashUtility.GetFileHash(file);
        }

        return hashes;
    }

    public static async Task<Dictionary<string, string>> GetServerHashesAsync(string version)
    {
        var hashes = new Dictionary<string, string>();

        using var client = new HttpClient();

        var content = await client.GetStringAsync(
            $"{ServerSettings.DownloadsUrl}/{version}/hashes.txt");

        foreach (var line in content.Split('\n'))
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            // Each line has the form "path|hash". The hash is trimmed to drop a trailing '\r' from
            // CRLF text, and a later duplicate path overwrites the earlier one.
            var parts = line.Split('|');

            hashes[parts[0]] = parts[1].Trim();
        }

        return hashes;
    }
}
