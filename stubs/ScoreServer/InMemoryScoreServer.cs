// Stand-in for the game's score server: a plain stand-in, not the real server. It keeps
// everything in memory and listens on 127.0.0.1 with the five endpoints GameManager calls:
//   POST api/flingy-cat-level-stats          store level stats, answer the stored record
//   POST api/flingy-cat-high-scores          store a score with a new ID, answer the stored record
//   PUT  api/flingy-cat-high-scores/{id}     update PlayerName and PlayerComments, answer the record
//   GET  api/flingy-cat-high-scores/{id}/place   0-based place by TotalScore, highest first
//   GET  api/flingy-cat-high-scores          all scores, highest TotalScore first
// Every request needs a non-empty "key" query parameter (401 otherwise). The key is only
// required to be there: it is never decoded, decrypted or checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScoreServer
{
    public sealed class InMemoryScoreServer : IDisposable
    {
        private readonly HttpListener listener;
        private int nextLevelStatsId = 1;
        private int nextScoreId = 1;

        /// <summary>Base address, ending with '/'.</summary>
        public string Url { get; }

        /// <summary>Level stats received. Lock the list while reading it.</summary>
        public List<JObject> LevelStats { get; } = new List<JObject>();

        /// <summary>Scores received, in arrival order. Lock the list while reading it.</summary>
        public List<JObject> Scores { get; } = new List<JObject>();

        private InMemoryScoreServer(HttpListener listener, string url)
        {
            this.listener = listener;
            Url = url;
        }

        /// <summary>Starts on a free port, or on the given one (a host restarting a server it
        /// disposed, at the address the game already has).</summary>
        public static InMemoryScoreServer Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++) {
                TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                int freePort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                string url = "http://127.0.0.1:" + freePort + "/";
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add(url);
                try {
                    listener.Start();
                } catch (HttpListenerException) when (attempt < 4) {
                    listener.Close();
                    continue;
                }

                InMemoryScoreServer server = new InMemoryScoreServer(listener, url);
                _ = Task.Run(server.Loop);
                return server;
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); } catch (ObjectDisposedException) { }
            listener.Close();
        }

        private async Task Loop()
        {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync();
                } catch (Exception) {
                    break; // the listener was stopped
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try {
                var (status, body) = Answer(context.Request);
                Send(response, status, body);
            } catch (Exception e) {
                try { Send(response, 500, JsonConvert.SerializeObject(e.Message)); } catch (Exception) { }
            } finally {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private (int, string) Answer(HttpListenerRequest request)
        {
            if (string.IsNullOrEmpty(request.QueryString["key"])) {
                return (401, "\"key required\"");
            }
            string path = request.Url.AbsolutePath.Trim('/');
            string method = request.HttpMethod;
            string[] parts = path.Split('/');
            int id = 0;
            bool byId = parts.Length >= 3 && parts[0] == "api" && parts[1] == "flingy-cat-high-scores" && int.TryParse(parts[2], out id);

            if (path == "api/flingy-cat-level-stats" && method == "POST") {
                JObject stats = ReadBody(request);
                lock (LevelStats) {
                    stats["ID"] = nextLevelStatsId++;
                    LevelStats.Add(stats);
                    return (200, stats.ToString(Formatting.None));
                }
            }
            if (path == "api/flingy-cat-high-scores" && method == "POST") {
                JObject score = ReadBody(request);
                lock (Scores) {
                    score["ID"] = nextScoreId++;
                    Scores.Add(score);
                    return (200, score.ToString(Formatting.None));
                }
            }
            if (path == "api/flingy-cat-high-scores" && method == "GET") {
                lock (Scores) {
                    return (200, JsonConvert.SerializeObject(Ranked()));
                }
            }
            if (byId && parts.Length == 3 && method == "PUT") {
                JObject changes = ReadBody(request);
                lock (Scores) {
                    JObject score = Scores.FirstOrDefault(s => (int?)s["ID"] == id);
                    if (score == null) {
                        return (404, "\"no such score\"");
                    }
                    score["PlayerName"] = changes["PlayerName"];
                    score["PlayerComments"] = changes["PlayerComments"];
                    return (200, score.ToString(Formatting.None));
                }
            }
            if (byId && parts.Length == 4 && parts[3] == "place" && method == "GET") {
                lock (Scores) {
                    int place = Ranked().FindIndex(s => (int?)s["ID"] == id);
                    return place < 0 ? (404, "\"no such score\"") : (200, place.ToString());
                }
            }
            return (404, "\"not found\"");
        }

        // Highest TotalScore first; equal scores keep their arrival order. Call inside lock (Scores).
        private List<JObject> Ranked()
        {
            return Scores.OrderByDescending(s => (int?)s["TotalScore"] ?? 0).ToList();
        }

        // Dates stay the strings the game sent.
        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            using (JsonTextReader json = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None }) {
                return JObject.Load(json);
            }
        }

        private static void Send(HttpListenerResponse response, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
