using System.IO.Hashing;
using System.Net;
using System.Text;
using VelvoTor.Models;
using VelvoTor.Services;
using Xunit;

namespace VelvoTor.Tests;

public class InstallationTests
{
    private static async Task<ServerInfo> StandInServer()
    {
        TestEnvironment.UsePortal();
        return (await ServerConfig.GetServersAsync())[0];
    }

    /// <summary>
    /// Relative paths with '/' separators in ordinal order, so two trees compare equal whatever the
    /// enumeration order or the OS separator.
    /// </summary>
    private static string[] RelativeFiles(string folder) =>
        Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/'))
            .Order(StringComparer.Ordinal)
            .ToArray();

    [Fact]
    public async Task InstallIntoAnEmptyFolderDownloadsExactlyTheClientFiles()
    {
        var server = await StandInServer();
        // The "client" subfolder does not exist yet, so the install has to create its target
        // folder itself.
        var folder = Path.Combine(Directory.CreateTempSubdirectory("install-").FullName, "client");
        var stages = new List<string>();

        var result = await InstallationService.InstallServerAsync(server, folder, (_, stage, _) => stages.Add(stage));

        Assert.True(result.Success, result.Message);
        Assert.Equal(RelativeFiles(TestEnvironment.ClientFiles), RelativeFiles(folder));
        Assert.Contains("finalcheck", stages);
        // "finalcheck" must appear somewhere, and "completed" must be the last stage reported.
        Assert.Equal("completed", stages[^1]);
        Assert.Equal(
            File.ReadAllBytes(Path.Combine(TestEnvironment.ClientFiles, "content/maps/0001.map")),
            File.ReadAllBytes(Path.Combine(folder, "content/maps/0001.map")));
    }

    [Fact]
    public async Task UpdateRepairsMissingAndChangedFilesAndRemovesObsoleteOnes()
    {
        var server = await StandInServer();
        var folder = Directory.CreateTempSubdirectory("update-").FullName;
        Assert.True((await InstallationService.InstallServerAsync(server, folder, null)).Success);
        // One file missing, one changed, and an extra file in an extra folder; the update must
        // bring back exactly the client tree.
        File.Delete(Path.Combine(folder, "content/lang/fr.txt"));
        File.AppendAllText(Path.Combine(folder, "version.txt"), "changed");
        Directory.CreateDirectory(Path.Combine(folder, "old"));
        File.WriteAllText(Path.Combine(folder, "old/obsolete.dat"), "x");

        var result = await InstallationService.UpdateServerAsync(server, folder, null);

        Assert.True(result.Success, result.Message);
        Assert.Empty(result.MissingFiles);
        Assert.Empty(result.CorruptedFiles);
        Assert.Equal(RelativeFiles(TestEnvironment.ClientFiles), RelativeFiles(folder));
        Assert.Equal(
            File.ReadAllText(Path.Combine(TestEnvironment.ClientFiles, "version.txt")),
            File.ReadAllText(Path.Combine(folder, "version.txt")));
        // Removing obsolete files also removes the folder they leave empty.
        Assert.False(Directory.Exists(Path.Combine(folder, "old")));
    }

    [Fact]
    public async Task UnreachableFileServerGivesAFailedResultWithItsMessage()
    {
        // FreePort closes its listener before returning, so the connection is refused.
        var server = new ServerInfo { Id = "down", Name = "Down", UrlWindows = $"http://127.0.0.1:{TestEnvironment.FreePort()}/client" };
        var folder = Directory.CreateTempSubdirectory("down-").FullName;

        var result = await InstallationService.InstallServerAsync(server, folder, null);

        Assert.False(result.Success);
        Assert.StartsWith("Erreur", result.Message);
    }

    [Fact]
    public void ParseChecksumFileFollowsItsFormatRules()
    {
        // CRLF is accepted and the VERSION line is skipped. Backslashes become '/', and the hash
        // is lowercased and left-padded to 16 digits ("abc" gives "0000000000000abc"). Blank lines
        // and lines without '=' are dropped, and a missing or non-numeric size gives null.
        var entries = FileVerificationService.ParseChecksumFile(
            "VERSION=42\r\n" +
            "Dofus.exe=13EFF5F778F2E40B=3687\n" +
            "content\\lang\\fr.txt=abc=56\n" +
            "\n" +
            "nosize.txt=0123456789abcdef\n" +
            "badsize.txt=0123456789abcdef=big\n" +
            "not an entry\n");

        Assert.Equal(new[] { "Dofus.exe", "content/lang/fr.txt", "nosize.txt", "badsize.txt" }, entries.Select(e => e.FilePath));
        Assert.Equal("13eff5f778f2e40b", entries[0].ExpectedHash);
        Assert.Equal(3687, entries[0].ExpectedSize);
        Assert.Equal("0000000000000abc", entries[1].ExpectedHash);
        Assert.Null(entries[2].ExpectedSize);
        Assert.Null(entries[3].ExpectedSize);
    }

    [Fact]
    public async Task VerificationHashesAFileOverTwoGigabytes()
    {
        var folder = Directory.CreateTempSubdirectory("large-").FullName;
        // 1L << 31 is 2,147,483,648 bytes, one past int.MaxValue, so any size or offset kept in an
        // int would overflow.
        const long size = 1L << 31;
        using (var file = File.Create(Path.Combine(folder, "data.d2p")))
            file.SetLength(size);
        var expected = new XxHash64();
        // 2048 appends of 1 MiB of zeros (2048 × 1,048,576 = 2^31) give the hash of the file that
        // SetLength filled with zeros.
        var zeros = new byte[1 << 20];
        for (long done = 0; done < size; done += zeros.Length)
            expected.Append(zeros);
        var url = $"http://127.0.0.1:{TestEnvironment.FreePort()}/client/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Only the first request is answered, with a single checksum line for the one file.
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.ASCII.GetBytes($"data.d2p={expected.GetCurrentHashAsUInt64():x16}={size}\n"));
            context.Response.Close();
        });

        var result = await FileVerificationService.VerifyServerFilesAsync(new ServerInfo { Id = "large", UrlWindows = url }, folder);

        // Deleted before the asserts so that a failing assert does not leave 2 GiB behind.
        Directory.Delete(folder, true);
        Assert.Empty(result.CorruptedFiles);
        Assert.Equal(1, result.VerifiedFiles);
    }

    [Fact]
    public async Task XXHashIsXxh64WithSeedZero()
    {
        // Empty input checks the seed-0 value, and the bool picks lowercase or uppercase hex.
        Assert.Equal("ef46db3751d8e999", await XXHashService.ComputeHashAsync(new MemoryStream(), true));
        Assert.Equal("44BC2CF5AD770999", await XXHashService.ComputeHashAsync(new MemoryStream(Encoding.ASCII.GetBytes("abc")), false));
    }
}
