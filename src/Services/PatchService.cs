/*
 * Brings the install in line with the server's latest version. It fetches the version, hashes
 * every local file, fetches the server's hash list and downloads each file that is missing locally
 * or whose hash differs. Files are streamed into the launcher folder one after another, with
 * progress reported per chunk as an overall percentage. Exceptions are caught and returned as an
 * unsuccessful PatchResult rather than thrown.
 */
using GallaRix.Models;
using System.Net.Http;
using System.IO;

namespace GallaRix.Services;

public static class PatchService
{
    /// <summary>
    /// A single shared client is used so each file download reuses it rather than creating a client
    /// per file.
    /// </summary>
    private static readonly HttpClient httpClient =
    new();

    public static async Task<PatchResult>
    PatchToLatestAsync(
        Action<double, string> progressCallback)
    {
        var result =
            new PatchResult();

        try
        {
            string latestVersion =
                await VersionService
                .GetServerGameVersionAsync();

            if (string.IsNullOrWhiteSpace(
                latestVersion))
            {
                result.Success = false;

                result.Message =
                    "Aktuelle Spielversion konnte nicht abgerufen werden.";

                return result;
            }

            // Hashes every file under the folder, including ones the server list doesn't name.
            // Only server entries are iterated, so extra local files are left in place.
            var localHashes =
                HashService
                .GetLocalHashes();

            var serverHashes =
                await HashService
                .GetServerHashesAsync(
                    latestVersion);

            var filesToDownload =
                new List<string>();

            foreach (var serverFile
                in serverHashes)
            {
                // A server entry with no matching local file is downloaded.
                if (!localHashes.TryGetValue(
                    serverFile.Key,
                    out string? localHash))
                {
                    filesToDownload.Add(
                        serverFile.Key);

                    continue;
                }

                // The comparison ignores case, so a lowercase server hash still matches the
                // uppercase hex from HashUtility.
                if (!
                    string.Equals(
                        localHash,
                        serverFile.Value,
                        StringComparison
                            .OrdinalIgnoreCase))
                {
                    filesToDownload.Add(
                        serverFile.Key);
                }
            }

            // Holds the 1-based index of the current file, which DownloadFileAsync uses for the
            // overall percentage.
            int current = 0;

            foreach (var file
                in filesToDownload)
            {
                current++;

                await
                DownloadFileAsync(
                    latestVersion,
                    file,
                    current,
                    filesToDownload.Count,
                    progressCallback);
            }

            // A run with nothing to download still counts as success, with DownloadedFiles set to
            // zero.
            result.Success = true;

            result.DownloadedFiles =
                filesToDownload.Count;

            result.Message =
                "Update erfolgreich.";

            return result;
        }
        catch (Exception ex)
        {
            // Any exception from the steps above ends the run, including a rejected path or an
            // HTTP error status. Files already written stay on disk.
            result.Success = false;

            result.Message =
                ex.Message;

            return result;
        }
    }

    private static async Task
    DownloadFileAsync(
        string version,
        string relativePath,
        int currentFile,
        int totalFiles,
        Action<double, string>
            progressCallback)
    {
        string url =
            $"{ServerSettings.DownloadsUrl}/{version}/{relativePath}";

        string basePath =
            Path.GetFullPath(
                AppDomain.CurrentDomain
                .BaseDirectory);

        // The trailing separator keeps the prefix check below from accepting a sibling folder, for
        // example C:\Game matching C:\GameOld\x.
        if (!Path.EndsInDirectorySeparator(basePath))
        {
            basePath += Path.DirectorySeparatorChar;
        }

        // GetFullPath resolves ".." segments, so a listed path like ../x resolves outside basePath
        // and fails the check.
        string localPath =
            Path.GetFullPath(
                Path.Combine(
                    basePath,
                    relativePath));

        if (!localPath.StartsWith(
                basePath,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Ungültiger Dateipfad: " +
                relativePath);
        }

        // Creates parent folders for nested paths such as data/maps/a.bin.
        CreateDirectory(localPath);

        // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather than
        // buffered whole.
        using var response =
            await httpClient.GetAsync(
                url,
                HttpCompletionOption
                    .ResponseHeadersRead);

        response.EnsureSuccessStatusCode();

        // Set to -1 when the response carries no Content-Length.
        long totalBytes =
            response.Content.Headers
                .ContentLength ?? -1L;

        using var input =
            await response.Content
                .ReadAsStreamAsync();

        // File.Create truncates an existing file, so a changed file is overwritten in place.
        using var output =
            File.Create(localPath);

        byte[] buffer =
            new byte[81920];

        long downloaded = 0;

        while (true)
        {
            int read =
                await input.ReadAsync(
                    buffer,
                    0,
                    buffer.Length);

            if (read <= 0)
                break;

            await output.WriteAsync(
                buffer,
                0,
                read);

            downloaded += read;

            // Without a known length, each chunk counts as the whole file.
            double fileFraction =
                totalBytes > 0
                ? (double)downloaded /
                  totalBytes
                : 1;

            // Example: for file 3 of 4 with half of it read, ((3-1)+0.5)/4*100 gives 62.5%.
            double overallPercent =
                totalFiles > 0
                ? ((currentFile - 1) +
                  fileFraction) /
                  totalFiles * 100

                : 100;

            // Invoked once per chunk of up to 81920 bytes.
            progressCallback?.Invoke(
                overallPercent,
                relativePath);
        }
    }

    private static void CreateDirectory(
        string filePath)
    {
        string? dir =
            Path.GetDirectoryName(
                filePath);

        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }
}
