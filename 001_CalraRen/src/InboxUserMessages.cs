/*
 * Carries the display data for one conversation bubble. Most properties raise no change
 * notification, so their values reach the screen only if they are set before the bubble is bound.
 * The two properties that can change on a bubble already shown notify through PropertyBase. Layout
 * choices such as column widths, margins and alignment are stored per item, so the list template
 * binds them directly instead of computing them.
 */
using Xamarin.Forms;
using CalraRen.Helper;

namespace CalraRen
{
    /// <summary>
    /// One bubble of a conversation: a message, or the ad the conversation is about (IsAd). The
    /// day header and the list's flip rotation change after the bubble is shown, so they notify.
    /// </summary>
    public class InboxUserMessages : PropertyBase
    {
        public string UniqueID { get; set; }
        public string MessageID { get; set; }
        public string AdID { get; set; }
        public bool IsAd { get; set; }

        public string Description { get; set; }
        public bool HideBody { get; set; }
        public int MaxLines { get; set; }
        public string HeadlineTextColor { get; set; }
        public bool HeadlineVisible { get; set; }
        public string BackgroundColor { get; set; }
        public Thickness SpecialMargin { get; set; }
        public bool ShowUI { get; set; }
        public bool ShowDividerLine { get; set; }

        public string AdImage { get; set; }
        public string BigAdImage { get; set; }
        public string AdImageCol { get; set; }
        public GridLength AdImageColWidth { get; set; }
        public LayoutOptions AdImageHorizontalOptions { get; set; }
        public string BodyCol { get; set; }
        public GridLength BodyColWidth { get; set; }
        public string ReplyImage { get; set; }
        public bool ShowReplyImage { get; set; }
        public GridLength ReplyMsgColWidth { get; set; }
        public bool ShowImageLocked { get; set; }

        public string UnlockRequestOwner { get; set; }
        public bool UnLockLabelIsVisible { get; set; }
        public string UnlockLabelText { get; set; }
        public bool IsPicMsg { get; set; }
        public string PicMsgURL { get; set; }
        public string PicMsgClassID { get; set; }

        public string MsgDate { get; set; }
        public LayoutOptions DateStampLeft { get; set; }
        public string DateTodayText { get; set; }

        /// <summary>
        /// These flags are plain setters, so changing one on a displayed item does not refresh the
        /// bubble.
        /// </summary>
        public int IsOnline { get; set; }
        public bool Expired { get; set; }
        public bool IsHidden { get; set; }
        public bool Flagged { get; set; }

        private bool _ShowTodayDateHeader;
        public bool ShowTodayDateHeader
        {
            get { return _ShowTodayDateHeader; }
            set
            {
                _ShowTodayDateHeader = value;
                // The event fires on every set, even when the value is unchanged, so each
                // assignment makes the bound header re-evaluate.
                OnPropertyChanged();
            }
        }

        private double _AndroidRotation;
        public double AndroidRotation
        {
            get { return _AndroidRotation; }
            set
            {
                // The notification lets a rotation assigned after the item appears take effect on
                // screen.
                _AndroidRotation = value;
                OnPropertyChanged();
            }
        }
    }
}
