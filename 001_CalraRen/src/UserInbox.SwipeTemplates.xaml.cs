/*
 * Builds two row templates for the inbox list, each a grid holding a block icon and a trash icon.
 * Each icon's tap goes to BlockUser_Tapped or DeleteMessagesUserImageTapped, which live elsewhere
 * in this partial class. Every icon carries the row item's AdID as its recognizer's
 * CommandParameter and the item's ReplierID as the image's ClassId. The two templates differ in
 * which column each icon sits in.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Models;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        /// <summary>
        /// Left template: block icon in column 0, trash icon in column 1. The two star columns
        /// split the width evenly, so a 360-wide row gives each icon 180. The grid has a dark
        /// reddish background.
        /// </summary>
        private DataTemplate LoadLeftSwipeTemplate()
        {
            // The factory runs each time the template is instantiated, so every row gets its own
            // images and recognizers. Their bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var blockTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                blockTap.Tapped += BlockUser_Tapped;
                // The recognizer, not the image, holds AdID, so the handler's sender gives it AdID
                // through CommandParameter.
                blockTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("AdID"));

                var blockImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    Source = ImageSource.FromFile("inbox_list_block.png"),
                    GestureRecognizers =
                    {
                        blockTap
                    }
                };
                // ClassId carries ReplierID, so the image holds a second item value alongside the
                // recognizer's AdID.
                blockImage.SetBinding(Element.ClassIdProperty, new Binding("ReplierID"));
                Grid.SetRow(blockImage, 0);
                Grid.SetColumn(blockImage, 0);

                var trashTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // The trash icon is bound to the same AdID and ReplierID pair as the block icon,
                // so both handlers see identical item values.
                trashTap.Tapped += DeleteMessagesUserImageTapped;
                trashTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("AdID"));

                var trashImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    Source = ImageSource.FromFile("inbox_list_trash.png"),
                    GestureRecognizers =
                    {
                        trashTap
                    }
                };
                trashImage.SetBinding(Element.ClassIdProperty, new Binding("ReplierID"));
                Grid.SetRow(trashImage, 0);
                Grid.SetColumn(trashImage, 1);

                return new Grid
                {
                    BackgroundColor = Color.FromRgb(46, 32, 32),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                        new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                    },
                    Children =
                    {
                        blockImage,
                        trashImage,
                    }
                };
            });
        }
        /// <summary>
        /// Right template mirrors the left one: the trash icon is in column 0 and the block icon in
        /// column 1. The recognizers and bindings are the same.
        /// </summary>
        private DataTemplate LoadRightSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                var blockTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                blockTap.Tapped += BlockUser_Tapped;
                blockTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("AdID"));

                var blockImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    Source = ImageSource.FromFile("inbox_list_block.png"),
                    GestureRecognizers =
                    {
                        blockTap
                    }
                };
                blockImage.SetBinding(Element.ClassIdProperty, new Binding("ReplierID"));
                Grid.SetRow(blockImage, 0);
                Grid.SetColumn(blockImage, 1);

                var trashTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                trashTap.Tapped += DeleteMessagesUserImageTapped;
                trashTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("AdID"));

                var trashImage = new Image
                {
                    BackgroundColor = Color.Transparent,
                    Source = ImageSource.FromFile("inbox_list_trash.png"),
                    GestureRecognizers =
                    {
                        trashTap
                    }
                };
                trashImage.SetBinding(Element.ClassIdProperty, new Binding("ReplierID"));
                Grid.SetRow(trashImage, 0);
                Grid.SetColumn(trashImage, 0);

                // Unlike the left template, this grid sets only its children, with no column
                // definitions, fill options or background. Column placement then follows Grid's
                // default handling.
                return new Grid
                {
                    Children =
                    {
                        blockImage,
                        trashImage,
                    }
                };
            });
        }
    }
}
