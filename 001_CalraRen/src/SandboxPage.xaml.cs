/*
 * Xamarin.Forms page that builds its XAML layout when constructed and goes back to the previous
 * page when tapped.
 */
using System;
using Plugin.Settings;
using Xamarin.Forms;
using XamForms.Controls;

namespace CalraRen
{
    public partial class SandboxPage : ContentPage
    {
        public SandboxPage()
        {
            // Creates the controls declared in the paired XAML file and connects their event
            // handlers.
            InitializeComponent();
        }

        bool isClicked;

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Returns to the page that pushed this one.
            Navigation.PopAsync();
        }
    }
}
