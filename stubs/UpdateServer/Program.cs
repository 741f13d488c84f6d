// Stand-in for the vendor's update servers (http://203.0.113.10 and http://updates.example), which
// can't be had: serves the files of www/ as they are on http://127.0.0.1:PORT/ (default 8080).
using System;
using System.IO;
using System.Net;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "www"));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + port + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(context, root);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        private static void Serve(HttpListenerContext context, string root)
        {
            HttpListenerResponse response = context.Response;
            string path = FindFile(context.Request.Url.AbsolutePath, root);

            if (path == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".php" || extension == ".html")
                {
                    response.ContentType = "text/html; charset=utf-8";
                }
                else
                {
                    response.ContentType = "application/octet-stream";
                }
                byte[] body = File.ReadAllBytes(path);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }

            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " " + response.StatusCode);
            response.Close();
        }

        // The file under root that the request path names, or null when there is none.
        private static string FindFile(string urlPath, string root)
        {
            string relative = Uri.UnescapeDataString(urlPath).TrimStart('/');
            if (relative.Length == 0 || relative.EndsWith("/"))
            {
                relative += "index.html";
            }

            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return null;
            }
            return File.Exists(full) ? full : null;
        }
    }
}
