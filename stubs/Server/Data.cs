// Stands in for the backend's database: users, lookup tables, adverts, threads, messages and pictures kept in memory.
using System.Globalization;

namespace CalraRen.Server
{
    public class UserRec
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string Secret = Guid.NewGuid().ToString("N");
        public string Email;
        public string Passwd;
        public DateTime DOB;
        public DateTime EntryDate = DateTime.UtcNow;
        public DateTime UpdateDate = DateTime.UtcNow;
        public DateTime LastSeen = DateTime.UtcNow;
        public bool ActiveNews;
        public bool ShowAge = true;
        public bool SavePasswd = true;
        public bool NotifySound = true;
        public bool NotifyVibrate = true;
        public bool KeepAlive;
        public bool ShowIsOnline = true;
        public string MeasureUnit = "Metric";
        public int Height;
        public int Weight;
        public string State = "Unknown";
        public string Country = "Unknown";
        public string AccountType = "Free";
        public string Lang = "Eng";
        public string PhoneType = "";
        public string DeviceToken = "";
        public string IPAddr = "";
        public double Lat;
        public double Lng;
        public string ResetCode;
        public Dictionary<string, string> Attribs = new Dictionary<string, string>();
        public Dictionary<string, bool> Nearby = Store.NearbyIds.ToDictionary(x => x, x => true);
    }

    public class AdRec
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string OwnerId;
        public bool Host;
        public string Category = "";
        public string Headline = "";
        public string Description = "";
        public DateTime? MeetTime;
        public bool OpenTime;
        public double Lat;
        public double Lng;
        public double Radius = 1000;
        public bool Active = true;
        public bool Deleted;
        public bool ForcedExpired;
        public bool ForcedFlagged;
        public bool SetMoreReplies;
        public DateTime EntryDate = DateTime.UtcNow;
        public DateTime UpdateDate = DateTime.UtcNow;
        public List<string> Images = new List<string>();
        public List<string> Thumbs = new List<string>();
        public HashSet<string> UnlockedFor = new HashSet<string>();
        public Dictionary<string, (int Code, string Tid)> Flags = new Dictionary<string, (int, string)>();

        // An open time lasts the whole day that was picked.
        public DateTime ExpiryDate => MeetTime?.AddSeconds(OpenTime ? 86399 : 0) ?? UpdateDate.AddDays(Store.ExpiryDays);
        public bool Expired => ForcedExpired || ExpiryDate < DateTime.UtcNow;
        public bool Flagged => ForcedFlagged || Flags.Keys.Count(k => !k.Contains('|')) >= Store.FlagLimit;
    }

    public class MsgRec
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string From;
        public string To;
        public int Type = 1;
        public string Body = "";
        public List<string> Images = new List<string>();
        public List<string> Thumbs = new List<string>();
        public double Lat;
        public double Lng;
        public DateTime Entry = DateTime.UtcNow;
        public bool Read;
    }

    public class ThreadRec
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string AdId;
        public string ReplierId;
        public string ImageUrl;
        public string ThumbUrl;
        public List<MsgRec> Msgs = new List<MsgRec>();
        public DateTime Last => Msgs.Count > 0 ? Msgs[Msgs.Count - 1].Entry : DateTime.MinValue;
    }

    public class Store
    {
        public const int ExpiryDays = 90;
        public const int FlagLimit = 3;
        public static readonly string[] NearbyIds = { "M4M", "M4W", "M4T", "W4M", "W4W", "W4T", "T4M", "T4W", "T4T", "MISC" };

        public static readonly (string Fld, string Desc, string[] Items)[] Tables =
        {
            ("BodyType", "Body Type", new[] { "No Response", "Slim", "Average", "Athletic", "Muscular", "Large" }),
            ("Ethnicity", "Ethnicity", new[] { "No Response", "Asian", "Black", "Hispanic", "Middle Eastern", "Mixed", "White", "Other" }),
            ("HairColor", "Hair Colour", new[] { "No Response", "Black", "Brown", "Blonde", "Red", "Grey", "Bald" }),
            ("EyeColor", "Eye Colour", new[] { "No Response", "Brown", "Blue", "Green", "Hazel", "Grey" }),
            ("Smoking", "Smoking", new[] { "No Response", "No", "Socially", "Yes" })
        };

        public readonly List<UserRec> Users = new List<UserRec>();
        public readonly List<AdRec> Ads = new List<AdRec>();
        public readonly List<ThreadRec> Threads = new List<ThreadRec>();
        public readonly HashSet<string> Banned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> RefusedVersions = new HashSet<string>();
        public readonly HashSet<(string Ad, string Uid, string Uid2)> Blocks = new HashSet<(string, string, string)>();
        public readonly Dictionary<(string User, string Thread), DateTime> Trashed = new Dictionary<(string, string), DateTime>();
        public readonly Dictionary<(string User, string Thread), DateTime> PermDeleted = new Dictionary<(string, string), DateTime>();
        public readonly Dictionary<string, (byte[] Data, string Type)> Pictures = new Dictionary<string, (byte[], string)>();
        public string SandboxCode = "";
        public string Version = "1.0.0";

        public Store(IConfiguration config)
        {
            foreach (var e in Split(config["Ban"]))
            {
                Banned.Add(e);
            }
            foreach (var v in Split(config["RefuseVersion"]))
            {
                RefusedVersions.Add(v);
            }
            SandboxCode = config["SandboxCode"] ?? "";
        }

        static IEnumerable<string> Split(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public UserRec UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

        public UserRec UserByEmail(string email)
        {
            email = email?.Trim();
            return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, email?.Replace(' ', '+'), StringComparison.OrdinalIgnoreCase));
        }

        public AdRec AdById(string id) => Ads.FirstOrDefault(a => a.Id == id);

        public bool IsBanned(UserRec u) => u != null && Banned.Contains(u.Email);

        public bool IsRefused(string version)
        {
            return !string.IsNullOrEmpty(version) && RefusedVersions.Any(v => v.StartsWith(version) || version.StartsWith(v));
        }

        public bool IsOnline(UserRec u) => u != null && u.ShowIsOnline && DateTime.UtcNow - u.LastSeen < TimeSpan.FromMinutes(5);

        public int AdvertCount(UserRec u) => Ads.Count(a => a.OwnerId == u.Id && !a.Deleted);

        public ThreadRec Thread(AdRec ad, string a, string b)
        {
            string replier = a == ad.OwnerId ? b : a;
            return Threads.FirstOrDefault(t => t.AdId == ad.Id && t.ReplierId == replier);
        }

        public bool IsBlocked(ThreadRec t, AdRec ad)
        {
            return Blocks.Contains((ad.Id, ad.OwnerId, t.ReplierId)) || Blocks.Contains((ad.Id, t.ReplierId, ad.OwnerId));
        }

        public IEnumerable<MsgRec> Visible(UserRec me, ThreadRec t)
        {
            return PermDeleted.TryGetValue((me.Id, t.Id), out var d) ? t.Msgs.Where(m => m.Entry > d) : t.Msgs;
        }

        public int UnreadCount(UserRec me)
        {
            int n = 0;
            foreach (var t in Threads)
            {
                var ad = AdById(t.AdId);
                if (ad == null || IsBlocked(t, ad))
                {
                    continue;
                }
                n += Visible(me, t).Count(m => m.To == me.Id && !m.Read);
            }
            return n;
        }

        public static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lng2 - lng1) * r / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public static double Num(string s)
        {
            return double.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        }

        public static DateTime? Date(string s)
        {
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d))
            {
                return d;
            }
            if (DateTime.TryParseExact(s, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
            {
                return d;
            }
            return null;
        }

        public static bool Bool(string s) => s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
    }
}
