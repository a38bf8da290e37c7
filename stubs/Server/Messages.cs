// Stands in for the backend's message calls: threads, text/picture/location/unlock messages, trash, blocks.
using System.Text.Json.Nodes;

namespace CalraRen.Server
{
    public partial class Call
    {
        const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss";

        string DateOf(Dictionary<(string, string), DateTime> dict, ThreadRec t)
        {
            return dict.TryGetValue((me.Id, t.Id), out var d) ? d.ToString(DateFormat) : "";
        }

        object MsgJson(AdRec ad, ThreadRec t, MsgRec m, List<MsgRec> seen)
        {
            string threadUrl = t.ImageUrl ?? First(ad.Images) + "?t=" + t.Id;
            string threadThumb = t.ThumbUrl ?? First(ad.Thumbs) + "?t=" + t.Id;
            int pictures = t.Msgs.Sum(x => x.Type == 2 ? x.Images.Count : 0);
            return new
            {
                EncMessageGuid = m.Id,
                encThreadGUID = t.Id,
                FirstMessageID = t.Msgs[0].Id,
                encOwnerMessageGUID = m.From,
                OwnerMessage = m.From == me.Id,
                MessageType = m.Type,
                Body = m.Body,
                WasRead = m.Read || m.From == me.Id,
                EntryDate = m.Entry,
                LastMessageDate = t.Last,
                Url = m.Images.FirstOrDefault() ?? threadUrl,
                Url2 = m.Images.Skip(1).FirstOrDefault() ?? m.Images.FirstOrDefault() ?? threadUrl,
                ThumbUrl = m.Thumbs.FirstOrDefault() ?? threadThumb,
                ImageCnt = Math.Max(1, m.Images.Count > 0 ? m.Images.Count : pictures),
                RSVPImageCnt = pictures,
                ThreadImage = pictures == 0 ? 0 : seen.Any(x => x.Type == 2 && x.To == me.Id && !x.Read) ? 2 : 1,
                LocationMessage = m.Type == 3,
                UnlockRequestMessage = m.Type == 4,
                UnlockGrantedMessage = m.Type == 5,
                Lat = m.Type == 3 ? m.Lat : ad.Lat,
                Lng = m.Type == 3 ? m.Lng : ad.Lng,
                IsOnline = db.IsOnline(db.UserById(m.From == me.Id ? m.To : m.From)) ? 1 : 0,
                Active = ad.Active,
                Expired = ad.Expired,
                Flagged = ad.Flagged
            };
        }

        object UserJson(AdRec ad, ThreadRec t)
        {
            var seen = db.Visible(me, t).OrderByDescending(m => m.Entry).ToList();
            return new
            {
                EncUserGuid = t.ReplierId,
                encThreadGUID = t.Id,
                UserDeleteHistoryDate = DateOf(db.Trashed, t),
                UserPermDeleteHistoryDate = DateOf(db.PermDeleted, t),
                DeleteRelatedAdID = ad.Id,
                // Only the user whom the other side blocked is told so; the one who blocked is not.
                UserBlocked = db.Blocks.Contains((ad.Id, me.Id == ad.OwnerId ? t.ReplierId : ad.OwnerId, me.Id)),
                Messages = seen.Select(m => MsgJson(ad, t, m, seen)).ToArray()
            };
        }

        object AdvertJson(AdRec ad, IEnumerable<ThreadRec> threads)
        {
            var users = threads.Where(t => db.Visible(me, t).Any()).ToList();
            return new
            {
                EncAdvertGuid = ad.Id,
                OwnerGuid = ad.OwnerId,
                Owner = ad.OwnerId == me.Id,
                Headline = ad.Headline,
                Description = ad.Description,
                Category = ad.Category,
                ImageCnt = ad.Images.Count,
                SetMoreReplies = ad.SetMoreReplies,
                MeetTime = ad.MeetTime ?? ad.ExpiryDate,
                OpenTime = ad.OpenTime,
                ExpiryDate = ad.ExpiryDate,
                EntryDate = ad.EntryDate,
                Host = ad.Host,
                Url = First(ad.Images),
                ThumbUrl = First(ad.Thumbs),
                Active = ad.Active,
                Expired = ad.Expired,
                Flagged = ad.Flagged,
                IsDeleted = ad.Deleted,
                ImagesUnlocked = Unlocked(ad),
                CompareGUID = ad.Id,
                Lat = ad.Lat,
                Lng = ad.Lng,
                Radius = ad.Radius,
                IsOnline = db.IsOnline(db.UserById(ad.OwnerId)) ? 1 : 0,
                MessageUserCnt = users.Count,
                Users = users.Select(t => UserJson(ad, t)).ToArray()
            };
        }

