// Stand-in for the game's web server, its PubNub messaging service and the map and picture images
// (none of them is here). A small HTTP server on 127.0.0.1 with its state in memory: users and
// sessions, games and their players, missions, and per-channel event logs that clients long-poll.
// The API is the one in DESIGN.md; JSON fields are those of the Response classes in MiteNiaManager.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace MiteniaServerStandIn
{
    public class MiteniaServer
    {
        private class User
        {
            public int Id;
            public string Alias;
            public double? Lat;
            public double? Lon;
            public string AuthKey;
            public string Channel;
        }

        private class Player
        {
            public int Id;
            public int UserId;
            public int Status;
            public int Score;
        }

        private class Game
        {
            public int Id;
            public string Code;
            public string Name;
            public int Type;
            public int Status;
            public int CreatorId;
            public string Channel;
            public DateTime CreatedAt;
            public DateTime? StartTime;
            public DateTime? MissionStartTime;
            public DateTime? EndTime;
            public List<Player> Players = new List<Player>();
        }

        private class Mission
        {
            public int Id;
            public string GameCode;
            public int AssassinId;
            public int TargetId;
            public int Status;
            public DateTime Start;
            public DateTime End;
        }

        private class Request
        {
            public string Method;
            public string Path;
            public Dictionary<string, string> Query = new Dictionary<string, string>();
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private class Response
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public byte[] Body = new byte[0];
            public string Cookie;
        }

        /// <summary>Seconds from a game's start to its operation start, to the missions' start, and their length.</summary>
        public static int StartDelay = 5;
        public static int MissionDelay = 10;
        public static int MissionLength = 600;

        private const string SessionCookie = "_MiteNiaAssassin_session";
        private const int PollSeconds = 5;

        private readonly object gate = new object();
        private readonly Random random = new Random();
        private readonly Dictionary<string, User> usersByAlias = new Dictionary<string, User>();
        private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        private readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
        private readonly List<Mission> missions = new List<Mission>();
        private readonly Dictionary<string, List<KeyValuePair<long, string>>> channels = new Dictionary<string, List<KeyValuePair<long, string>>>();
        private int nextId = 1;
        private long nextTimetoken = 1;
        private TcpListener listener;

        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public static void Main(string[] args)
        {
            MiteniaServer server = new MiteniaServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("Server stand-in listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1 (port 0 picks a free one) and serves on background threads.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    Thread worker = new Thread(() => Serve(client));
                    worker.IsBackground = true;
                    worker.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request request = ReadRequest(stream);
                    if (request == null) return;
                    Response response;
                    try
                    {
                        response = Route(request);
                    }
                    catch (Exception ex)
                    {
                        response = Json(500, new { error = ex.Message });
                    }
                    StringBuilder head = new StringBuilder();
                    head.AppendFormat("HTTP/1.1 {0} {1}\r\n", response.Status, Reason(response.Status));
                    head.AppendFormat("Content-Type: {0}\r\nContent-Length: {1}\r\nConnection: close\r\n", response.ContentType, response.Body.Length);
                    if (response.Cookie != null) head.AppendFormat("Set-Cookie: {0}={1}; path=/\r\n", SessionCookie, response.Cookie);
                    head.Append("\r\n");
                    byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(response.Body, 0, response.Body.Length);
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 422: return "Unprocessable Entity";
                default: return status >= 500 ? "Internal Server Error" : "Bad Request";
            }
        }

        private static Request ReadRequest(Stream stream)
        {
            List<byte> headBytes = new List<byte>();
            while (headBytes.Count < 4 || headBytes[headBytes.Count - 1] != '\n' || headBytes[headBytes.Count - 3] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                headBytes.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(headBytes.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            Request request = new Request { Method = requestLine[0] };
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            string target = requestLine[1];
            if (target.StartsWith("http://") || target.StartsWith("https://")) target = new Uri(target).PathAndQuery;
            int question = target.IndexOf('?');
            request.Path = question < 0 ? target : target.Substring(0, question);
            if (question >= 0) ParseForm(target.Substring(question + 1), request.Query);
            string length;
            if (request.Headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
            {
                byte[] body = new byte[int.Parse(length)];
                int read = 0;
                while (read < body.Length)
                {
                    int count = stream.Read(body, read, body.Length - read);
                    if (count <= 0) break;
                    read += count;
                }
                ParseForm(Encoding.UTF8.GetString(body, 0, read), request.Form);
            }
            // A client that can only POST names the method it means, as Rails' forms do.
            string method;
            if (request.Method == "POST" && request.Form.TryGetValue("_method", out method)) request.Method = method.ToUpperInvariant();
            return request;
        }

        private static void ParseForm(string text, Dictionary<string, string> into)
        {
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                into[key] = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
        }

        private Response Route(Request request)
        {
            string[] parts = request.Path.Trim('/').Split('/');
            if (request.Path.EndsWith(".png") || request.Path.EndsWith("/staticmap")) return Image(request);
            // The subscribe key in parts[1] and any auth query value are ignored here, so every
            // key is accepted; PubNub's own subscribe service rejects a subscribe key it does not
            // know.
            if (parts[0] == "subscribe" && parts.Length == 5) return Poll(parts[2], long.Parse(parts[4]));
            if (parts[0] != "2" || parts.Length < 2) return Json(404, new { error = "Not found" });

            lock (gate)
            {
                if (request.Method == "POST" && parts[1] == "profiles" && parts.Length == 2) return SignIn(request);
                User user = CurrentUser(request);
                if (user == null) return Json(401, new { error = "Not signed in" });

                if (parts[1] == "profiles" && request.Method == "GET") return Json(200, Profile(user));
                if (parts[1] == "users" && parts.Length == 3 && parts[2] == "reset_session")
                {
                    foreach (string token in sessions.Where(s => s.Value == user).Select(s => s.Key).ToList()) sessions.Remove(token);
                    return Json(200, new { });
                }
                if (parts[1] == "missions" && request.Method == "GET")
                {
                    return Json(200, missions.Where(m => m.AssassinId == user.Id || m.TargetId == user.Id).OrderBy(m => m.AssassinId == user.Id ? 0 : 1).Select(m => MissionInfo(m, user)).ToList());
                }
                if (parts[1] == "games" && parts.Length == 2 && request.Method == "POST") return CreateGame(request, user);
                if (parts[1] != "games" || parts.Length < 3) return Json(404, new { error = "Not found" });

                Game game;
                if (!games.TryGetValue(parts[2].ToUpperInvariant(), out game)) return Json(404, new { error = "No such game" });
                string action = parts.Length > 3 ? parts[3] : null;
                if (action == null && request.Method == "GET") return Json(200, GameInfo(game, user));
                if (action == null && request.Method == "DELETE") return EndGame(game, user);
                if (action == "join" && request.Method == "POST") return Join(game, user);
                if (action == "join" && request.Method == "DELETE") return Quit(game, user);
                if (action == "start" && request.Method == "POST") return StartGame(game, user);
                return Json(404, new { error = "Not found" });
            }
        }

        private User CurrentUser(Request request)
        {
            string cookies;
            if (!request.Headers.TryGetValue("Cookie", out cookies)) return null;
            foreach (string cookie in cookies.Split(';'))
            {
                string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                User user;
                if (pair.Length == 2 && pair[0] == SessionCookie && sessions.TryGetValue(pair[1], out user)) return user;
            }
            return null;
        }

        private Response SignIn(Request request)
        {
            string alias;
            if (!request.Form.TryGetValue("alias", out alias) || string.IsNullOrEmpty(alias)) return Json(422, new { error = "alias is required" });
            User user;
            if (!usersByAlias.TryGetValue(alias, out user))
            {
                user = new User { Id = nextId++, Alias = alias, AuthKey = Token(16) };
                user.Channel = "player_" + user.Id;
                usersByAlias[alias] = user;
            }
            string lat, lon;
            double latitude, longitude;
            if (request.Form.TryGetValue("lat", out lat) && request.Form.TryGetValue("lon", out lon)
                && double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                && double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                user.Lat = latitude;
                user.Lon = longitude;
            }
            string token = Token(32);
            sessions[token] = user;
            Response response = Json(200, Profile(user));
            response.Cookie = token;
            return response;
        }

        private object Profile(User user)
        {
            return new
            {
                user_id = user.Id,
                alias = user.Alias,
                email = string.Empty,
                first_name = string.Empty,
                last_name = string.Empty,
                auth_key = user.AuthKey,
                image_url = BaseUrl + "/pictures/" + user.Id + ".png",
                channel_name = user.Channel
            };
        }

        private Response CreateGame(Request request, User user)
        {
            string name, type;
            int gameType;
            request.Form.TryGetValue("name", out name);
            if (!request.Form.TryGetValue("game_type", out type) || !int.TryParse(type, out gameType) || (gameType != 580 && gameType != 581))
            {
                return Json(422, new { error = "game_type must be 580 or 581" });
            }
            string code;
            do
            {
                code = Token(6).ToUpperInvariant();
            } while (games.ContainsKey(code));
            Game game = new Game { Id = nextId++, Code = code, Name = name ?? string.Empty, Type = gameType, Status = 550, CreatorId = user.Id, CreatedAt = DateTime.UtcNow };
            game.Channel = "game_" + code;
            games[code] = game;
            return Json(200, new
            {
                application_id = 1,
                channel_name = game.Channel,
                created_at = Time(game.CreatedAt),
                creator_id = game.CreatorId,
                game_type = game.Type,
                id = game.Id,
                status = game.Status,
                game_code = game.Code,
                game_code_url = CodeUrl(game),
                name = game.Name,
                updated_at = Time(game.CreatedAt)
            });
        }

        private string CodeUrl(Game game)
        {
            return BaseUrl + "/codes/" + game.Code + ".png";
        }

        private Response Join(Game game, User user)
        {
            if (game.Status == 553) return Json(422, new { error = "The game has ended" });
            Player player = game.Players.FirstOrDefault(p => p.UserId == user.Id);
            if (player == null)
            {
                player = new Player { Id = nextId++, UserId = user.Id, Status = game.Status == 551 ? 752 : 751 };
                game.Players.Add(player);
                Publish(game.Channel, 400, player.Id, user.Alias);
                // A kill-or-be-killed game has no start button: it starts when its second player joins.
                if (game.Type == 580 && game.Status == 550 && game.Players.Count == 2) Start(game);
            }
            return Json(200, new
            {
                id = player.Id,
                status = player.Status,
                user_id = user.Id,
                created_at = Time(game.CreatedAt),
                game_id = game.Code,
                updated_at = Time(DateTime.UtcNow),
                auth_code = user.AuthKey,
                game_starttime = Time(game.StartTime),
                mission_starttime = Time(game.MissionStartTime)
            });
        }

        private Response Quit(Game game, User user)
        {
            Player player = game.Players.FirstOrDefault(p => p.UserId == user.Id);
            if (player == null) return Json(404, new { error = "Not in this game" });
            game.Players.Remove(player);
            foreach (Mission mission in missions.Where(m => m.GameCode == game.Code && (m.AssassinId == user.Id || m.TargetId == user.Id) && m.Status == 650))
            {
                mission.Status = 652;
                // In a started game, a quit scores for the player hunting the quitter.
                Player hunter = game.Players.FirstOrDefault(p => p.UserId == mission.AssassinId);
                if (game.Status == 551 && mission.TargetId == user.Id && hunter != null) hunter.Score++;
            }
            Publish(game.Channel, 402, player.Id, user.Alias);
            if (game.Status == 551 && game.Players.Count < 2) End(game);
            return Json(200, new { });
        }

        private Response StartGame(Game game, User user)
        {
            if (game.Status != 550) return Json(422, new { error = "The game is not waiting to start" });
            if (game.Players.Count < 2) return Json(422, new { error = "A game needs two players" });
            Start(game);
            return Json(200, GameInfo(game, user));
        }

        /// <summary>
        /// 580: one duel mission between the two players; 581: a ring where each player hunts the next.
        /// </summary>
        private void Start(Game game)
        {
            DateTime now = DateTime.UtcNow;
            game.Status = 551;
            game.StartTime = now.AddSeconds(StartDelay);
            game.MissionStartTime = now.AddSeconds(MissionDelay);
            game.EndTime = game.MissionStartTime.Value.AddSeconds(MissionLength);
            int count = game.Type == 580 ? 1 : game.Players.Count;
            for (int i = 0; i < count; i++)
            {
                missions.Add(new Mission
                {
                    Id = nextId++,
                    GameCode = game.Code,
                    AssassinId = game.Players[i].UserId,
                    TargetId = game.Players[(i + 1) % game.Players.Count].UserId,
                    Status = 650,
                    Start = game.MissionStartTime.Value,
                    End = game.EndTime.Value
                });
            }
            foreach (Player player in game.Players)
            {
                player.Status = 752;
                Publish(UserById(player.UserId).Channel, 401, player.Id, "752", game.Channel);
            }
            Publish(game.Channel, 301, game.Id, "551");
        }

        private Response EndGame(Game game, User user)
        {
            if (!game.Players.Any(p => p.UserId == user.Id) && game.CreatorId != user.Id) return Json(422, new { error = "Not in this game" });
            if (game.Status != 553) End(game);
            return Json(200, GameInfo(game, user));
        }

        private void End(Game game)
        {
            game.Status = 553;
            game.EndTime = DateTime.UtcNow;
            foreach (Mission mission in missions.Where(m => m.GameCode == game.Code)) mission.Status = 652;
            Publish(game.Channel, 301, game.Id, "553");
        }

        private User UserById(int id)
        {
            return usersByAlias.Values.First(u => u.Id == id);
        }

        private object GameInfo(Game game, User viewer)
        {
            return new
            {
                id = game.Id,
                application_id = 1,
                creator_id = game.CreatorId,
                status = game.Status,
                game_type = game.Type,
                game_code = game.Code,
                game_code_url = CodeUrl(game),
                channel_name = game.Channel,
                name = game.Name,
                game_starttime = Time(game.StartTime),
                mission_starttime = Time(game.MissionStartTime),
                game_endtime = Time(game.EndTime),
                players = game.Players.Select(p =>
                {
                    User user = UserById(p.UserId);
                    double[] relative = Relative(viewer, user);
                    return new
                    {
                        id = p.Id,
                        status = p.Status,
                        user_id = user.Id,
                        alias = user.Alias,
                        image_url = BaseUrl + "/pictures/" + user.Id + ".png",
                        score = p.Score,
                        distance = relative[0],
                        bearing = relative[1]
                    };
                }).ToList()
            };
        }

        private object MissionInfo(Mission mission, User viewer)
        {
            User target = UserById(mission.TargetId);
            double[] relative = Relative(viewer, UserById(mission.TargetId == viewer.Id ? mission.AssassinId : mission.TargetId));
            return new
            {
                id = mission.Id,
                game_id = mission.GameCode,
                target_id = target.Id,
                target_alias = target.Alias,
                target_image = BaseUrl + "/pictures/" + target.Id + ".png",
                target_distance = relative[0],
                target_bearing = relative[1],
                status = mission.Status,
                mission_starttime = Time(mission.Start),
                mission_endtime = Time(mission.End)
            };
        }

        /// <summary>
        /// Distance in meters and initial bearing in radians from one user's sign-in position to
        /// another's; -1 and 0 when either position is unknown or they are the same user.
        /// </summary>
        private static double[] Relative(User from, User to)
        {
            if (from == to || from.Lat == null || to.Lat == null) return new double[] { -1, 0 };
            double lat1 = from.Lat.Value * Math.PI / 180, lat2 = to.Lat.Value * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (to.Lon.Value - from.Lon.Value) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double distance = 2 * 6371000 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double bearing = Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2), Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon));
            return new double[] { distance, bearing };
        }

        /// <summary>Appends one event to each channel named, under one new timetoken.</summary>
        private void Publish(string channel, int eventType, int sourceId, string value1, string alsoChannel = null)
        {
            long timetoken = nextTimetoken++;
            string json = JsonConvert.SerializeObject(new { event_type = eventType, src_id = sourceId, value1 = value1, value2 = timetoken.ToString() });
            foreach (string name in new[] { channel, alsoChannel })
            {
                if (name == null) continue;
                if (!channels.ContainsKey(name)) channels[name] = new List<KeyValuePair<long, string>>();
                channels[name].Add(new KeyValuePair<long, string>(timetoken, json));
            }
            Monitor.PulseAll(gate);
        }

        /// <summary>
        /// Answers [[event,...],"timetoken"] with the events after the timetoken, waiting a few seconds
        /// when there are none; timetoken 0 gets no events and the current timetoken.
        /// </summary>
        private Response Poll(string channel, long timetoken)
        {
            // A poll with no events waits at most PollSeconds (5 s) before answering empty, far
            // shorter than the several minutes PubNub's subscribe service holds a long-poll open.
            lock (gate)
            {
                DateTime until = DateTime.UtcNow.AddSeconds(PollSeconds);
                List<string> events = new List<string>();
                while (timetoken != 0)
                {
                    List<KeyValuePair<long, string>> log;
                    if (channels.TryGetValue(channel, out log)) events = log.Where(e => e.Key >= timetoken).Select(e => e.Value).ToList();
                    TimeSpan left = until - DateTime.UtcNow;
                    if (events.Count > 0 || left <= TimeSpan.Zero) break;
                    Monitor.Wait(gate, left);
                }
                string body = "[[" + string.Join(",", events) + "],\"" + nextTimetoken + "\"]";
                return new Response { Body = Encoding.UTF8.GetBytes(body) };
            }
        }

        /// <summary>A blank PNG: 256x256, or the size (and scale) a static map request asks for.</summary>
        private static Response Image(Request request)
        {
            // Every picture, code image and static map is a blank grey PNG of the asked size times
            // scale here; a real static map service returns a drawn map for the given centre and
            // zoom.
            int width = 256, height = 256, scale = 1;
            string size, scaleText;
            if (request.Query.TryGetValue("size", out size))
            {
                string[] dims = size.Split('x');
                width = int.Parse(dims[0]);
                height = int.Parse(dims[1]);
            }
            if (request.Query.TryGetValue("scale", out scaleText)) scale = int.Parse(scaleText);
            return new Response { ContentType = "image/png", Body = BlankPng(width * scale, height * scale) };
        }

        public static byte[] BlankPng(int width, int height)
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth; colour type 0 (grey), default compression, filter and interlace
            Chunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[width + 1];
                for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
            }
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteInt(length, 0, data.Length);
            png.Write(length, 0, 4);
            byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(typeAndData, 0, typeAndData.Length);
            uint crc = 0xffffffff;
            foreach (byte b in typeAndData)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)~crc);
            png.Write(crcBytes, 0, 4);
        }

        private static void WriteInt(byte[] into, int offset, int value)
        {
            into[offset] = (byte)(value >> 24);
            into[offset + 1] = (byte)(value >> 16);
            into[offset + 2] = (byte)(value >> 8);
            into[offset + 3] = (byte)value;
        }

        private Response Json(int status, object body)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)) };
        }

        private static string Time(DateTime? time)
        {
            return time.HasValue ? time.Value.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) : string.Empty;
        }

        private string Token(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }
    }
}
