/*
 * Launches the game executable from the launcher's own folder, passing the server version on the
 * command line, then shuts the launcher down. If the executable is missing, it shows an error and
 * the launcher stays open.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace GallaRix.Services;

public static class GameStarter
{
    public static void Start(string gameVersion)
    {
        string basePath =
            AppDomain.CurrentDomain.BaseDirectory;

        string gameExe =
            Path.Combine(
                basePath,
                "AlveDex.exe");

        if (!File.Exists(gameExe))
        {
            MessageBox.Show(
                "AlveDex.exe wurde nicht gefunden.",
                "Fehler",
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            return;
        }

        // Example: version 1.2.3 gives the arguments "--launcher --version=1.2.3".
        Process.Start(new ProcessStartInfo
        {
            FileName = gameExe,
            Arguments =
                $"--launcher --version={gameVersion}",

            WorkingDirectory =
                Path.GetDirectoryName(gameExe),

            UseShellExecute = true
        });

        Application.Current.Shutdown();
    }
}