        JsonObject SearchMessage()
        {
            string aid = P("encAdvertGUID");
            if (!string.IsNullOrEmpty(aid))
            {
                var ad = db.AdById(aid);
                if (ad == null)
                {
                    return Err("BADADVERT");
                }
                string other = P("encUserGUID2");
                var t = db.Thread(ad, me.Id, string.IsNullOrEmpty(other) ? ad.OwnerId : other);
                var thread = Ok(new { Version = db.Version, HasMore = false, Adverts = new[] { AdvertJson(ad, t == null ? new ThreadRec[0] : new[] { t }) } });
                if (t != null)
                {
                    foreach (var m in db.Visible(me, t).Where(m => m.To == me.Id))
                    {
                        m.Read = true;
                    }
                }
                return thread;
            }
            var owned = db.Ads.Where(a => a.OwnerId == me.Id && !a.Deleted).Select(a => (Ad: a, Threads: db.Threads.Where(t => t.AdId == a.Id).ToList()));
            var replied = db.Threads.Where(t => t.ReplierId == me.Id).Select(t => (Ad: db.AdById(t.AdId), Threads: new List<ThreadRec> { t })).Where(x => x.Ad != null && !x.Ad.Deleted && db.Visible(me, x.Threads[0]).Any());
            var all = owned.Concat(replied).OrderByDescending(x => x.Threads.Select(t => t.Last).DefaultIfEmpty(x.Ad.EntryDate).Max()).ToList();
            int page = Math.Max(1, (int)Store.Num(P("PageNo")));
            int per = Has("PerPage") ? Math.Max(1, (int)Store.Num(P("PerPage"))) : int.MaxValue;
            var pageItems = all.Skip((int)Math.Min(int.MaxValue, (long)(page - 1) * per)).Take(per).ToList();
            bool more = all.Count > (long)page * per;
            return Ok(new { Version = db.Version, HasMore = more, Adverts = pageItems.Select(x => AdvertJson(x.Ad, x.Threads)).ToArray() });
        }

        JsonObject GetMessage()
        {
            string mid = P("mid");
            var t = db.Threads.FirstOrDefault(x => x.Msgs.Any(m => m.Id == mid));
            var ad = t == null ? null : db.AdById(t.AdId);
            if (t == null || ad == null)
            {
                return Err("BADMESSAGE");
            }
            if (me.Id != t.ReplierId && me.Id != ad.OwnerId)
            {
                return Err("NOTALLOWED");
            }
            int i = t.Msgs.FindIndex(m => m.Id == mid);
            var msg = t.Msgs[i];
            var sender = db.UserById(msg.From) ?? new UserRec();
            var images = msg.Images.Count > 0 ? msg.Images : t.ImageUrl != null ? new List<string> { t.ImageUrl } : ad.Images.Count > 0 ? ad.Images : new List<string> { BlankUrl };
            return Ok(new
            {
                EncMessageGuid = msg.Id,
                EntryDate = new DateTimeOffset(msg.Entry),
                UpdateDate = new DateTimeOffset(msg.Entry),
                EncUserGuid = msg.From,
                EncUserGuid2 = msg.To,
                EncLastMessageGuid = i > 0 ? t.Msgs[i - 1].Id : "",
                MessageType = msg.Type,
                Body = msg.Body,
                MeetTime = ad.MeetTime == null ? (DateTimeOffset?)null : new DateTimeOffset(ad.MeetTime.Value),
                Host = ad.Host,
                Lat = msg.Type == 3 ? msg.Lat : ad.Lat,
                Lng = msg.Type == 3 ? msg.Lng : ad.Lng,
                Radius = (long)ad.Radius,
                Category = ad.Category,
                Headline = ad.Headline,
                Description = ad.Description,
                Zip = "",
                Height = Measure(sender.Height),
                Weight = Measure(sender.Weight),
                ImagesUnlocked = Unlocked(ad),
                AttribList = AttribList(sender),
                Images = images.Select((u, n) => new { Cnt = n + 1, ContentType = u.EndsWith(".jpg") ? "image/jpeg" : "image/png", Url = u, Description = "" }).ToArray()
            });
        }

