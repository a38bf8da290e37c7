// Stands in for the backend's advert calls: create, edit, get, search, hide, delete, flag.
using System.Text.Json.Nodes;

namespace CalraRen.Server
{
    public partial class Call
    {
        static string Norm(string s) => (s ?? "").Replace(" ", "").ToLowerInvariant();

        bool Unlocked(AdRec ad) => ad.OwnerId == me.Id || ad.UnlockedFor.Contains(me.Id);

        string First(List<string> list) => list.Count > 0 ? list[0] : BlankUrl;

        object AdDetails(AdRec ad)
        {
            var owner = db.UserById(ad.OwnerId) ?? new UserRec();
            var t = ad.OwnerId == me.Id ? null : db.Thread(ad, me.Id, ad.OwnerId);
            return new
            {
                encAdvertGUID = ad.Id,
                OwnerGUID = ad.OwnerId,
                Owner = ad.OwnerId == me.Id,
                Active = ad.Active,
                Expired = ad.Expired,
                Flagged = ad.Flagged,
                IsDeleted = ad.Deleted,
                FlaggedByUser = ad.Flags.ContainsKey(me.Id),
                OpenTime = ad.OpenTime,
                MeetTime = ad.MeetTime,
                ExpiryDate = ad.ExpiryDate,
                EntryDate = ad.EntryDate,
                UpdateDate = ad.UpdateDate,
                MessageCnt = t?.Msgs.Count(m => m.From == me.Id) ?? 0,
                MessageUserCnt = db.Threads.Count(x => x.AdId == ad.Id),
                SetMoreReplies = ad.SetMoreReplies,
                Host = ad.Host,
                Category = ad.Category,
                Headline = ad.Headline,
                Description = ad.Description,
                Lat = ad.Lat,
                Lng = ad.Lng,
                Radius = ad.Radius,
                Images = ad.Images.Select(x => new { Url = x }).ToArray(),
                ThumbImages = ad.Thumbs.Select(x => new { Url = x }).ToArray(),
                ImagesUnlocked = Unlocked(ad),
                IsOnline = db.IsOnline(owner) ? 1 : 0,
                Height = Measure(owner.Height),
                Weight = Measure(owner.Weight),
                DOB = owner.DOB,
                ShowAge = owner.ShowAge,
                AttribList = AttribList(owner)
            };
        }

        AdRec OwnAd(out JsonObject err)
        {
            var ad = db.AdById(P("aid"));
            err = ad == null || ad.Deleted ? Err("BADADVERT") : ad.OwnerId != me.Id ? Err("NOTOWNER") : null;
            return err == null ? ad : null;
        }

        JsonObject SaveAdvert(AdRec existing)
        {
            var ad = existing ?? new AdRec { OwnerId = me.Id };
            string headline = P("Headline") ?? ad.Headline;
            if (string.IsNullOrWhiteSpace(headline))
            {
                return Err("MISSINGFIELD Headline");
            }
            if ((Arr("Images")?.Count ?? 0) > 5)
            {
                return Err("TOOMANYIMAGES");
            }
            ad.Headline = headline;
            ad.Description = P("Description") ?? ad.Description;
            ad.Category = P("Category") ?? ad.Category;
            ad.Host = Has("Host") ? Store.Bool(P("Host")) : ad.Host;
            ad.Lat = Has("Lat") ? Store.Num(P("Lat")) : ad.Lat;
            ad.Lng = Has("Lng") ? Store.Num(P("Lng")) : ad.Lng;
            ad.Radius = Has("Radius") ? Store.Num(P("Radius")) : ad.Radius;
            if (Has("MeetTime") || body?.ContainsKey("MeetTime") == true)
            {
                ad.MeetTime = Store.Date(P("MeetTime"));
            }
            ad.OpenTime = (Has("OpenTime") ? Store.Bool(P("OpenTime")) : ad.OpenTime) || ad.MeetTime == null;
            if (Arr("Images") != null)
            {
                ad.Images = SaveImages("Images");
                ad.Thumbs = Arr("ThumbImages") != null ? SaveImages("ThumbImages") : new List<string>(ad.Images);
            }
            while (ad.Thumbs.Count < ad.Images.Count)
            {
                ad.Thumbs.Add(ad.Images[ad.Thumbs.Count]);
            }
            ad.Thumbs = ad.Thumbs.Take(ad.Images.Count).ToList();
            ad.UpdateDate = DateTime.UtcNow;
            ad.ForcedExpired = false;
            if (existing == null)
            {
                db.Ads.Add(ad);
            }
            return Ok(AdDetails(ad));
        }

