using Xamarin.Forms;

namespace CalraRen
{
    /// <summary>
    /// Edits the user's ad with the given id.
    /// </summary>
    public class Edit_AdCreation : ContentPage
    {
        private readonly string adID;

        public Edit_AdCreation(string adID)
        {
            this.adID = adID;
        }
    }
}