        JsonObject CreateMessage(int kind)
        {
            var ad = db.AdById(P("encAdvertGUID") ?? P("aid"));
            if (ad == null || ad.Deleted)
            {
                return Err("BADADVERT");
            }
            string other = P("encUserGUID2");
            if (string.IsNullOrEmpty(other) || other == me.Id)
            {
                other = P("encUserGUID");
            }
            string replier = me.Id != ad.OwnerId ? me.Id : other;
            if (replier == null || replier == ad.OwnerId || db.UserById(replier) == null)
            {
                return Err("BADUSER");
            }
            var t = db.Thread(ad, replier, ad.OwnerId);
            if (t == null && me.Id == ad.OwnerId)
            {
                return Err("NOTHREAD");
            }
            if (t != null && db.IsBlocked(t, ad))
            {
                return Err("THREAD BLOCKED");
            }
            int type = kind != 0 ? kind : Has("MessageType") ? (int)Store.Num(P("MessageType")) : 1;
            if (!(type == 1 || type == kind || (type == 4 && me.Id == replier) || (type == 5 && me.Id == ad.OwnerId)))
            {
                return Err("BADMESSAGETYPE");
            }
            var msg = new MsgRec { From = me.Id, To = me.Id == replier ? ad.OwnerId : replier, Type = type, Body = P("Body") ?? "" };
            msg.Images = SaveImages("Images");
            msg.Thumbs = Arr("ThumbImages") != null ? SaveImages("ThumbImages") : new List<string>(msg.Images);
            if (type == 2 && msg.Images.Count == 0)
            {
                return Err("NOIMAGE");
            }
            if (type == 3)
            {
                msg.Lat = Store.Num(P("lat"));
                msg.Lng = Store.Num(P("lng"));
            }
            if (t == null)
            {
                t = new ThreadRec { AdId = ad.Id, ReplierId = replier };
                db.Threads.Add(t);
            }
            if (type == 2 && me.Id == replier && t.ImageUrl == null)
            {
                t.ImageUrl = msg.Images[0];
                t.ThumbUrl = msg.Thumbs.FirstOrDefault() ?? msg.Images[0];
            }
            if (type == 5)
            {
                ad.UnlockedFor.Add(replier);
            }
            string last = t.Msgs.Count > 0 ? t.Msgs[t.Msgs.Count - 1].Id : "";
            t.Msgs.Add(msg);
            return Ok(new
            {
                encMessageGUID = msg.Id,
                encAdvertGuid = ad.Id,
                encUserGuid = msg.From,
                encUserGuid2 = msg.To,
                encThreadGUID = t.Id,
                encLastMessageGuid = last,
                MessageType = msg.Type,
                Body = msg.Body,
                EntryDate = msg.Entry,
                Images = msg.Images.Select(u => new { url = u }).ToArray(),
                ThumbImages = msg.Thumbs.Select(u => new { url = u }).ToArray()
            });
        }

        ThreadRec ThreadOf(out AdRec ad, out JsonObject err)
        {
            ad = db.AdById(P("aid"));
            var t = ad == null ? null : db.Thread(ad, P("uid") ?? "", me.Id);
            if (t == null && ad != null && P("uid2") != null)
            {
                t = db.Thread(ad, P("uid"), P("uid2"));
            }
            err = ad == null ? Err("BADADVERT") : t == null || (me.Id != t.ReplierId && me.Id != ad.OwnerId) ? Err("NOTHREAD") : null;
            return err == null ? t : null;
        }

        JsonObject SetHistoryDate(Dictionary<(string, string), DateTime> dict)
        {
            var t = ThreadOf(out _, out var err);
            if (err != null)
            {
                return err;
            }
            string set = P("settime");
            if (string.IsNullOrEmpty(set))
            {
                dict.Remove((me.Id, t.Id));
            }
            else
            {
                dict[(me.Id, t.Id)] = Store.Date(set) ?? DateTime.UtcNow;
            }
            return Ok(new { Version = db.Version, HasMore = false, Adverts = new object[0] });
        }

        JsonObject SetBlocked()
        {
            var t = ThreadOf(out var ad, out var err);
            if (err != null)
            {
                return err;
            }
            string uid = P("uid"), uid2 = P("uid2");
            if (uid != me.Id && uid2 != me.Id)
            {
                return Err("NOTALLOWED");
            }
            if (Store.Bool(P("set")))
            {
                db.Blocks.Add((ad.Id, uid, uid2));
            }
            else
            {
                db.Blocks.Remove((ad.Id, uid, uid2));
            }
            return Ok(new { Version = db.Version, HasMore = false, Adverts = new object[0], UserBlocked = db.IsBlocked(t, ad) });
        }
    }
}
