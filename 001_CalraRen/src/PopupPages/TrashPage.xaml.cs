/*
 * A popup page built from compiled XAML, which can be bound to a user inbox view model.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.Models;

namespace CalraRen.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrashPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Constructors

        public TrashPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls the parameterless constructor first so the XAML controls exist before bindings
        /// resolve against the view model.
        /// </summary>
        public TrashPage(UserInboxVM userInboxVM) : this()
        {
            BindingContext = userInboxVM;
        }

        #endregion
    }
}
