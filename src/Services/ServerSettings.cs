/*
 * Holds the update server's downloads URL, taken from GALLARIX_UPDATE_URL when set and replaceable
 * at run time.
 */
namespace GallaRix.Services;

public static class ServerSettings
{
    public static string DownloadsUrl { get; set; } =
        Environment.GetEnvironmentVariable("GALLARIX_UPDATE_URL")
        ?? "https://updates.example/downloads";
}
