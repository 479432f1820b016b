/*
 * Runs the launcher's version, manifest and patch services end to end against a local
 * ReleaseServer. The constructor builds a three-file release in a temp folder, serves it as
 * version 1.0.1 and points the static ServerSettings.DownloadsUrl at it. Dispose stops the server
 * and deletes the release and the copied files in the game folder. Parallel runs are turned off
 * because every test rewrites that one static URL and shares one game folder.
 */
using GallaRix.Services;
using UpdateServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallaRix.Tests;

// The services take this test output folder as the game folder: each test
// serves a fresh release on 127.0.0.1 and removes what it downloaded.
public sealed class LauncherTests : IDisposable
{
    /// <summary>
    /// Patched files are compared and deleted here, and the folder outlives each test, so Dispose
    /// has to empty it again.
    /// </summary>
    private static readonly string GameFolder = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Paths are relative to the release root with forward slashes, matching how the server keys
    /// its files.
    /// </summary>
    private static readonly string[] ReleaseFiles = { "AlveDex.exe", "readme.txt", "data/levels.txt" };

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own release folder.
    /// </summary>
    private readonly string release = Directory.CreateTempSubdirectory("alvedex-release").FullName;
    private readonly ReleaseServer server;

    public LauncherTests()
    {
        File.Copy(typeof(LauncherTests).Assembly.Location, Path.Combine(release, "AlveDex.exe"));
        File.WriteAllText(Path.Combine(release, "readme.txt"), "AlveDex");
        Directory.CreateDirectory(Path.Combine(release, "data"));
        File.WriteAllText(Path.Combine(release, "data", "levels.txt"), "level 1\nlevel 2\n");
        // The server lists the files under the 1.0.1/ prefix, and the version assertions below
        // expect this value.
        server = new ReleaseServer(release, "1.0.1");
        ServerSettings.DownloadsUrl = server.DownloadsUrl;
    }

    public void Dispose()
    {
        server.Dispose();
        // File.Delete does nothing for an absent file, so tests that never patched still clean up.
        // Directory.Delete throws when the folder is absent, hence the Exists check.
        File.Delete(Path.Combine(GameFolder, "AlveDex.exe"));
        File.Delete(Path.Combine(GameFolder, "readme.txt"));
        if (Directory.Exists(Path.Combine(GameFolder, "data")))
            Directory.Delete(Path.Combine(GameFolder, "data"), true);
        Directory.Delete(release, true);
    }

    private static Task<Models.PatchResult> PatchAsync() =>
        PatchService.PatchToLatestAsync((_, _) => { });

    [Fact]
    public async Task Update_DownloadsEachFileOfTheRelease()
    {
        double lastPercent = 0;
        // The callback keeps only the last percent reported, and a finished patch must end at
        // exactly 100.
        var result = await PatchService.PatchToLatestAsync((percent, _) => lastPercent = percent);

        Assert.True(result.Success, result.Message);
        Assert.Equal(ReleaseFiles.Length, result.DownloadedFiles);
        foreach (var file in ReleaseFiles)
            Assert.Equal(File.ReadAllBytes(Path.Combine(release, file)), File.ReadAllBytes(Path.Combine(GameFolder, file)));
        Assert.Equal(100, lastPercent);
    }

    [Fact]
    public async Task Update_DownloadsOnlyMissingOrChangedFiles()
    {
        await PatchAsync();
        // A second run over an unchanged game folder is expected to fetch nothing.
        Assert.Equal(0, (await PatchAsync()).DownloadedFiles);

        string levels = Path.Combine(GameFolder, "data", "levels.txt");
        // Changing one file's content makes only that file differ from the release, so exactly one
        // download is expected.
        File.WriteAllText(levels, "damaged");
        var repaired = await PatchAsync();

        Assert.True(repaired.Success, repaired.Message);
        Assert.Equal(1, repaired.DownloadedFiles);
        Assert.Equal(File.ReadAllBytes(Path.Combine(release, "data", "levels.txt")), File.ReadAllBytes(levels));
    }

    [Fact]
    public async Task VersionCheck_ComparesTheInstalledGameWithTheServer()
    {
        // An earlier test's Dispose removed AlveDex.exe, so before patching the game is absent and
        // cannot count as up to date.
        Assert.False(VersionService.GameExists());
        Assert.False(await VersionService.IsGameUpToDateAsync());

        await PatchAsync();

        Assert.True(VersionService.GameExists());
        Assert.Equal("1.0.1", VersionService.GetLocalGameVersionRaw());
        Assert.Equal("1.0.1", await VersionService.GetServerGameVersionAsync());
        Assert.True(await VersionService.IsGameUpToDateAsync());
        Assert.False((await UpdateService.CheckForUpdatesAsync()).UpdateAvailable);

        // The setter changes what latest.txt answers at once, while the installed files stay at
        // 1.0.1, so an update must now be reported.
        server.Version = "1.0.2";
        var update = await UpdateService.CheckForUpdatesAsync();

        Assert.True(update.UpdateAvailable);
        Assert.Equal("Update verfügbar (1.0.2)", update.Status);
        Assert.False(await VersionService.IsGameUpToDateAsync());
    }

    [Fact]
    public async Task Manifest_ListsTheFilesOfTheRelease()
    {
        var manifest = await ManifestService.GetManifestAsync("1.0.1");

        // Both sides are sorted because the server lists files in Directory.GetFiles order, which
        // is not fixed.
        Assert.Equal(ReleaseFiles.Order(), manifest.Order());
    }

    [Fact]
    public async Task NoServer_ChecksAndUpdateFail()
    {
        // Closing the listener makes every later request to the URL fail.
        server.Dispose();

        Assert.Equal("", await VersionService.GetServerGameVersionAsync());
        var patch = await PatchAsync();
        Assert.False(patch.Success);
        Assert.Equal("Aktuelle Spielversion konnte nicht abgerufen werden.", patch.Message);
        Assert.StartsWith("Status: Fehler", (await UpdateService.CheckForUpdatesAsync()).Status);
    }
}
