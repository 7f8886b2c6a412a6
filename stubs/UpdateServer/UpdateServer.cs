// Stand-in for the game's update server (the real one is not reachable here).
// It publishes a folder the way the launcher reads it: manifest-index.json plus one manifest per
// top-level subfolder (a category), written into that folder; then it serves the folder's files
// over HTTP on 127.0.0.1. Usage: mono UpdateServer.exe FOLDER PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

public static class UpdateServer
{
    static void Main(string[] args)
    {
        Publish(args[0]);
        Start(args[0], int.Parse(args[1]));
        Console.WriteLine("Update server stand-in: serving " + args[0] + " on http://127.0.0.1:" + args[1] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Publish(string folder)
    {
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var ser = new JavaScriptSerializer();
        var categories = new Dictionary<string, object>();
        foreach (string dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
        {
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new Dictionary<string, object>
                {
                    { "path", f.Substring(root.Length).Replace('\\', '/') },
                    { "size", new FileInfo(f).Length },
                    { "mtime", File.GetLastWriteTimeUtc(f).Ticks },
                    { "md5", Md5Hex(File.ReadAllBytes(f)) },
                }).ToList();
            string name = Path.GetFileName(dir);
            string manifest = ser.Serialize(new Dictionary<string, object> { { "files", files } });
            File.WriteAllText(root + name + ".manifest.json", manifest);
            categories[name] = new Dictionary<string, object>
            {
                { "manifestFile", name + ".manifest.json" },
                { "fileCount", files.Count },
                { "hash", Md5Hex(Encoding.UTF8.GetBytes(manifest)) },
            };
        }
        File.WriteAllText(root + "manifest-index.json", ser.Serialize(new Dictionary<string, object> { { "categories", categories } }));
    }

    // Serves FOLDER's files by their URL path on a background thread until the listener is stopped.
    public static HttpListener Start(string folder, int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; } // stopped
                string file = Path.Combine(folder, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                else ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static string Md5Hex(byte[] data)
    {
        using (var md5 = MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
    }
}
