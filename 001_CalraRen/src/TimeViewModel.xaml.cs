/*
 * Plain class exposing one read-write Name string, marked for compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TimeViewModel
    {
        public string Name
        {
            get;
            set;
        }
    }
}
