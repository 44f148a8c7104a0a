// Working replacement of the app's server: its endpoints over users, tokens, friends and call history in memory and the characters of AppServerData.json.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace AppServer
{
    /// <summary>Starts the server in-process; each Start has its own users, tokens, friends and call history.</summary>
    public static class AppServerHost
    {
        /// <summary>Starts listening on 127.0.0.1:port (0 = any free port, see app.Urls); stop with StopAsync/DisposeAsync.</summary>
        public static WebApplication Start(int port)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            new Server(Path.Combine(AppContext.BaseDirectory, "AppServerData.json")).Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }

    internal sealed class Server
    {
        private sealed class User
        {
            public int Id;
            public string LoginId, Password, FullName, Token, TokenExpire, CreatedAt, UpdatedAt, LastLogin;
            public List<int[]> Friends = new List<int[]>(); // {friend id, char id}
            public List<JsonObject> History = new List<JsonObject>(); // newest first
        }

        private const string TokenError = "002-006";
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly byte[] PngBytes = MakePng();
        private static readonly byte[] WavBytes = MakeWav();

        private readonly object m_Lock = new object();
        private readonly List<JsonObject> m_Chars;
        private readonly HashSet<string> m_Files;
        private readonly List<User> m_Users = new List<User>();
        private readonly string m_LastModified = DateTime.UtcNow.ToString("R");
        private int m_NextId = 1;

        public Server(string dataFile)
        {
            string data = File.ReadAllText(dataFile);
            m_Chars = JsonNode.Parse(data)["characters"].AsArray().Select(n => n.AsObject()).ToList();
            m_Files = Regex.Matches(data, "/uploads/([^\"]+)").Select(m => m.Groups[1].Value).ToHashSet();
        }

        public void Map(WebApplication app)
        {
            Api(app, "POST", "user-entry", false, (q, f, u) =>
            {
                if (m_Users.Any(x => x.LoginId == f["login_id"].ToString()))
                {
                    return Err("001-001", "このログインIDは既に使われています");
                }
                string now = Now();
                u = new User { Id = m_NextId++, LoginId = f["login_id"], Password = f["password"], FullName = f["full_name"], CreatedAt = now };
                foreach (var c in m_Chars.Where(c => Bool(c, "first_friend")))
                {
                    u.Friends.Add(new[] { m_NextId++, Int(c, "id") });
                }
                m_Users.Add(u);
                return Ok(UserJson(NewToken(u)));
            });
            Api(app, "POST", "user-login", false, (q, f, u) =>
            {
                u = m_Users.FirstOrDefault(x => x.LoginId == f["login_id"].ToString() && x.Password == f["password"].ToString());
                return u == null ? Err("001-002", "ログインIDまたはパスワードが違います") : Ok(UserJson(NewToken(u)));
            });
            Api(app, "GET", "check-user-token", true, (q, f, u) => Ok(null));
            Api(app, "GET", "get-friend", true, (q, f, u) =>
                Ok(new JsonArray(u.Friends.Select(fr =>
                {
                    var o = Pick(Char(fr[1]), "char_name", "icon_img", "status", "chat_status");
                    o["id"] = fr[0];
                    o["char_id"] = fr[1];
                    return (JsonNode)o;
                }).ToArray())));
            Api(app, "GET", "search-friend-character", true, (q, f, u) =>
            {
                var c = m_Chars.FirstOrDefault(x => (string)x["char_name"] == q["keyword"].ToString());
                return c == null ? Err("003-003", "該当するキャラクターが見つかりません") : Ok(Pick(c, "id", "char_name", "icon_img", "status", "chat_status"));
            });
            Api(app, "POST", "add-friend-character", true, (q, f, u) =>
            {
                var c = Char(f["character_id"]);
                if (c == null)
                {
                    return Err("003-001", "キャラクターが見つかりません");
                }
                if (u.Friends.Any(x => x[1] == Int(c, "id")))
                {
                    return Err("003-002", "既に友だちです");
                }
                u.Friends.Add(new[] { m_NextId++, Int(c, "id") });
                return Ok(1);
            });
            CharApi(app, "get-chat-first-time", (q, u, c) => Ok(Pick(c, "id", "char_name", "icon_img", "first_chat_text_1", "first_chat_text_2", "status")));
            CharApi(app, "get-notice", (q, u, c) => Ok(new JsonArray(Items(c, "notices").Select(n =>
            {
                var tel = Tel(Int(n, "tel_id"));
                var o = Pick(tel ?? new JsonObject(), "tel_name", "char_img", "voice_data");
                Copy(n, o, "id", "comment", "url", "picture");
                o["status"] = 1;
                o["response_tel_flag"] = tel == null ? 0 : 1;
                o["char_tel_id"] = tel == null ? 0 : Int(tel, "id");
                return (JsonNode)o;
            }).ToArray())));
            CharApi(app, "get-return-chat", (q, u, c) =>
            {
                string text = q["text"].ToString();
                var hits = Items(c, "replies").Where(r => !string.IsNullOrEmpty((string)r["keyword"]) && text.Contains((string)r["keyword"])).ToList();
                JsonObject result;
                if (hits.Count == 0)
                {
                    result = new JsonObject { ["type"] = 0, ["content"] = new JsonArray(Pick(c, "chat_miss_message")) };
                }
                else if (hits[0]["tel_id"] != null)
                {
                    var tel = Pick(Tel(Int(hits[0], "tel_id")), "id", "tel_name", "char_img", "voice_data");
                    tel["char_id"] = Int(c, "id");
                    result = new JsonObject { ["type"] = 4, ["content"] = new JsonArray(tel) };
                }
                else
                {
                    var items = hits.Where(r => r["tel_id"] == null).Select(r =>
                    {
                        var o = Pick(r, "id", "response_text_1", "response_text_2", "response_img");
                        o["char_id"] = Int(c, "id");
                        o["status"] = 1;
                        return (JsonNode)o;
                    });
                    result = new JsonObject { ["type"] = Int(hits[0], "type"), ["content"] = new JsonArray(items.ToArray()) };
                }
                return Ok(result);
            });
            CharApi(app, "get-alarm-voice", (q, u, c) =>
            {
                var alarm = c["alarm"] as JsonObject;
                var o = alarm == null
                    ? new JsonObject { ["id"] = 0, ["voice_data"] = "", ["chat_miss_message"] = (string)c["chat_miss_message"] }
                    : Pick(alarm, "id", "tel_name", "char_img", "voice_data", "chat_miss_message", "alert_set_message", "alert_set_miss_message", "alert_cancel_message");
                o["char_id"] = Int(c, "id");
                o["status"] = 1;
                return Ok(o);
            });
            Api(app, "GET", "get-voice-history", true, (q, f, u) =>
                Ok(new JsonArray(u.History.Where(h => h["char_id"].ToString() == q["char_id"].ToString()).Select(h => h.DeepClone()).ToArray())));
            Api(app, "POST", "set-voice-history", true, (q, f, u) =>
            {
                var tel = int.TryParse(q["voice_id"], out int id) ? Tel(id) : null;
                if (tel == null)
                {
                    return Err("004-001", "通話が見つかりません");
                }
                var h = Pick(tel, "tel_name", "char_img", "char_tel_img", "voice_data");
                h["id"] = m_NextId++;
                h["char_tel_id"] = id;
                h["char_id"] = Int(m_Chars.First(c => Items(c, "tels").Contains(tel)), "id");
                h["status"] = 1;
                h["created_at"] = Now();
                u.History.Insert(0, h);
                return Ok(1);
            });
            Api(app, "POST", "update-info", true, (q, f, u) =>
            {
                if (f.ContainsKey("login_id") && m_Users.Any(x => x != u && x.LoginId == f["login_id"].ToString()))
                {
                    return Err("001-001", "このログインIDは既に使われています");
                }
                if (f.ContainsKey("login_id")) u.LoginId = f["login_id"];
                if (f.ContainsKey("password")) u.Password = f["password"];
                if (f.ContainsKey("full_name")) u.FullName = f["full_name"];
                u.UpdatedAt = Now();
                return Ok("0");
            });
            app.MapMethods("/uploads/{**path}", new[] { "GET", "HEAD" }, async (HttpContext ctx, string path) =>
            {
                string ext = Path.GetExtension(path ?? "").ToLowerInvariant();
                bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
                if (!m_Files.Contains(path ?? ""))
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                byte[] body = image ? PngBytes : WavBytes;
                ctx.Response.ContentType = image ? "image/png" : "audio/wav";
                ctx.Response.ContentLength = body.Length;
                ctx.Response.Headers.LastModified = m_LastModified;
                if (!HttpMethods.IsHead(ctx.Request.Method))
                {
                    await ctx.Response.Body.WriteAsync(body);
                }
            });
        }

        // One API endpoint: form read, then the handler under the lock with the token's user (when it takes a token).
        private void Api(WebApplication app, string method, string name, bool token, Func<IQueryCollection, IFormCollection, User, IResult> handler)
        {
            app.MapMethods("/api/v1/" + name, new[] { method }, async (HttpContext ctx) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
                lock (m_Lock)
                {
                    User user = null;
                    if (token)
                    {
                        string t = ctx.Request.Headers["token-id"].ToString();
                        user = m_Users.FirstOrDefault(x => x.Token == t);
                        if (user == null)
                        {
                            return Err(TokenError, "トークンが無効です。再度ログインしてください");
                        }
                    }
                    return handler(ctx.Request.Query, form, user);
                }
            });
        }

        // A GET endpoint that takes a token and ?char_id= of a known character.
        private void CharApi(WebApplication app, string name, Func<IQueryCollection, User, JsonObject, IResult> handler)
        {
            Api(app, "GET", name, true, (q, f, u) =>
            {
                var c = Char(q["char_id"]);
                return c == null ? Err("003-001", "キャラクターが見つかりません") : handler(q, u, c);
            });
        }

        private static IResult Ok(JsonNode result) => Answer("0", "", result);

        private static IResult Err(string code, string msg) => Answer(code, msg, null);

        private static IResult Answer(string code, string msg, JsonNode result)
        {
            var o = new JsonObject { ["err_code"] = code, ["err_msg"] = msg, ["data"] = new JsonObject { ["result"] = result } };
            return Results.Text(o.ToJsonString(JsonOptions), "application/json; charset=utf-8");
        }

        private User NewToken(User u)
        {
            u.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            u.TokenExpire = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss");
            u.LastLogin = u.UpdatedAt = Now();
            return u;
        }

        private static JsonObject UserJson(User u) => new JsonObject
        {
            ["id"] = u.Id, ["login_id"] = u.LoginId, ["full_name"] = u.FullName, ["status"] = 1,
            ["token_id"] = u.Token, ["token_expire_date"] = u.TokenExpire, ["last_login"] = u.LastLogin,
            ["created_at"] = u.CreatedAt, ["updated_at"] = u.UpdatedAt, ["is_deleted"] = 0,
        };

        private JsonObject Char(string id) => int.TryParse(id, out int n) ? Char(n) : null;

        private JsonObject Char(int id) => m_Chars.FirstOrDefault(c => Int(c, "id") == id);

        private JsonObject Tel(int id) => m_Chars.SelectMany(c => Items(c, "tels")).FirstOrDefault(t => Int(t, "id") == id);

        private static IEnumerable<JsonObject> Items(JsonObject o, string key) =>
            (o[key] as JsonArray ?? new JsonArray()).Select(n => n.AsObject());

        private static int Int(JsonObject o, string key) => o[key]?.GetValue<int>() ?? 0;

        private static bool Bool(JsonObject o, string key) => o[key]?.GetValue<bool>() ?? false;

        private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // A new object with copies of those of the keys that src has.
        private static JsonObject Pick(JsonObject src, params string[] keys) => Copy(src, new JsonObject(), keys);

        private static JsonObject Copy(JsonObject src, JsonObject to, params string[] keys)
        {
            foreach (var k in keys.Where(src.ContainsKey))
            {
                to[k] = src[k]?.DeepClone();
            }
            return to;
        }

        // A blank 2x2 white RGB PNG.
        private static byte[] MakePng()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(ms, "IHDR", new byte[] { 0, 0, 0, 2, 0, 0, 0, 2, 8, 2, 0, 0, 0 });
            var rows = new byte[] { 0, 255, 255, 255, 255, 255, 255, 0, 255, 255, 255, 255, 255, 255 };
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                zs.Write(rows);
            }
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[4];
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
            s.Write(buf);
            s.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(buf, ~crc);
            s.Write(buf);
        }

        // One second of silence: PCM 16-bit mono 8000 Hz.
        private static byte[] MakeWav()
        {
            const int size = 16000;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write("RIFF"u8);
            w.Write(36 + size);
            w.Write("WAVEfmt "u8);
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            w.Write(16000);
            w.Write((short)2);
            w.Write((short)16);
            w.Write("data"u8);
            w.Write(size);
            w.Write(new byte[size]);
            w.Flush();
            return ms.ToArray();
        }
    }
}
