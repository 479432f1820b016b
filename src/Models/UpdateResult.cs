/*
 * Holds an update check's outcome: a flag, the server version and status text.
 */
namespace GallaRix.Models;

public class UpdateResult
{
    public bool UpdateAvailable { get; set; }

    public string ServerVersion { get; set; } = "";

    public string Status { get; set; } = "";
}
