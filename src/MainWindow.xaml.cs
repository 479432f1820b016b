/*
 * Drives the launcher window. On load it reads the installed game's version, fetches the server's
 * latest version and sets the button to PLAY or UPDATE. The button handler either launches the
 * game with the server version or runs a patch, then re-checks versions so the button reflects the
 * new files. The fields serverGameVersion and gameIsUpToDate carry the last check's outcome into
 * the click handler, so a check must finish before a click can start the game. Patch progress
 * arrives through a callback and is applied on the window's thread.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using GallaRix.Services;
using GallaRix.Models;

namespace GallaRix;

public partial class MainWindow : Window
{
    /// <summary>
    /// Holds the last server version seen by CheckGameVersionAsync. It is empty when the server
    /// could not be reached, which blocks launching.
    /// </summary>
    private string serverGameVersion = "";
    /// <summary>
    /// True only after a check found the local and server versions equal. It is reset to false at
    /// the start of every check, so a failed check leaves the button in update mode.
    /// </summary>
    private bool gameIsUpToDate = false;

    public MainWindow()
    {
        InitializeComponent();
        // The check runs on Loaded so the controls exist before the check writes to them.
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        await InitializeLauncher();
    }

    private async Task InitializeLauncher()
    {
        // Runs first so the local version shows even if the server request is slow or fails.
        LoadLocalVersion();
        await CheckGameVersionAsync();
    }

    private void LoadLocalVersion()
    {
        string versionText =
            VersionService.GetLocalGameVersion();

        if (!string.IsNullOrEmpty(versionText))
        {
            LocalVersionText.Text =
                versionText;
        }
        else
        {
            LocalVersionText.Text =
                "Local Version: not available";
        }
    }

    private async void PlayButton_Click(object sender, RoutedEventArgs e)
    {
        // When the versions matched on the last check, the button launches the game instead of
        // patching.
        if (gameIsUpToDate)
        {
            // Refuses to start while a process with the game executable's name is already running.
            var running = Process.GetProcessesByName("AlveDex");

            if (running.Length > 0)
            {
                MessageBox.Show("Close the game first.");
                return;
            }

            if (string.IsNullOrEmpty(serverGameVersion))
            {
                MessageBox.Show(
                    "Die aktuelle Spielversion konnte nicht ermittelt werden.",
                    "Fehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return;
            }

            GameStarter.Start(serverGameVersion);
            return;
        }

        // The same guard applies before patching, because patching writes files into the folder
        // the game runs from.
        var runningGame = Process.GetProcessesByName("AlveDex");

        if (runningGame.Length > 0)
        {
            MessageBox.Show(
                "Close the game first.");
            return;
        }

        try
        {
            // The button is disabled during the patch so a second click cannot start a concurrent
            // download. The finally block re-enables it even after an exception.
            PlayButton.IsEnabled = false;

            StatusText.Text =
                "Status: Update downloading...";

            var result =
                await PatchService
                .PatchToLatestAsync(
                    UpdateProgress);

            StatusText.Text =
                result.Message;

            if (result.Success)
            {
                // Success alone does not set PLAY. The re-check switches the button only when the
                // executable's version now matches the server.
                await CheckGameVersionAsync();
            }
            else
            {
                MessageBox.Show(
                    result.Message);
            }
        }
        catch (Exception ex)
        {
            StatusText.Text =
                "Status: Error (" +
                ex.Message +
                ")";
        }
        finally
        {
            PlayButton.IsEnabled = true;
        }
    }

    private async Task CheckGameVersionAsync()
    {
        StatusText.Text = "Status: Checking game version...";
        gameIsUpToDate = false;

        // Without the executable no local version can be read. The server version is still fetched
        // and stored, and the button is always UPDATE in this branch.
        if (!VersionService.GameExists())
        {
            LoadLocalVersion();
            ServerVersionText.Text = "Server-Version: checking...";

            string installRemote = await VersionService.GetServerGameVersionAsync();
            if (string.IsNullOrWhiteSpace(installRemote))
            {
                serverGameVersion = "";
                ServerVersionText.Text = "Server-Version: not available";
                PlayButton.Content = "UPDATE";
                StatusText.Text = "Status: Could not check for updates.";
                return;
            }

            serverGameVersion = installRemote;
            ServerVersionText.Text = "Server-Version: " + serverGameVersion;
            PlayButton.Content = "UPDATE";
            StatusText.Text = "Status: Game not installed.";
            return;
        }

        LoadLocalVersion();

        // Returns "unknown" when the file version can't be read. This raw form is used for
        // comparison, while LoadLocalVersion only sets the display text.
        string localVersion = VersionService.GetLocalGameVersionRaw();
        string remote = await VersionService.GetServerGameVersionAsync();

        if (string.IsNullOrWhiteSpace(remote))
        {
            serverGameVersion = "";
            ServerVersionText.Text = "Server-Version: not available";
            PlayButton.Content = "UPDATE";
            StatusText.Text = "Status: Could not check for updates.";
            return;
        }

        serverGameVersion = remote;
        ServerVersionText.Text = "Server-Version: " + serverGameVersion;

        // An unreadable local version can't be compared, so an update is offered while
        // serverGameVersion stays set.
        if (localVersion == "unknown")
        {
            PlayButton.Content = "UPDATE";
            StatusText.Text = "Status: Game version unknown.";
            return;
        }

        if (string.Equals(localVersion, remote, StringComparison.OrdinalIgnoreCase))
        {
            gameIsUpToDate = true;
            PlayButton.Content = "PLAY";
            StatusText.Text = "Status: Game is up to date.";
        }
        else
        {
            PlayButton.Content = "UPDATE";
            StatusText.Text = "Status: Update available " +
                              "(" + localVersion + " → " +
                              remote + ")";
        }
    }

    /// <summary>
    /// Dispatcher.Invoke runs the progress bar and status updates on the window's thread, whichever
    /// thread calls this.
    /// </summary>
    private void UpdateProgress(double percent, string file)
    {
        Dispatcher.Invoke(() =>
        {
            PatchProgressBar.Value =
                percent;

            StatusText.Text =
                $"Downloading " +
                $"{Path.GetFileName(file)} " +
                $"({percent:F1}%)";
        });
    }
}
