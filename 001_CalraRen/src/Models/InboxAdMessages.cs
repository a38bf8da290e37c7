using System;
using CalraRen.Helper;

namespace CalraRen.Models
{
    /// <summary>
    /// One inbox row: an ad of the user's (Advert) or a reply thread on an ad (User). The state
    /// that changes while the row is shown (hidden, last message text, read and picture icons)
    /// notifies.
    /// </summary>
    public class InboxAdMessages : PropertyBase
    {
        public InboxClassification Classification { get; set; }
        public AdStatus Status { get; set; }

        public string AdID { get; set; }
        public string Headline { get; set; }
        public string Category { get; set; }
        public bool Host { get; set; }
        public string OwnerID { get; set; }
        public string ReplierID { get; set; }
        public string CompareID { get; set; }
        public string MessageOwnerID { get; set; }
        public string FirstMessageID { get; set; }
        // The trash row picture's ClassId, as the inbox's picture tap reads it: the ad, the other
        // user, and that the ad's picture is shown with its owner's stats.
        public string MessageID => AdID + "," + ReplierID + ",true,true," + OwnerID;
        public string encThreadGUID { get; set; }
        public bool IsOwner { get; set; }

        public string ThumbUrl { get; set; }
        public string BigImageUrl { get; set; }
        public bool ImagesUnlocked { get; set; }
        public string ImagesUnlockedSrc { get; set; }
        public int ImageCount { get; set; }
        public string PhotoCount { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public bool IsExpired { get; set; }
        public bool IsFlagged { get; set; }
        public int IsOnline { get; set; }
        public bool SetMoreReplies { get; set; }
        public DateTime LastMessageDate { get; set; }
        public string LocationIconSrc { get; set; }
        public string ImgLocDescription { get; set; }

        private bool _IsHidden;
        public bool IsHidden
        {
            get { return _IsHidden; }
            set
            {
                _IsHidden = value;
                OnPropertyChanged();
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged();
            }
        }

        private string _MessageIconSrc;
        public string MessageIconSrc
        {
            get { return _MessageIconSrc; }
            set
            {
                _MessageIconSrc = value;
                OnPropertyChanged();
            }
        }

        private string _ImageIconSrc;
        public string ImageIconSrc
        {
            get { return _ImageIconSrc; }
            set
            {
                _ImageIconSrc = value;
                OnPropertyChanged();
            }
        }
    }
}
