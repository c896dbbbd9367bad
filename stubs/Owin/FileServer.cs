// Stands for Microsoft.Owin.StaticFiles and Microsoft.Owin.FileSystems: files (and default files) of a folder
// served under a request path.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root));
        }

        internal string Root { get; }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public bool EnableDefaultFiles { get; set; }

        public PathString RequestPath { get; set; }

        public PhysicalFileSystem FileSystem { get; set; }

        /// <summary>
        /// Directory browsing is never consulted here, so a folder without a default file falls
        /// through to the next middleware rather than being listed as the real package would when
        /// this is true.
        /// </summary>
        public bool EnableDirectoryBrowsing { get; set; }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        private static readonly string[] DefaultFiles = { "default.htm", "default.html", "index.htm", "index.html" };

        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            var root = options.FileSystem.Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var prefix = options.RequestPath.Value.TrimEnd('/') + "/";

            return app.Use(async (ctx, next) =>
            {
                var request = ctx.Request.Listener;
                var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                if ((request.HttpMethod == "GET" || request.HttpMethod == "HEAD") &&
                    path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    var file = Path.GetFullPath(Path.Combine(root, path.Substring(prefix.Length)));
                    if (options.EnableDefaultFiles && path.EndsWith("/") && Directory.Exists(file))
                        file = DefaultFiles.Select(n => Path.Combine(file, n)).FirstOrDefault(File.Exists) ?? file;

                    if (file.StartsWith(root) && File.Exists(file))
                    {
                        var bytes = File.ReadAllBytes(file);
                        ctx.Response.ContentType = MimeMapping.GetMimeMapping(file);
                        ctx.Response.ContentLength64 = bytes.Length;
                        if (request.HttpMethod == "GET") await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                        return;
                    }
                }
                await next();
            });
        }
    }
}
