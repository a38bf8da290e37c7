namespace CalraRen
{
    /// <summary>
    /// Edits the user's ad with the given id.
    /// </summary>
    public class Edit_AdCreation : AdCreation
    {
        public Edit_AdCreation(string adID) : base(adID)
        {
        }
    }
}
