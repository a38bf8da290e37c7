namespace CalraRen.Models
{
    /// <summary>
    /// The kind of an inbox row, which picks its row template.
    /// </summary>
    public enum InboxClassification
    {
        Advert,
        User,
        NoReply,
        ShowHideReply
    }
}
