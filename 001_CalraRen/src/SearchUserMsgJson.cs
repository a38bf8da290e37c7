/*
 * Describes a nested result: SearchUserMsgJson carries status fields and a list of Advert, each
 * Advert lists its User entries, and each User holds its own Message list. TrashUser groups
 * messages under deleted-history dates, while InboxAdMessages and ToInboxMessage carry
 * identifiers, flags and display values for inbox rows. Message and InboxAdMessages derive from
 * PropertyBase and route some setters through OnPropertyChanged with the property's name. Their
 * other properties are plain auto-properties that call nothing. No class validates or derives
 * values.
 */
using System;
using System.Collections.Generic;
using CalraRen.Helper;

namespace CalraRen
{
    public class SearchUserMsgJson
    {
        public string Status { get; set; }
        public string ProcName { get; set; }
        public string ErrorDesc { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Only a stored flag. Nothing in these classes acts on it, so any follow-up based on it is
        /// up to the caller.
        /// </summary>
        public bool HasMore { get; set; }
        /// <summary>
        /// Has no initializer, so Adverts stays null until assigned. The same holds for Users and
        /// every Messages list below, so iterate them with a null check.
        /// </summary>
        public List<Advert> Adverts { get; set; }
    }
    public class Advert
    {
        public string EncAdvertGuid { get; set; }
        public string OwnerGuid { get; set; }
        public string Headline { get; set; }
        public int ImageCnt { get; set; }
        public string Description { get; set; }
        public bool Owner { get; set; }
        public string Category { get; set; }
        public bool SetMoreReplies { get; set; }
        /// <summary>
        /// A plain DateTime, not the nullable DateTimeOffset used in GetMessageResponse, so an
        /// unset value reads as DateTime.MinValue rather than null and carries no offset.
        /// </summary>
        public DateTime MeetTime { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool Host { get; set; }
        public string Url { get; set; }
        public string ThumbUrl { get; set; }
        public bool Active { get; set; }
        public bool ImagesUnlocked { get; set; }
        public List<User> Users { get; set; }        
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        public string CompareGUID { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        /// <summary>
        /// Radius is a double here, a long in GetMessageResponse and an int in InboxAdMessages.
        /// Copying it across needs a cast that drops the fraction, so 2.7 cast to int becomes 2.
        /// </summary>
        public double Radius { get; set; }
        /// <summary>
        /// Stored as an int rather than a bool, and this code gives no meaning to particular
        /// values. Unlike Message.IsOnline, it raises no change call.
        /// </summary>
        public int IsOnline { get; set; }
    }
    public class User
    {
        public string EncUserGuid { get; set; }
        /// <summary>
        /// Both history dates are kept as strings, so comparing or sorting them works on text
        /// unless they are parsed first.
        /// </summary>
        public string UserDeleteHistoryDate { get; set; }
        public string UserPermDeleteHistoryDate { get; set; }
        public string DeleteRelatedAdID { get; set; }        
        public bool UserBlocked { get; set; }
        public List<Message> Messages { get; set; }        
    }
    /// <summary>
    /// Carries both a string UserDeleteHistoryDate and a typed DeleteHistoryDate, and nothing here
    /// keeps the two in step; setting one leaves the other unchanged.
    /// </summary>
    public class TrashUser
    {
        public string EncUserGuid { get; set; }
        public string UserDeleteHistoryDate { get; set; }
        public string DeleteRelatedAdID { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Headline { get; set; }
        public string AdImage { get; set; }
        public string ThumbUrl { get; set; }
        public List<Message> Messages { get; set; }       
        public DateTime DeleteHistoryDate { get; set; }
    }
    /// <summary>
    /// Only the properties with explicit backing fields call OnPropertyChanged. Body, Url,
    /// ImageCnt, EntryDate and the other auto-properties change silently.
    /// </summary>
    public class Message : PropertyBase
    {
        public string EncMessageGuid { get; set; }
        public bool OwnerMessage { get; set; }
        public string Url { get; set; }
        public string Url2 { get; set; }
        public string ThumbUrl { get; set; }
        public int ImageCnt { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        /// <summary>
        /// Starts as an empty string, so FirstMessageID reads "" until set. The other string
        /// backing fields, such as _encThreadGUID, start as null.
        /// </summary>
        private string _FirstMessageID = "";
        public string FirstMessageID
        {
            get
            {
                return _FirstMessageID;
            }
            set
            {
                _FirstMessageID = value;
                // Called on every assignment, even when the new value equals the old one, because
                // no comparison comes first. The same pattern holds in each notifying setter
                // below.
                OnPropertyChanged("FirstMessageID");
            }
        }
        /// <summary>
        /// A plain auto-property, so a listener relying on OnPropertyChanged sees no change when
        /// Body is reassigned.
        /// </summary>
        public string Body { get; set; }
        private bool _WasRead;
        public bool WasRead
        {
            get { return _WasRead; }
            set
            {
                _WasRead = value;
                OnPropertyChanged("WasRead");
            }
        }
        private DateTime _LastMessageDate;
        public DateTime LastMessageDate
        {
            get { return _LastMessageDate; }
            set
            {
                _LastMessageDate = value;
                OnPropertyChanged("LastMessageDate");
            }
        }
        private bool _LocationMessage;
        public bool LocationMessage
        {
            get { return _LocationMessage; }
            set
            {
                _LocationMessage = value;
                OnPropertyChanged("LocationMessage");
            }
        }
        private bool _UnlockGrantedMessage;
        public bool UnlockGrantedMessage
        {
            get { return _UnlockGrantedMessage; }
            set
            {
                _UnlockGrantedMessage = value;
                OnPropertyChanged("UnlockGrantedMessage");
            }
        }
        private bool _UnlockRequestMessage;
        public bool UnlockRequestMessage
        {
            get { return _UnlockRequestMessage; }
            set
            {
                _UnlockRequestMessage = value;
                OnPropertyChanged("UnlockRequestMessage");
            }
        }
        private int _ThreadImage;
        /// <summary>
        /// These two sit between the ThreadImage backing field and its property, but they are
        /// ordinary auto-properties with no change call.
        /// </summary>
        public string encOwnerMessageGUID { get; set; }
        public int MessageType { get; set; }
        public int ThreadImage
        {
            get { return _ThreadImage; }
            set
            {
                _ThreadImage = value;
                OnPropertyChanged("ThreadImage");
            }
        }
        public DateTime EntryDate { get; set; }

        private int _RSVPImageCnt;
        public int RSVPImageCnt
        {
            get { return _RSVPImageCnt; }
            set
            {
                _RSVPImageCnt = value;
                OnPropertyChanged("RSVPImageCnt");
            }
        }
        private string _encThreadGUID;
        public string encThreadGUID
        {
            get { return _encThreadGUID; }
            set
            {
                _encThreadGUID = value;
                OnPropertyChanged("encThreadGUID");
            }
        }
        /// <summary>
        /// Unlike the int IsOnline on Advert, this setter reports each assignment through
        /// OnPropertyChanged.
        /// </summary>
        private int isOnline;
        public int IsOnline
        {
            get { return isOnline; }
            set
            {
                isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }
        private bool _active;
        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                OnPropertyChanged("Active");
            }
        }
    }
    /// <summary>
    /// Mixes data taken from adverts and messages with ready-made display values: colors as
    /// strings, a layout margin, visibility flags and image sources. Only IsHidden, IsOwner, the
    /// picture sources, Description, ReplyCount and ReadMailImage raise change calls.
    /// </summary>
    public class InboxAdMessages : PropertyBase
    {
        public string Name { get; set; }
        public DateTime MeetTime { get; set; }
        public bool Host { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public int Radius { get; set; }
        public string Headline { get; set; }
        public string Zip { get; set; }
        public string AdCategory { get; set; }
        /// <summary>
        /// Colors are held as raw strings, and this class never parses or checks them.
        /// </summary>
        public string HeadlineTextColor { get; set; }
        public string HostTravelImage { get; set; }
        public string AdImage { get; set; }
        public string AdBigImage { get; set; }
        public string ReplyImage { get; set; }
        /// <summary>
        /// ImageLocked and PhotoCount are strings, not bool and int, so they keep whatever text was
        /// assigned.
        /// </summary>
        public string ImageLocked { get; set; }
        public string PhotoCount { get; set; }
        public string M4MBadge { get; set; }
        public string AdID { get; set; }
        public bool HeadlineVisible { get; set; }
        public bool ShowReplyImage { get; set; }
        public bool ShowUI { get; set; }
        public bool ShowMoreReplies { get; set; }
        public bool IsAd { get; set; }
        public bool IsUser { get; set; }
        public string ExtraReplyCount { get; set; }
        public string MoreReplyText { get; set; }
        public string UserID { get; set; }
        public int MaxLines { get; set; }
        public DateTime EditedDate { get; set; }
        public DateTime LastMessageDate { get; set; }
        public string CompareGUID { get; set; }
        public string BackgroundColor { get; set; }
        /// <summary>
        /// The only member typed from Xamarin.Forms, which ties this model class to that library's
        /// assembly.
        /// </summary>
        public Xamarin.Forms.Thickness SpecialMargin { get; set; }
        public string OUGUID { get; set; }
        public string FGUID { get; set; }

        private bool _IsHidden;
        public bool IsHidden
        {
            get
            {
                return _IsHidden;
            }
            set
            {
                _IsHidden = value;
                OnPropertyChanged("IsHidden");
            }
        }
        public string MImageURL { get; set; }
        public string MBigImageURL { get; set; }
        public string MessageID { get; set; }
        public string NoReplyYetText { get; set; }
        /// <summary>
        /// WasAReply and the other plain bools here do not notify, so flipping them after binding
        /// is not reported.
        /// </summary>
        public bool WasAReply { get; set; }
        private bool _IsOwner;
        public bool IsOwner
        {
            get
            {
                return _IsOwner;
            }
            set
            {
                _IsOwner = value;
                OnPropertyChanged("IsOwner");
            }
        }
        public string LocationMessage { get; set; }
        private string _PicUnlockRequestSource;
        public string PicUnlockRequestSource
        {
            get
            {
                return _PicUnlockRequestSource;
            }
            set
            {
                _PicUnlockRequestSource = value;
                OnPropertyChanged("PicUnlockRequestSource");
            }
        }
        public bool LocationMessageIsVisible { get; set; }
        public bool PicUnlockReqVis { get; set; }
        private string _LocationPicSource;
        public string LocationPicSource
        {
            get
            {
                return _LocationPicSource;
            }
            set
            {
                _LocationPicSource = value;
                OnPropertyChanged("LocationPicSource");
            }
        }
        private string _DescriptionPicUnlock;
        public string DescriptionPicUnlock
        {
            get
            {
                return _DescriptionPicUnlock;
            }
            set
            {
                _DescriptionPicUnlock = value;
                OnPropertyChanged("DescriptionPicUnlock");
            }
        }
        public bool ExtraRepliesBeingShow { get; set; }
        public string BlockDeleteMessageInfo { get; set; }
        public string UserPermDelHistDate { get; set; }
        private string _Description;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
        /// <summary>
        /// ReplyCount is independent of the string ExtraReplyCount and MoreReplyText. Setting it
        /// updates neither of them.
        /// </summary>
        private int _ReplyCount;
        public int ReplyCount
        {
            get
            {
                return _ReplyCount;
            }
            set
            {
                _ReplyCount = value;
                OnPropertyChanged("ReplyCount");
            }
        }
        public string ThumbUrl { get; set; }
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        private string _ReadMailImage;
        public string ReadMailImage
        {
            get
            {
                return _ReadMailImage;
            }
            set
            {
                _ReadMailImage = value;
                OnPropertyChanged("ReadMailImage");
            }
        }
        public string Status { get; set; }
        public string AdImage2 { get; set; }
    }
    /// <summary>
    /// A plain carrier with no PropertyBase base, so none of its setters report changes.
    /// </summary>
    public class ToInboxMessage
    {
        public string AdID { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// With internal setters, only code in this assembly can assign OUGUID and FGUID; other
        /// code can only read them.
        /// </summary>
        public string OUGUID { get; internal set; }
        public string FGUID { get; internal set; }
        public string MImageURL { get; set; }
        public string MBigImageURL { get; set; }
        public bool WasAReply { get; set; }
        public bool RequestUnlockNow { get; set; }
        public string UserAdHeadline { get; set; }
        public string UserPermDelHistDate { get; set; }
        public bool Expired { get; set; }
        public bool Flagged { get; set; }
        public bool IsHidden { get; set; }
        public bool IsRSVP { get; set; }
        /// <summary>
        /// Nothing in this class links decAdID to AdID, so each must be set on its own.
        /// </summary>
        public string decAdID { get; set; }
        /// <summary>
        /// UserGUID and UserGUID2 are separate fields with no rule here about which user each one
        /// holds.
        /// </summary>
        public string UserGUID { get; set; }
        public string UserGUID2 { get; set; }
        public string PushType { get; set; }
    }
}
