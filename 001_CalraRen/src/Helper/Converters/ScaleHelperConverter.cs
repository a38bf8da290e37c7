using CalraRen.Helper.ScaleHelper;

namespace CalraRen.Helper.Converters
{
    /// <summary>
    /// The name UserInboxMessage.xaml gives the scaling converter that App.xaml declares as ScaleXAML.
    /// </summary>
    public class ScaleHelperConverter : ScaleXAML
    {
    }
}
