using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    /// <summary>
    /// A font family by name, written {local:Font 'Roboto-Regular'} in XAML.
    /// </summary>
    [ContentProperty("Name")]
    public class FontExtension : IMarkupExtension<string>
    {
        public string Name { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            return Name;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
