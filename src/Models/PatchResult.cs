/*
 * Carries a patch run's outcome; the window shows Message as status text.
 */
namespace GallaRix.Models;

public class PatchResult
{
    public bool Success { get; set; }

    public bool UpdateAvailable { get; set; }

    public int DownloadedFiles { get; set; }

    public string Message { get; set; } = "";
}
