// Stand-in for the game's matchmaking server: a console program answering the game's HTTP form
// posts (fields msgtype and jsondata) on localhost, any path, with a ServerMsg in JSON.
// Usage: Server [--port N] [--required-version V] [--last-version V] [--maintenance]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BattleServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 80;   // the game's m_LocalServerUrl is http://localhost/...
            ServerStatusMsg status = new ServerStatusMsg { requiredversion = 1, lastversion = 1 };
            for (int i = 0; i < args.Length; i++)
            {
                Func<float> next = () => float.Parse(args[++i], CultureInfo.InvariantCulture);
                if (args[i] == "--port" && i + 1 < args.Length) port = (int)next();
                else if (args[i] == "--required-version" && i + 1 < args.Length) status.requiredversion = next();
                else if (args[i] == "--last-version" && i + 1 < args.Length) status.lastversion = next();
                else if (args[i] == "--maintenance") status.maintenance = true;
                else
                {
                    Console.Error.WriteLine("usage: Server [--port N] [--required-version V] [--last-version V] [--maintenance]");
                    return 2;
                }
            }

            Matchmaker matchmaker = new Matchmaker(status);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] cannot listen on port " + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/ and http://localhost:" + port + "/");
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Serve(context, matchmaker));
            }
        }

        static void Serve(HttpListenerContext context, Matchmaker matchmaker)
        {
            try
            {
                Dictionary<string, string> form = ReadForm(context.Request);
                string msgtype = form.GetValueOrDefault("msgtype", ""), jsondata = form.GetValueOrDefault("jsondata", "");
                ServerMsg reply = matchmaker.Handle(msgtype, jsondata);
                Console.Error.WriteLine("[server] " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " "
                    + msgtype + " " + jsondata + " -> " + reply.jsondata + (reply.errorstr != "" ? " error: " + reply.errorstr : ""));
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] request failed: " + e.Message);
                context.Response.Abort();
            }
        }

        // The form fields of the body, url-encoded or multipart.
        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string type = request.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
            {
                foreach (string part in body.Split("--" + type.Substring(b + 9).Trim('"')))
                {
                    int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal), name = part.IndexOf("name=\"", StringComparison.Ordinal) + 6;
                    if (headerEnd >= 0 && name >= 6 && name < headerEnd)
                        fields[part.Substring(name, part.IndexOf('"', name) - name)] = part.Substring(headerEnd + 4).TrimEnd('\r', '\n');
                }
                return fields;
            }
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                fields[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return fields;
        }
    }
}
