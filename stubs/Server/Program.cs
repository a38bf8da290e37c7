// Stands in for the app's backend server: answers /appserver?qr=NAME the way the app's reply classes read it.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalraRen.Server
{
    public static class ServerApp
    {
        public static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var store = new Store(app.Configuration);
            app.MapGet("/pictures/{name}", (string name) =>
            {
                lock (store)
                {
                    var key = Path.GetFileNameWithoutExtension(name);
                    return store.Pictures.TryGetValue(key, out var p) ? Results.Bytes(p.Data, p.Type) : Results.Bytes(BlankPng, "image/png");
                }
            });
            app.MapGet("/staticmap", () => Results.Bytes(BlankPng, "image/png"));
            // Every request on this path gets the same BlankPng bytes, with all query parameters
            // ignored, unlike the Google Static Maps API whose path it copies, which draws a map
            // from the request's center, zoom, size and marker parameters.
            app.MapGet("/maps/api/staticmap", () => Results.Bytes(BlankPng, "image/png"));
            app.Map("/appserver", async (HttpContext ctx) =>
            {
                var call = new Call(store, ctx);
                await call.ReadAsync();
                JsonObject reply;
                lock (store)
                {
                    reply = call.Run();
                }
                return Results.Text(reply.ToJsonString(), "application/json");
            });
            return app;
        }
    }

    public partial class Call
    {
        readonly Store db;
        readonly HttpContext ctx;
        JsonObject body;
        IFormCollection form;
        string qr;
        UserRec me;

        static readonly HashSet<string> Unsigned = new HashSet<string> { "loginuser", "createuser", "forgotpassword", "passwdman", "admin" };

        public Call(Store store, HttpContext context)
        {
            db = store;
            ctx = context;
        }

        public async Task ReadAsync()
        {
            var req = ctx.Request;
            qr = (req.Query["qr"].ToString() ?? "").ToLowerInvariant();
            if (req.HasFormContentType)
            {
                form = await req.ReadFormAsync();
            }
            else if (req.ContentLength != 0 && (req.ContentType ?? "").Contains("json"))
            {
                try
                {
                    body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
                }
                catch (JsonException)
                {
                    body = null;
                }
            }
        }

        string P(string key)
        {
            var q = ctx.Request.Query[key];
            if (q.Count > 0)
            {
                return q.ToString();
            }
            if (form != null && form.TryGetValue(key, out var f))
            {
                return f.ToString();
            }
            var j = body?[key];
            return j is JsonValue v ? v.ToString() : null;
        }

        bool Has(string key) => P(key) != null;

        JsonArray Arr(string key) => body?[key] as JsonArray;

        JsonObject Reply(string status, string err, object extra)
        {
            var o = new JsonObject { ["Status"] = status, ["ProcName"] = qr, ["ErrorDesc"] = err };
            if (extra != null)
            {
                foreach (var kv in JsonSerializer.SerializeToNode(extra).AsObject())
                {
                    o[kv.Key] = kv.Value?.DeepClone();
                }
            }
            return o;
        }

        JsonObject Ok(object extra = null) => Reply("ACK", "", extra);

        JsonObject Err(string err, object extra = null) => Reply("ERR", err, extra);

        public JsonObject Run()
        {
            if (!Unsigned.Contains(qr) || P("hmac") != null)
            {
                string bad = CheckSignature();
                if (bad != null && !Unsigned.Contains(qr))
                {
                    return Err(bad);
                }
            }
            if (me != null && db.IsBanned(me) && qr != "admin")
            {
                return Err("BANNEDUSER");
            }
            switch (qr)
            {
                case "loginuser": return LoginUser();
                case "createuser": return CreateUser();
                case "forgotpassword": return ForgotPassword();
                case "getuser": return GetUser();
                case "edituser": return EditUser();
                case "deleteuser": return DeleteUser();
                case "gettables": return GetTables();
                case "getadvertcount": return Ok(new { Info = db.AdvertCount(me).ToString() });
                case "getadvertstatus": return GetAdvertStatus();
                case "registeruserlocation": return RegisterLocation();
                case "registerusertoken": return RegisterToken();
                case "passwdman": return PasswdMan();
                case "admin": return Admin();
                case "createadvert": return SaveAdvert(null);
                case "editadvert": return EditAdvert();
                case "getadvert": return GetAdvert();
                case "searchadvert": return SearchAdvert();
                case "activateadvert": return SetActive(true);
                case "deactivateadvert": return SetActive(false);
                case "deleteadvert": return DeleteAdvert();
                case "flagadvert": return FlagAdvert();
                case "setmorerepliesadvert": return SetMoreReplies();
                case "searchmessage": return SearchMessage();
                case "getmessage": return GetMessage();
                case "createmessage": return CreateMessage(0);
                case "createmessagepicture": return CreateMessage(2);
                case "createmessagelocation": return CreateMessage(3);
                case "setuserdeletehistorydate": return SetHistoryDate(db.Trashed);
                case "setuserpermdeletehistorydate": return SetHistoryDate(db.PermDeleted);
                case "setuserblocked": return SetBlocked();
                default: return Err("UNKNOWNQUERY");
            }
        }

        string CheckSignature()
        {
            string raw = (ctx.Request.QueryString.Value ?? "").TrimStart('?');
            int i = raw.LastIndexOf("&hmac=", StringComparison.Ordinal);
            if (i < 0)
            {
                return "NOSIGNATURE";
            }
            var user = db.UserById(ctx.Request.Query["huid"].ToString());
            if (user == null)
            {
                return "BADUSER";
            }
            string signed = raw.Substring(0, i);
            string sig = WebUtility.UrlDecode(raw.Substring(i + 6));
            if (!string.Equals(Hmac(user.Secret, signed), sig, StringComparison.OrdinalIgnoreCase) && !string.Equals(Hmac(user.Secret, Uri.UnescapeDataString(signed)), sig, StringComparison.OrdinalIgnoreCase))
            {
                return "BADSIGNATURE";
            }
            me = user;
            me.LastSeen = DateTime.UtcNow;
            return null;
        }

        public static string Hmac(string secret, string data)
        {
            using var h = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
            return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(data))).ToLowerInvariant();
        }

        string BaseUrl => ctx.Request.Scheme + "://" + ctx.Request.Host;

        string BlankUrl => BaseUrl + "/pictures/blank.png";

        string SaveImage(JsonNode item)
        {
            var url = item?["Url"]?.ToString() ?? item?["url"]?.ToString();
            if (!string.IsNullOrEmpty(url))
            {
                return url;
            }
            var data = item?["ImageData"]?.ToString();
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(data);
            }
            catch (FormatException)
            {
                return null;
            }
            string type = item["ContentType"]?.ToString() ?? "image/png";
            string id = Guid.NewGuid().ToString("N");
            db.Pictures[id] = (bytes, type);
            return BaseUrl + "/pictures/" + id + (type.Contains("jp") ? ".jpg" : ".png");
        }

        List<string> SaveImages(string key)
        {
            var list = new List<string>();
            foreach (var item in Arr(key) ?? new JsonArray())
            {
                var url = SaveImage(item);
                if (url != null)
                {
                    list.Add(url);
                }
            }
            return list;
        }

        static string Measure(int v) => v <= 0 ? "No Response" : v.ToString();

        static object[] AttribList(UserRec u)
        {
            return Store.Tables.Select(t => (object)new { Id = t.Fld, Value = u.Attribs.TryGetValue(t.Fld, out var v) && !string.IsNullOrEmpty(v) ? v : "No Response" }).ToArray();
        }

        object Profile(UserRec u)
        {
            return new
            {
                encUserGUID = u.Id,
                Email = u.Email,
                DOB = u.DOB,
                ShowAge = u.ShowAge,
                SavePasswd = u.SavePasswd,
                NotifySound = u.NotifySound,
                NotifyVibrate = u.NotifyVibrate,
                KeepAlive = u.KeepAlive,
                ActiveNews = u.ActiveNews,
                Active = true,
                MeasureUnit = u.MeasureUnit,
                State = u.State,
                Country = u.Country,
                AccountType = u.AccountType,
                Lang = u.Lang,
                PhoneType = u.PhoneType,
                IPAddr = u.IPAddr,
                EntryDate = u.EntryDate,
                UpdateDate = u.UpdateDate,
                AttribList = AttribList(u),
                AdvertCount = db.AdvertCount(u),
                UnreadMessageCount = db.UnreadCount(u),
                ExpiryDays = Store.ExpiryDays,
                Blurlevel = 10.0,
                Obscurlevel = 10.0,
                ShowIsOnline = u.ShowIsOnline,
                NotifyAdvertNearbyList = u.Nearby.Select(kv => new { Id = kv.Key, Value = kv.Value }).ToArray()
            };
        }

        JsonObject LoginUser()
        {
            var u = db.UserByEmail(P("email"));
            string pw = P("passwd") ?? "";
            if (u == null || (u.Passwd != pw && u.Passwd != WebUtility.UrlDecode(pw)))
            {
                return Err("NOUSER");
            }
            if (db.IsBanned(u))
            {
                return Err("BANNEDUSER");
            }
            if (db.IsRefused(P("version")))
            {
                return Err("OLDVERSION");
            }
            u.LastSeen = DateTime.UtcNow;
            u.DeviceToken = P("AppCenterGUID") ?? u.DeviceToken;
            u.PhoneType = P("phonetype") ?? u.PhoneType;
            u.IPAddr = ctx.Connection.RemoteIpAddress?.ToString() ?? "";
            var r = Ok(Profile(u));
            r["GuidSecret"] = u.Secret;
            r["Height"] = u.Height.ToString();
            r["Weight"] = u.Weight.ToString();
            return r;
        }

        JsonObject CreateUser()
        {
            string email = P("Email")?.Trim();
            string pw = P("Passwd");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pw))
            {
                return Err("MISSINGFIELD Email/Passwd");
            }
            if (db.UserByEmail(email) != null)
            {
                return Err("Cannot insert duplicate key row in object 'dbo.APPUSER' with unique index 'IX_APPUSER_Email'. The duplicate key value is (" + email + ").");
            }
            var u = new UserRec { Email = email, Passwd = pw, DOB = Store.Date(P("dob")) ?? DateTime.MinValue, ActiveNews = Store.Bool(P("ActiveNews")), IPAddr = ctx.Connection.RemoteIpAddress?.ToString() ?? "" };
            db.Users.Add(u);
            return Ok(new { DOB = u.DOB, Email = u.Email, IPAddr = u.IPAddr, ActiveNews = u.ActiveNews, encUserGUID = u.Id });
        }

        JsonObject ForgotPassword()
        {
            var u = db.UserByEmail(P("email"));
            if (u == null)
            {
                return Err("NOUSER");
            }
            u.ResetCode = Guid.NewGuid().ToString("N").Substring(0, 8);
            return Ok();
        }

        JsonObject GetUser()
        {
            var u = string.IsNullOrEmpty(P("uid")) ? me : db.UserById(P("uid"));
            if (u == null)
            {
                return Err("BADUSER");
            }
            var r = Ok(Profile(u));
            r.Remove("Email");
            if (u == me)
            {
                r["Email"] = u.Email;
            }
            var ad = db.Ads.Where(a => a.OwnerId == u.Id && !a.Deleted).OrderByDescending(a => a.EntryDate).FirstOrDefault();
            var extra = JsonSerializer.SerializeToNode(new
            {
                OwnerGUID = u.Id,
                Height = Measure(u.Height),
                Weight = Measure(u.Weight),
                MeetTime = DateTime.UtcNow,
                IsOnline = db.IsOnline(u) ? 1 : 0,
                Radius = ad?.Radius ?? 1000,
                Lat = ad?.Lat ?? u.Lat,
                Lng = ad?.Lng ?? u.Lng,
                Images = (ad?.Images ?? new List<string>()).Select(x => new { Url = x }).ToArray(),
                ThumbImages = (ad?.Thumbs ?? new List<string>()).Select(x => new { Url = x }).ToArray()
            }).AsObject();
            foreach (var kv in extra)
            {
                r[kv.Key] = kv.Value?.DeepClone();
            }
            return r;
        }

        JsonObject EditUser()
        {
            string email = P("Email")?.Trim();
            if (!string.IsNullOrEmpty(email) && !string.Equals(email, me.Email, StringComparison.OrdinalIgnoreCase))
            {
                if (db.UserByEmail(email) != null)
                {
                    return Err("Cannot insert duplicate key row in object 'dbo.APPUSER' with unique index 'IX_APPUSER_Email'. The duplicate key value is (" + email + ").");
                }
                me.Email = email;
            }
            if (!string.IsNullOrEmpty(P("Passwd")))
            {
                me.Passwd = P("Passwd");
            }
            me.DOB = Store.Date(P("dob")) ?? me.DOB;
            me.State = P("State") ?? me.State;
            me.Country = P("Country") ?? me.Country;
            me.AccountType = P("AccountType") ?? me.AccountType;
            me.Lang = P("Lang") ?? me.Lang;
            me.MeasureUnit = P("MeasureUnit") ?? me.MeasureUnit;
            me.NotifySound = Has("NotifySound") ? Store.Bool(P("NotifySound")) : me.NotifySound;
            me.NotifyVibrate = Has("NotifyVibrate") ? Store.Bool(P("NotifyVibrate")) : me.NotifyVibrate;
            me.KeepAlive = Has("KeepAlive") ? Store.Bool(P("KeepAlive")) : me.KeepAlive;
            me.ShowAge = Has("ShowAge") ? Store.Bool(P("ShowAge")) : me.ShowAge;
            me.SavePasswd = Has("SavePasswd") ? Store.Bool(P("SavePasswd")) : me.SavePasswd;
            me.ShowIsOnline = Has("ShowIsOnline") ? Store.Bool(P("ShowIsOnline")) : me.ShowIsOnline;
            me.Height = Has("Height") ? (int)Math.Round(Store.Num(P("Height"))) : me.Height;
            me.Weight = Has("Weight") ? (int)Math.Round(Store.Num(P("Weight"))) : me.Weight;
            foreach (var a in Arr("AttribList") ?? new JsonArray())
            {
                string id = a?["Id"]?.ToString();
                if (Store.Tables.Any(t => t.Fld == id))
                {
                    me.Attribs[id] = a["Value"]?.ToString() ?? "";
                }
            }
            foreach (var a in Arr("NotifyAdvertNearbyList") ?? new JsonArray())
            {
                string id = a?["Id"]?.ToString();
                if (id != null && me.Nearby.ContainsKey(id))
                {
                    me.Nearby[id] = Store.Bool(a["Value"]?.ToString());
                }
            }
            me.UpdateDate = DateTime.UtcNow;
            return Ok(new { DOB = me.DOB, Email = me.Email, IPAddr = me.IPAddr, ActiveNews = me.ActiveNews });
        }

        JsonObject DeleteUser()
        {
            foreach (var ad in db.Ads.Where(a => a.OwnerId == me.Id))
            {
                ad.Deleted = true;
            }
            db.Users.Remove(me);
            return Ok();
        }

        JsonObject GetTables()
        {
            var list = Store.Tables.Select((t, i) => new
            {
                Id = (i + 1).ToString(),
                FldName = t.Fld,
                Description = t.Desc,
                LookupTableList = t.Items.Select((x, j) => new { Id = (j + 1).ToString(), Description = x }).ToArray()
            }).ToArray();
            return Ok(new { LookupTableListList = list });
        }

        JsonObject GetAdvertStatus()
        {
            var mine = db.Ads.Where(a => a.OwnerId == me.Id && !a.Deleted).ToList();
            return Ok(new { Info = mine.Count(a => a.Expired) + "|" + mine.Count(a => a.Flagged && !a.Expired) });
        }

        UserRec Subject()
        {
            var id = P("encuserguid");
            return string.IsNullOrEmpty(id) || id == me.Id ? me : null;
        }

        JsonObject RegisterLocation()
        {
            var u = Subject();
            if (u == null)
            {
                return Err("BADUSER");
            }
            u.Lat = Store.Num(P("lat"));
            u.Lng = Store.Num(P("lng"));
            return Ok();
        }

        JsonObject RegisterToken()
        {
            var u = Subject();
            if (u == null)
            {
                return Err("BADUSER");
            }
            u.DeviceToken = P("AppCenterGUID") ?? "";
            return Ok();
        }

        JsonObject PasswdMan()
        {
            if (string.IsNullOrEmpty(db.SandboxCode) || P("passwd") != db.SandboxCode)
            {
                return Err("NOPASSWD", new { Version = "" });
            }
            return Ok(new { Version = P("mode") == "1" ? db.Version + "_sandbox" : db.Version });
        }

        JsonObject Admin()
        {
            var ip = ctx.Connection.RemoteIpAddress;
            if (ip != null && !IPAddress.IsLoopback(ip))
            {
                return Err("NOTLOCAL");
            }
            if (Has("ban"))
            {
                db.Banned.Add(P("ban"));
            }
            if (Has("unban"))
            {
                db.Banned.Remove(P("unban"));
            }
            if (Has("refuseversion"))
            {
                db.RefusedVersions.Add(P("refuseversion"));
            }
            if (Has("acceptversion"))
            {
                db.RefusedVersions.Remove(P("acceptversion"));
            }
            if (Has("sandboxcode"))
            {
                db.SandboxCode = P("sandboxcode");
            }
            foreach (var key in new[] { "expireadvert", "flagadvert" })
            {
                var ad = Has(key) ? db.AdById(P(key)) : null;
                if (Has(key) && ad == null)
                {
                    return Err("BADADVERT");
                }
                if (ad != null && key == "expireadvert")
                {
                    ad.ForcedExpired = true;
                }
                if (ad != null && key == "flagadvert")
                {
                    ad.ForcedFlagged = true;
                }
            }
            var who = Has("user") ? db.UserByEmail(P("user")) : null;
            return Ok(new { Banned = db.Banned.ToArray(), RefusedVersions = db.RefusedVersions.ToArray(), Users = db.Users.Count, Adverts = db.Ads.Count, DeviceToken = who?.DeviceToken, Lat = who?.Lat, Lng = who?.Lng });
        }
    }
}
