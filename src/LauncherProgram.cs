/*
 * Runs a Windows Forms update launcher that brings the local client files in line with a server
 * before the game starts. When the form loads, a background thread downloads a category index and
 * skips every category whose hash matches the one cached locally. For changed categories it
 * fetches a per-file manifest and checks each local file by size and timestamp, falling back to
 * md5. Stale or missing files are downloaded in parallel to a temp name, verified, and moved into
 * place. Fully applied category hashes are saved back to the cache, and the action buttons
 * reappear so the user can play, recheck or exit.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

// Self-contained launcher: fetches the manifest index from the update server, compares it
// against local files (size+md5) and downloads anything missing or stale, then starts the game.

internal static class LauncherApp
{
    /// <summary>
    /// Sets process-wide networking defaults before any WebClient is created, then runs the
    /// launcher form's message loop until it closes.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // Required for .NET Framework to talk to a TLS-1.2-only host.
        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        // Allow several parallel HTTP/1.1 downloads to the same host.
        System.Net.ServicePointManager.DefaultConnectionLimit = 8;

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new LauncherForm());
    }
}

/// <summary>
/// One manifest entry for a file relative to the client root. mtime is compared with
/// LastWriteTimeUtc.Ticks, so it holds UTC ticks, and md5 is lowercased when parsed.
/// </summary>
internal class FileEntry
{
    public string path;
    public long size;
    public long mtime;
    public string md5;
}

/// <summary>
/// One entry of the manifest index. fileCount only feeds progress totals, and hash is compared
/// verbatim with the cached value to decide whether the category can be skipped.
/// </summary>
internal class CategoryInfo
{
    public string name;
    public string manifestFile;
    public int fileCount;
    public string hash;
}

internal class LauncherForm : Form
{
    /// <summary>
    /// Paths are appended to this directly, so it must end with a slash, e.g. base +
    /// "manifest-index.json".
    /// </summary>
    readonly string ServerBaseUrl = Environment.GetEnvironmentVariable("LAUNCHER_SERVER_URL") ?? "https://launcher.example/";
    const string WebsiteUrl = "https://website.example/";
    const string GameExeRelative = "system\\Game.exe";
    /// <summary>
    /// Passed unchanged as the game's command line by LaunchGame.
    /// </summary>
    const string GameArgs = "pKcfT0PcaX";
    const string IndexFileName = "manifest-index.json";
    /// <summary>
    /// Maps each category name to the last hash whose files were all verified or downloaded
    /// successfully.
    /// </summary>
    const string CacheFileName = "manifest-cache.json";
    /// <summary>
    /// One relative path per line, with blank lines and lines starting with # ignored; any usable
    /// line replaces the defaults entirely.
    /// </summary>
    const string IgnoreFileName = "launcher-ignore.txt";
    /// <summary>
    /// Used only when the ignore file is missing, unreadable or yields no entries; already
    /// lowercase with forward slashes, matching the normalised keys.
    /// </summary>
    static readonly string[] DefaultProtectedPaths = new[]
    {
        "user/username.txt",
        "user/checkid.txt",
        "user/lootfilter.txt",
        "user/system.ini",
    };

    // How many files to download in parallel (each its own short-lived HTTP connection).
    public const int MaxParallelDownloads = 6;

    /// <summary>
    /// Directory of the running executable with any trailing backslash removed; every local path is
    /// resolved beneath it.
    /// </summary>
    readonly string ClientRoot;
    /// <summary>
    /// Both collections are rebuilt at the start of each RunUpdateCheck.
    /// </summary>
    HashSet<string> protectedPaths;
    Dictionary<string, string> categoryCache;

    Label lblHeader, lblStatus;
    ProgressBar progressBar;
    TextBox txtLog;
    Panel pnlActions;
    Button btnStart, btnRecheck, btnWebsite, btnExit;
    /// <summary>
    /// Guards against overlapping checks; set on the UI thread and cleared by the worker in
    /// FinishCheck.
    /// </summary>
    bool isChecking = false;

    public LauncherForm()
    {
        // Trimming lets ResolveClientPath append exactly one separator when building its prefix.
        ClientRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        BuildUi();
        // Starts the check on Load, once the window handle exists, so the worker's Invoke calls
        // have a target.
        Load += (s, e) => StartUpdateCheck();
    }

    void BuildUi()
    {
        Text = "Tales of Pirates DX9 - Launcher";
        ClientSize = new Size(560, 420);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(24, 22, 20);

        // Reuse the same ship icon the game client uses so this looks like a proper launcher in the taskbar/title bar.
        string iconPath = Path.Combine(ClientRoot, "kop.ico");
        // Falls back to a second icon name; if neither exists the default form icon stays.
        if (!File.Exists(iconPath)) iconPath = Path.Combine(ClientRoot, "top.ico");
        if (File.Exists(iconPath))
        {
            // An unreadable icon file is ignored rather than stopping the launcher.
            try { Icon = new Icon(iconPath); } catch { }
        }

        lblHeader = new Label
        {
            Text = "Tales of Pirates",
            Font = new Font("Segoe UI", 16, FontStyle.Bold),
            ForeColor = Color.FromArgb(212, 175, 55),
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleLeft,
            Bounds = new Rectangle(20, 15, 400, 34)
        };

        lblStatus = new Label
        {
            Text = "Starting...",
            Font = new Font("Segoe UI", 9.5F),
            ForeColor = Color.Gainsboro,
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleLeft,
            Bounds = new Rectangle(20, 52, 520, 22)
        };

        progressBar = new ProgressBar
        {
            Bounds = new Rectangle(20, 78, 520, 20),
            Minimum = 0, Maximum = 100,
            Style = ProgressBarStyle.Continuous
        };

        txtLog = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BackColor = Color.FromArgb(16, 15, 13),
            ForeColor = Color.Gainsboro,
            BorderStyle = BorderStyle.FixedSingle,
            Font = new Font("Consolas", 8.5F),
            Bounds = new Rectangle(20, 108, 520, 230)
        };

        // Hidden while a check runs so Start or Recheck can't be pressed mid-update.
        pnlActions = new Panel
        {
            Bounds = new Rectangle(20, 350, 520, 44),
            Visible = false
        };

        // Slots are 132 px apart: slot 3 starts at x=396 and ends at 518, inside the 520 px panel.
        btnStart    = MakeButton("Start Game",         0);
        btnRecheck  = MakeButton("Check for Updates",  1);
        btnWebsite  = MakeButton("Open Website",       2);
        btnExit     = MakeButton("Exit",               3);

        btnStart.Click    += (s, e) => LaunchGame();
        btnRecheck.Click  += (s, e) => StartUpdateCheck();
        btnWebsite.Click  += (s, e) => OpenWebsite();
        btnExit.Click     += (s, e) => Close();

        pnlActions.Controls.Add(btnStart);
        pnlActions.Controls.Add(btnRecheck);
        pnlActions.Controls.Add(btnWebsite);
        pnlActions.Controls.Add(btnExit);

        Controls.Add(lblHeader);
        Controls.Add(lblStatus);
        Controls.Add(progressBar);
        Controls.Add(txtLog);
        Controls.Add(pnlActions);
    }

    Button MakeButton(string text, int slot)
    {
        var b = new Button
        {
            Text = text,
            Bounds = new Rectangle(slot * 132, 0, 122, 34),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(45, 40, 30),
            ForeColor = Color.FromArgb(230, 210, 160),
            Font = new Font("Segoe UI", 9F)
        };
        b.FlatAppearance.BorderColor = Color.FromArgb(212, 175, 55);
        return b;
    }

    /// <summary>
    /// Callable from any thread: off the UI thread it re-invokes itself synchronously, and an
    /// InvalidOperationException from Invoke, such as after the form has closed, is swallowed.
    /// SetStatus, SetProgress and ShowActions follow the same pattern.
    /// </summary>
    void Log(string line)
    {
        if (InvokeRequired) { try { Invoke(new Action<string>(Log), line); } catch (InvalidOperationException) { } return; }
        txtLog.AppendText(line + Environment.NewLine);
    }

    void SetStatus(string text)
    {
        if (InvokeRequired) { try { Invoke(new Action<string>(SetStatus), text); } catch (InvalidOperationException) { } return; }
        lblStatus.Text = text;
    }

    void SetProgress(int value)
    {
        if (InvokeRequired) { try { Invoke(new Action<int>(SetProgress), value); } catch (InvalidOperationException) { } return; }
        // Clamps to the bar's 0–100 range so a rounding overshoot cannot throw.
        progressBar.Value = Math.Max(0, Math.Min(100, value));
    }

    void ShowActions(bool show)
    {
        if (InvokeRequired) { try { Invoke(new Action<bool>(ShowActions), show); } catch (InvalidOperationException) { } return; }
        pnlActions.Visible = show;
    }

    /// <summary>
    /// Runs on the UI thread, from Load or the Recheck button, so it touches txtLog directly.
    /// </summary>
    void StartUpdateCheck()
    {
        if (isChecking) return;
        isChecking = true;
        ShowActions(false);
        txtLog.Clear();
        SetProgress(0);
        SetStatus("Checking for updates...");
        Log("Contacting update server (" + ServerBaseUrl + ")...");

        // A background thread does not keep the process alive if the window is closed mid-check.
        new Thread(RunUpdateCheck) { IsBackground = true }.Start();
    }

    void RunUpdateCheck()
    {
        LoadProtectedPaths();
        LoadCategoryCache();

        List<CategoryInfo> categories;
        try
        {
            // An unreachable or malformed index is treated as offline: the game can still be
            // started as-is.
            categories = FetchIndex();
        }
        catch (Exception ex)
        {
            Log("Could not reach update server (" + ex.Message + ").");
            Log("Skipping update check - you can still start the game as-is.");
            SetStatus("Update server unreachable - ready to play.");
            SetProgress(100);
            FinishCheck();
            return;
        }

        int totalFiles = 0;
        // Progress totals come from the index counts, not from the manifests actually read.
        foreach (var c in categories) totalFiles += c.fileCount;
        Log("Manifest index received: " + categories.Count + " categories, " + totalFiles + " file(s) total.");

        int scanned = 0;
        int downloaded = 0;
        int failed = 0;
        int protectedHits = 0;
        // Only categories stored here are skipped next run; any category left out is fully
        // re-verified.
        var newCache = new Dictionary<string, string>();

        // Pass 1 (single-threaded, CPU-bound md5 work per changed file): work out what's actually
        // out of date. Unchanged categories skip reading their manifest file entirely. Files that
        // still need downloading are collected into toDownload.
        var toDownload = new List<FileEntry>();
        // Lets a failed download find its category so that category's hash can be dropped from
        // newCache.
        var entryCategory = new Dictionary<FileEntry, string>();

        foreach (var cat in categories)
        {
            string cachedHash;
            // A missing cache entry counts as changed, so a first run verifies everything.
            bool unchanged = categoryCache.TryGetValue(cat.name, out cachedHash) && cachedHash == cat.hash;
            if (unchanged)
            {
                Log(string.Format("[{0}] unchanged ({1} file(s)) - skipped.", cat.name, cat.fileCount));
                // Skipped files still advance progress, e.g. 400 of 1000 files gives 40.
                scanned += cat.fileCount;
                SetProgress(totalFiles > 0 ? (int)(scanned * 100.0 / totalFiles) : 100);
                newCache[cat.name] = cat.hash;
                continue;
            }

            Log(string.Format("[{0}] changed - verifying {1} file(s)...", cat.name, cat.fileCount));

            List<FileEntry> entries;
            try
            {
                entries = FetchCategoryManifest(cat);
            }
            catch (Exception ex)
            {
                Log("  Could not fetch manifest for [" + cat.name + "]: " + ex.Message + " - skipping this category for now.");
                failed++;
                // The category is not added to newCache, so it is retried on the next check.
                continue;
            }

            foreach (var entry in entries)
            {
                scanned++;
                // Throttles UI updates to every 200th file and the last one.
                if (scanned % 200 == 0 || scanned == totalFiles)
                {
                    SetStatus(string.Format("Verifying files... ({0}/{1})", scanned, totalFiles));
                    SetProgress(totalFiles > 0 ? (int)(scanned * 100.0 / totalFiles) : 100);
                }

                // Lowercased so it matches the lowercased protected list.
                string pathKey = entry.path.ToLowerInvariant();
                string fullPath = ResolveClientPath(entry.path);
                // Null means the entry resolved outside ClientRoot, for example through "..".
                if (fullPath == null)
                {
                    Log("  Skipping [" + cat.name + "] entry outside the client folder: " + entry.path);
                    failed++;
                    continue;
                }

                // Personal files on the protected list are left completely alone once they
                // exist locally, even if the server copy differs. Only if one is missing
                // outright is it bootstrapped from the server (below).
                if (protectedPaths.Contains(pathKey) && File.Exists(fullPath))
                {
                    protectedHits++;
                    continue;
                }

                // Starts as stale: a missing file, or any exception while checking, leads to a
                // download.
                bool mismatch = true;
                try
                {
                    if (File.Exists(fullPath))
                    {
                        var fi = new FileInfo(fullPath);
                        // Fast path: equal size and identical UTC ticks skip hashing entirely.
                        if (fi.Length == entry.size && fi.LastWriteTimeUtc.Ticks == entry.mtime)
                        {
                            mismatch = false;
                        }
                        else if (fi.Length == entry.size && Md5Of(fullPath) == entry.md5)
                        {
                            // Content already matches and only the mtime differs. Leave the content
                            // alone and just re-stamp the local mtime to whatever the server's index
                            // recorded, so we aren't forced to recompute this md5 on every launch.
                            mismatch = false;
                            // If restamping fails, the only cost is recomputing the md5 on the
                            // next check.
                            try { File.SetLastWriteTimeUtc(fullPath, new DateTime(entry.mtime, DateTimeKind.Utc)); } catch { }
                        }
                    }
                }
                catch
                {
                    // A file that can't be read, for example because it is locked, is queued for
                    // download.
                    mismatch = true;
                }

                if (mismatch)
                {
                    toDownload.Add(entry);
                    entryCategory[entry] = cat.name;
                }
            }

            // Recorded even when entries were queued; pass 2 removes the hash again if any of them
            // fails.
            newCache[cat.name] = cat.hash;
        }

        // Pass 2: download what's stale/missing, several files at a time. Each file lands on
        // disk atomically (downloaded to a temp name, then moved into place).
        if (toDownload.Count > 0)
        {
            Log("Downloading " + toDownload.Count + " file(s) (up to " + MaxParallelDownloads + " at a time)...");
            int completed = 0;

            // Caps concurrent downloads at 6, below the connection limit of 8 set in Main.
            var po = new ParallelOptions { MaxDegreeOfParallelism = MaxParallelDownloads };
            Parallel.ForEach(toDownload, po, entry =>
            {
                // Resolved again because only the entry, not its full path, was queued in pass 1.
                string fullPath = ResolveClientPath(entry.path);
                string tmpPath = null;
                try
                {
                    if (fullPath == null)
                        throw new InvalidDataException("path is outside the client folder");

                    Log("Fetching: " + entry.path);

                    string dir = Path.GetDirectoryName(fullPath);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // Eight hex characters from a new GUID keep parallel or leftover temp files
                    // from colliding.
                    tmpPath = fullPath + ".update_tmp_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    // EscapeUriString percent-encodes characters such as spaces while leaving the
                    // path's slashes intact.
                    string url = ServerBaseUrl + Uri.EscapeUriString(entry.path);

                    using (var wc = new WebClient())
                    {
                        wc.DownloadFile(url, tmpPath);
                    }

                    // Checked before the real file is touched, so a bad download leaves the
                    // existing copy in place.
                    if (new FileInfo(tmpPath).Length != entry.size || Md5Of(tmpPath) != entry.md5)
                        throw new InvalidDataException("downloaded file does not match the manifest");
                    // Replace swaps into an existing target with no backup kept; Move is used when
                    // the target is absent.
                    if (File.Exists(fullPath))
                        File.Replace(tmpPath, fullPath, null);
                    else
                        File.Move(tmpPath, fullPath);
                    // Stamping the manifest mtime lets the next check take the fast path for this
                    // file.
                    File.SetLastWriteTimeUtc(fullPath, new DateTime(entry.mtime, DateTimeKind.Utc));
                    // The counters are shared by the parallel workers, hence Interlocked.
                    Interlocked.Increment(ref downloaded);
                }
                catch (Exception ex)
                {
                    // Removes a partial or rejected temp file; failing to delete it is ignored.
                    if (tmpPath != null) try { File.Delete(tmpPath); } catch { }
                    Interlocked.Increment(ref failed);
                    // Dictionary is not thread-safe, so the removal is locked; entryCategory is
                    // only read here.
                    lock (newCache) newCache.Remove(entryCategory[entry]);
                    Log("  FAILED: " + entry.path + " (" + ex.Message + ") - keeping existing copy if any.");
                }

                int done = Interlocked.Increment(ref completed);
                // Updates the status every 5 completions and on the last one.
                if (done % 5 == 0 || done == toDownload.Count)
                {
                    SetStatus(string.Format("Downloading files... ({0}/{1})", done, toDownload.Count));
                }
            });
        }

        // Parallel.ForEach has returned by now, so all removals from newCache have already been
        // applied.
        SaveCategoryCache(newCache);

        SetProgress(100);
        Log(string.Format("Done. Checked {0} files: {1} updated, {2} failed, {3} protected file(s) left untouched.",
            scanned, downloaded, failed, protectedHits));
        // Failures take precedence over updated-file counts in the final status line.
        SetStatus(failed > 0
            ? "Update finished with " + failed + " failure(s) - game may still run fine."
            : downloaded > 0
                ? "Up to date - " + downloaded + " file(s) updated."
                : "Already up to date.");

        FinishCheck();
    }

    /// <summary>
    /// Called from the worker thread; ShowActions marshals the panel change to the UI thread.
    /// </summary>
    void FinishCheck()
    {
        isChecking = false;
        ShowActions(true);
    }

    /// <summary>
    /// Any read, parse or cast error leaves an empty cache, so every category is verified.
    /// </summary>
    void LoadCategoryCache()
    {
        categoryCache = new Dictionary<string, string>();
        string cachePath = Path.Combine(ClientRoot, CacheFileName);
        try
        {
            if (File.Exists(cachePath))
            {
                string json = File.ReadAllText(cachePath);
                var ser = new JavaScriptSerializer();
                var obj = ser.Deserialize<Dictionary<string, object>>(json);
                foreach (var kv in obj)
                    categoryCache[kv.Key] = (string)kv.Value;
            }
        }
        catch
        {
            categoryCache = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Write errors are ignored; the only effect is a full verification next time.
    /// </summary>
    void SaveCategoryCache(Dictionary<string, string> cache)
    {
        try
        {
            var ser = new JavaScriptSerializer();
            string json = ser.Serialize(cache);
            File.WriteAllText(Path.Combine(ClientRoot, CacheFileName), json);
        }
        catch { }
    }

    /// <summary>
    /// Normalises each entry, e.g. "User\System.ini" becomes "user/system.ini".
    /// </summary>
    void LoadProtectedPaths()
    {
        protectedPaths = new HashSet<string>();
        string ignorePath = Path.Combine(ClientRoot, IgnoreFileName);
        try
        {
            if (File.Exists(ignorePath))
            {
                foreach (var line in File.ReadAllLines(ignorePath))
                {
                    string t = line.Trim();
                    if (t.Length == 0 || t.StartsWith("#")) continue;
                    protectedPaths.Add(t.Replace('\\', '/').ToLowerInvariant());
                }
            }
        }
        catch { }

        // Defaults apply only when nothing was loaded, not merged with the file's entries.
        if (protectedPaths.Count == 0)
        {
            foreach (var p in DefaultProtectedPaths)
                protectedPaths.Add(p);
        }
    }

    /// <summary>
    /// Expects {"categories":{name:{manifestFile,fileCount,hash}}}; a missing key or wrong type
    /// throws, and RunUpdateCheck handles that as an unreachable server.
    /// </summary>
    List<CategoryInfo> FetchIndex()
    {
        using (var wc = new WebClient())
        {
            string json = wc.DownloadString(ServerBaseUrl + IndexFileName);
            var ser = new JavaScriptSerializer();
            // Raised so large manifests are not rejected by the serializer's default length limit.
            ser.MaxJsonLength = int.MaxValue;
            var root = ser.Deserialize<Dictionary<string, object>>(json);
            var categoriesObj = (Dictionary<string, object>)root["categories"];
            var list = new List<CategoryInfo>(categoriesObj.Count);
            foreach (var kv in categoriesObj)
            {
                var catObj = (Dictionary<string, object>)kv.Value;
                list.Add(new CategoryInfo
                {
                    name = kv.Key,
                    manifestFile = (string)catObj["manifestFile"],
                    fileCount = Convert.ToInt32(catObj["fileCount"]),
                    hash = (string)catObj["hash"]
                });
            }
            return list;
        }
    }

    /// <summary>
    /// Expects {"files":[{path,size,mtime,md5}]}. Errors propagate to the caller, which skips only
    /// this category.
    /// </summary>
    List<FileEntry> FetchCategoryManifest(CategoryInfo cat)
    {
        using (var wc = new WebClient())
        {
            string json = wc.DownloadString(ServerBaseUrl + cat.manifestFile);
            var ser = new JavaScriptSerializer();
            ser.MaxJsonLength = int.MaxValue;
            var root = ser.Deserialize<Dictionary<string, object>>(json);
            var filesArr = (ArrayList)root["files"];
            var list = new List<FileEntry>(filesArr.Count);
            foreach (Dictionary<string, object> f in filesArr)
            {
                list.Add(new FileEntry
                {
                    path  = (string)f["path"],
                    size  = Convert.ToInt64(f["size"]),
                    mtime = Convert.ToInt64(f["mtime"]),
                    md5   = ((string)f["md5"]).ToLowerInvariant()
                });
            }
            return list;
        }
    }

    /// <summary>
    /// GetFullPath collapses ".." segments, and the prefix includes a trailing separator, so a
    /// sibling such as "C:\GameOld" doesn't match root "C:\Game". A rooted manifest path replaces
    /// ClientRoot in Combine and then fails the prefix check. Invalid paths return null.
    /// </summary>
    string ResolveClientPath(string relative)
    {
        try
        {
            string root = Path.GetFullPath(ClientRoot + Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(ClientRoot, relative.Replace('/', '\\')));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the digest as 32 lowercase hex characters, the same form stored in FileEntry.md5.
    /// </summary>
    static string Md5Of(string path)
    {
        using (var md5 = MD5.Create())
        using (var stream = File.OpenRead(path))
        {
            byte[] hash = md5.ComputeHash(stream);
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// Runs the game with ClientRoot as its working directory and closes the launcher once the
    /// process starts.
    /// </summary>
    void LaunchGame()
    {
        string exePath = Path.Combine(ClientRoot, GameExeRelative);
        if (!File.Exists(exePath))
        {
            MessageBox.Show(this, exePath + " was not found.", "Cannot start game", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = GameArgs,
                WorkingDirectory = ClientRoot
            };
            Process.Start(psi);
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Could not start the game: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    void OpenWebsite()
    {
        // Process.Start with a URL opens it through the shell's default handler.
        try { Process.Start(WebsiteUrl); }
        catch (Exception ex) { MessageBox.Show(this, "Could not open the website: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }
}
