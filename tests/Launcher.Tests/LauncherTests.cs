/*
 * Runs the launcher end to end against a real HTTP server on loopback. Each test gets a fresh temp
 * folder split into a served side and a client side, plus an HttpListener from UpdateServer.Start
 * on a free port whose address goes into LAUNCHER_SERVER_URL. A test writes files into the served
 * side with Put and publishes them, then Open or Check builds a LauncherForm, sets its private
 * ClientRoot by reflection and pumps messages until the action panel shows. Results are read from
 * private controls and from what the launcher leaves in the client folder, including
 * manifest-cache.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the launcher's own LauncherForm against the stand-in update server on loopback.
public class LauncherTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder, server and
    /// port, and Dispose removes them.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
    readonly string served, client;
    readonly HttpListener server;

    public LauncherTests()
    {
        served = Path.Combine(dir, "served");
        client = Path.Combine(dir, "client");
        Directory.CreateDirectory(served);
        Directory.CreateDirectory(client);
        // Binding port 0 lets the OS pick a free port; the probe is stopped at once so the
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = UpdateServer.Start(served, port);
        // The variable is process-wide, which is one reason parallel test runs are disabled above.
        Environment.SetEnvironmentVariable("LAUNCHER_SERVER_URL", "http://127.0.0.1:" + port + "/");
    }

    public void Dispose()
    {
        // Closing the listener makes the serving thread's GetContext throw, so that thread
        // returns.
        server.Close();
        Directory.Delete(dir, true);
    }

    // Writes a file with a whole-second mtime: Mono keeps file times only to the microsecond.
    static void Put(string root, string path, string text, int second = 0)
    {
        string full = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
        // Distinct seconds give distinct mtime ticks in the manifest, so a test can change a
        // timestamp without changing the content.
        File.SetLastWriteTimeUtc(full, new DateTime(2026, 1, 1, 0, 0, second, DateTimeKind.Utc));
    }

    static Dictionary<string, object> Json(string path)
    {
        // JavaScriptSerializer turns nested JSON objects into Dictionary<string, object> as well,
        // which the casts on the index rely on.
        return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
    }

    static T Get<T>(LauncherForm form, string field)
    {
        // Throws a NullReferenceException if the launcher no longer has a private instance field
        // by this name.
        return (T)typeof(LauncherForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    // Opens the launcher on a client folder as the program does and waits for its update check.
    static LauncherForm Open(string clientRoot)
    {
        var form = new LauncherForm();
        // Assigned before Show, so the form has the test folder from the moment it starts.
        typeof(LauncherForm).GetField("ClientRoot", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, clientRoot);
        form.Show();
        var deadline = DateTime.UtcNow.AddSeconds(60);
        // DoEvents lets the form process its events on this thread. If 60 s pass, the form is
        // returned anyway, and the status assertions report the failure.
        while (!Get<Panel>(form, "pnlActions").Visible && DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
        return form;
    }

    // Runs one update check; returns the status line and the log.
    string Check(out string log, string clientRoot = null)
    {
        using (var form = Open(clientRoot ?? client))
        {
            log = Get<TextBox>(form, "txtLog").Text;
            return Get<Label>(form, "lblStatus").Text;
        }
    }

    [Fact]
    public void FirstCheckDownloadsEveryPublishedFile()
    {
        var files = new[] { "data/maps/sea.txt", "data/readme.txt", "system/Game.cfg" };
        foreach (var f in files) Put(served, f, "content of " + f);
        UpdateServer.Publish(served);

        string log;
        Assert.Equal("Up to date - 3 file(s) updated.", Check(out log));
        foreach (var f in files)
            Assert.Equal(File.ReadAllBytes(Path.Combine(served, f)), File.ReadAllBytes(Path.Combine(client, f)));
        var index = (Dictionary<string, object>)Json(Path.Combine(served, "manifest-index.json"))["categories"];
        var cache = Json(Path.Combine(client, "manifest-cache.json"));
        // Three files under two top-level folders make two categories. The cache holds one entry
        // per category, whose value is that category's hash from the index.
        Assert.Equal(new[] { "data", "system" }, cache.Keys.OrderBy(k => k));
        foreach (var kv in index)
            Assert.Equal(((Dictionary<string, object>)kv.Value)["hash"], cache[kv.Key]);
    }

    [Fact]
    public void StartGameRunsGameExeWithItsArgumentsInTheClientFolder()
    {
        Directory.CreateDirectory(Path.Combine(client, "system"));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe"), Path.Combine(client, "system", "Game.exe"));
        // The served folder has no subfolders, so the index lists no categories and the check has
        // nothing to fetch.
        UpdateServer.Publish(served);

        var form = Open(client);
        Get<Button>(form, "btnStart").PerformClick();
        string started = Path.Combine(client, "game-started.txt");
        // The game runs as a separate process, so this waits up to 1000 × 20 ms = 20 s for its
        // output file to fill.
        for (int i = 0; i < 1000 && !(File.Exists(started) && new FileInfo(started).Length > 0); i++) Thread.Sleep(20);
        // The exact argument string is expected. The file appears in the client folder because the
        // game appends to a relative path, which shows that its working directory was the client
        // folder.
        Assert.Equal("Game started with arguments [pKcfT0PcaX] in " + client, File.ReadAllText(started).Trim());
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void RecheckSkipsUnchangedCategoriesAndReverifiesChangedOnes()
    {
        Put(served, "data/a.txt", "aaaa", 1);
        Put(served, "data/b.txt", "bbbb", 2);
        Put(served, "system/c.txt", "cccc", 3);
        UpdateServer.Publish(served);
        string log;
        Check(out log);

        // Neither hash in the index changed since the first check, so both categories are expected
        // to be skipped without loading their manifests.
        Assert.Equal("Already up to date.", Check(out log));
        Assert.Contains("[data] unchanged (2 file(s)) - skipped.", log);
        Assert.Contains("[system] unchanged (1 file(s)) - skipped.", log);

        Put(served, "data/a.txt", "AAAA", 5);
        // Only b.txt's mtime changes (second 2 → 6). This still changes the data manifest's hash,
        // so that category is checked again.
        Put(served, "data/b.txt", "bbbb", 6);
        UpdateServer.Publish(served);
        Assert.Equal("Up to date - 1 file(s) updated.", Check(out log));
        Assert.Contains("Fetching: data/a.txt", log);
        Assert.DoesNotContain("Fetching: data/b.txt", log);
        Assert.Equal("AAAA", File.ReadAllText(Path.Combine(client, "data/a.txt")));
        // b.txt is not fetched, yet its client mtime is expected to match the server's new mtime.
        Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(served, "data/b.txt")), File.GetLastWriteTimeUtc(Path.Combine(client, "data/b.txt")));
    }

    [Fact]
    public void ProtectedFilesAreLeftAloneOnceTheyExist()
    {
        foreach (var f in new[] { "cfg/keep.ini", "cfg/new.ini", "user/system.ini" }) Put(served, f, "server");
        UpdateServer.Publish(served);
        // Shows the rules for reading the list: comment and blank lines are ignored, and the
        // padded, backslashed, upper-case line still matches cfg/keep.ini. cfg/new.ini is listed
        // but absent from the client, so it is downloaded. user/system.ini is not on this list, so
        // it is overwritten.
        Put(client, "launcher-ignore.txt", "# own list\n\n  CFG\\Keep.ini \ncfg/new.ini\n");
        Put(client, "cfg/keep.ini", "mine");
        Put(client, "user/system.ini", "mine");

        string log;
        Check(out log);
        Assert.Contains("1 protected file(s) left untouched.", log);
        Assert.Equal("mine", File.ReadAllText(Path.Combine(client, "cfg/keep.ini")));
        Assert.Equal("server", File.ReadAllText(Path.Combine(client, "cfg/new.ini")));
        Assert.Equal("server", File.ReadAllText(Path.Combine(client, "user/system.ini")));

        // A list with nothing on it falls back to the built-in one, which protects user/system.ini.
        string other = Path.Combine(dir, "other");
        Put(other, "launcher-ignore.txt", "# nothing\n");
        Put(other, "user/system.ini", "mine");
        Check(out log, other);
        Assert.Contains("1 protected file(s) left untouched.", log);
        Assert.Equal("mine", File.ReadAllText(Path.Combine(other, "user/system.ini")));
    }

    [Fact]
    public void EntryOutsideTheClientFolderIsRefused()
    {
        Put(served, "data/a.txt", "aaaa");
        Put(served, "outside.txt", "escaped");
        UpdateServer.Publish(served);
        string manifest = Path.Combine(served, "data.manifest.json");
        // The injected path resolves from client to dir/outside.txt, the file checked below.
        // outside.txt sits at the served root, so Publish puts it in no category.
        File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("\"files\":[",
            "\"files\":[{\"path\":\"../outside.txt\",\"size\":7,\"mtime\":0,\"md5\":\"x\"},"));

        string log;
        Assert.Equal("Update finished with 1 failure(s) - game may still run fine.", Check(out log));
        Assert.Contains("Skipping [data] entry outside the client folder: ../outside.txt", log);
        Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
        // The refused entry counts as one failure, yet the rest of the category is still
        // downloaded.
        Assert.True(File.Exists(Path.Combine(client, "data/a.txt")));
    }

    [Fact]
    public void UnreachableServerLeavesTheClientAsItIs()
    {
        server.Stop();
        string log;
        Assert.Equal("Update server unreachable - ready to play.", Check(out log));
        // Not even manifest-cache.json is written when the index cannot be fetched.
        Assert.Empty(Directory.GetFileSystemEntries(client));
    }

    [Fact]
    public void FailedManifestOrDownloadKeepsItsCategoryOutOfTheCache()
    {
        Put(served, "data/a.txt", "aaaa");
        Put(served, "data/gone.txt", "new");
        Put(served, "system/c.txt", "cccc");
        Put(served, "user/d.txt", "dddd");
        Put(served, "tools/e.txt", "eeee");
        UpdateServer.Publish(served);
        // Replaced after publishing and with the same mtime: 3 bytes instead of 4 and a different
        // md5, so the download fails its check.
        Put(served, "tools/e.txt", "eee");
        Put(client, "tools/e.txt", "old tool");
        File.Delete(Path.Combine(served, "data/gone.txt"));
        File.Delete(Path.Combine(served, "system.manifest.json"));
        Put(client, "data/gone.txt", "old copy");

        string log;
        Assert.Equal("Update finished with 3 failure(s) - game may still run fine.", Check(out log));
        Assert.Contains("Could not fetch manifest for [system]", log);
        Assert.Contains("FAILED: data/gone.txt", log);
        Assert.Contains("FAILED: tools/e.txt (downloaded file does not match the manifest)", log);
        // Only e.txt is in the tools folder, so no partial or temporary file is left beside it.
        Assert.Equal(new[] { Path.Combine(client, "tools", "e.txt") }, Directory.GetFiles(Path.Combine(client, "tools")));
        Assert.Equal("old tool", File.ReadAllText(Path.Combine(client, "tools/e.txt")));
        Assert.Equal("old copy", File.ReadAllText(Path.Combine(client, "data/gone.txt")));
        Assert.Equal("aaaa", File.ReadAllText(Path.Combine(client, "data/a.txt")));
        // data, system and tools each had a failure, so only user is cached, and the next check
        // will retry the other three.
        Assert.Equal(new[] { "user" }, Json(Path.Combine(client, "manifest-cache.json")).Keys);
    }
}
