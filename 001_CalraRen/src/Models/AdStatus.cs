/*
 * Names the four states an ad can have: active, hidden, expired or flagged.
 */
namespace CalraRen.Models
{
    public enum AdStatus
    {
        Active,
        Hidden,
        Expired,
        Flagged
    }
}
