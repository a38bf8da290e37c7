namespace CalraRen.Helper.Converters
{
    /// <summary>
    /// The name UserInboxMessage.xaml gives the online-dot converter.
    /// </summary>
    public class Int32ToColorConverter : ValueToColorConverter
    {
    }
}