        JsonObject EditAdvert()
        {
            var ad = OwnAd(out var err);
            return err ?? SaveAdvert(ad);
        }

        JsonObject GetAdvert()
        {
            var ad = db.AdById(P("aid"));
            return ad == null ? Err("BADADVERT") : Ok(AdDetails(ad));
        }

        JsonObject SearchAdvert()
        {
            double lat = Store.Num(P("Lat")), lng = Store.Num(P("Lng"));
            double radius = Has("Radius") ? Store.Num(P("Radius")) : 75;
            var from = Store.Date(P("FromDateTime"));
            var to = Store.Date(P("ToDateTime"));
            string category = Norm(P("Category")), host = P("Host"), word = P("SearchWord");
            bool noExpired = !Has("NoExpired") || Store.Bool(P("NoExpired"));
            int page = Math.Max(1, (int)Store.Num(P("PageNo")));
            int per = Has("PerPage") ? Math.Max(1, (int)Store.Num(P("PerPage"))) : 50;
            var found = db.Ads.Where(a => !a.Deleted && a.Active && !a.Flagged && !(noExpired && a.Expired))
                .Where(a => db.UserById(a.OwnerId) is UserRec o && !db.IsBanned(o))
                .Where(a => Store.Km(lat, lng, a.Lat, a.Lng) <= radius)
                .Where(a => (from == null && to == null) || (a.MeetTime != null && a.MeetTime >= (from ?? DateTime.MinValue) && a.MeetTime <= (to ?? DateTime.MaxValue)))
                .Where(a => category == "" || category == "all" || Norm(a.Category) == category)
                .Where(a => string.IsNullOrEmpty(host) || a.Host == Store.Bool(host))
                .Where(a => string.IsNullOrEmpty(word) || a.Headline.Contains(word, StringComparison.OrdinalIgnoreCase) || a.Description.Contains(word, StringComparison.OrdinalIgnoreCase));
            string sort = P("SortBy");
            found = sort == "1" ? found.OrderBy(a => a.MeetTime ?? DateTime.MaxValue) : sort == "2" ? found.OrderByDescending(a => a.EntryDate) : found.OrderBy(a => Store.Km(lat, lng, a.Lat, a.Lng));
            var results = found.Skip((page - 1) * per).Take(per).Select(a => new
            {
                encAdvertGUID = a.Id,
                encUserGUID = a.OwnerId,
                Owner = a.OwnerId == me.Id,
                Host = a.Host,
                Cnt = a.Images.Count,
                ThumbUrl = First(a.Thumbs),
                Url = First(a.Images),
                ImagesUnlocked = Unlocked(a),
                MessageCnt = db.Thread(a, me.Id, a.OwnerId)?.Msgs.Count(m => m.From == me.Id) ?? 0,
                MeetTime = a.MeetTime,
                OpenTime = a.OpenTime,
                ExpiryDate = a.ExpiryDate,
                Category = a.Category,
                Headline = a.Headline,
                Description = a.Description,
                IsOnline = db.IsOnline(db.UserById(a.OwnerId)) ? 1 : 0,
                Lat = a.Lat,
                Lng = a.Lng,
                Radius = a.Radius,
                Distance = Store.Km(lat, lng, a.Lat, a.Lng)
            }).ToArray();
            return Ok(new { Results = results });
        }

        JsonObject SetActive(bool active)
        {
            var ad = OwnAd(out var err);
            if (err != null)
            {
                return err;
            }
            ad.Active = active;
            return Ok(new { encAdvertGUID = ad.Id, Active = ad.Active });
        }

        JsonObject DeleteAdvert()
        {
            var ad = OwnAd(out var err);
            if (err != null)
            {
                return err;
            }
            ad.Deleted = true;
            ad.Active = false;
            return Ok(new { encAdvertGUID = ad.Id });
        }

        JsonObject FlagAdvert()
        {
            var ad = db.AdById(P("aid"));
            if (ad == null || ad.Deleted)
            {
                return Err("BADADVERT");
            }
            int code = (int)Store.Num(P("fo"));
            string tid = P("tid") ?? "";
            string key = code >= 20 && code < 98 ? me.Id + "|" + tid : me.Id;
            bool again = ad.Flags.ContainsKey(key);
            ad.Flags[key] = (code, tid);
            return Ok(new { Info = again ? "ALREADYFLAGGED" : "FLAGGED" });
        }

        JsonObject SetMoreReplies()
        {
            var ad = OwnAd(out var err);
            if (err != null)
            {
                return err;
            }
            ad.SetMoreReplies = Store.Bool(P("set"));
            return Ok(new { encAdvertGUID = ad.Id, SetMoreReplies = ad.SetMoreReplies });
        }
    }
}
