/*
 * Reads the server's latest.txt and compares it with the local version cached in
 * VersionService.LocalVersion. It returns an UpdateResult with the server version, a flag and a
 * status text. The cached value is whatever the last GetLocalGameVersion call set, and it starts
 * as "unknown".
 */
using System.Net.Http;
using GallaRix.Models;

namespace GallaRix.Services;

public static class UpdateService
{
    public static async Task<UpdateResult>
    CheckForUpdatesAsync()
    {
        var result =
            new UpdateResult();

        try
        {
            using var client =
                new HttpClient();

            string latestVersion =
                (await client.GetStringAsync(
                    ServerSettings.DownloadsUrl + "/latest.txt"))
                .Trim();

            result.ServerVersion =
                latestVersion;

            if (latestVersion ==
                VersionService
                .LocalVersion)
            {
                result.UpdateAvailable =
                    false;

                result.Status =
                    "Status: Spiel aktuell";
            }
            else
            {
                result.UpdateAvailable =
                    true;

                result.Status =
                    "Update verfügbar (" +
                    latestVersion +
                    ")";
            }

            return result;
        }
        catch (Exception ex)
        {
            // On any failure, no update is reported and the exception message goes into Status.
            result.UpdateAvailable =
                false;

            result.Status =
                "Status: Fehler (" +
                ex.Message +
                ")";

            return result;
        }
    }
}
