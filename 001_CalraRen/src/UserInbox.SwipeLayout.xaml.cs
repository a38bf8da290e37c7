/*
 * Supplies the TrashUser equality comparer and the swipe-action templates for inbox list rows. The
 * left and right templates come from one builder. It makes a two-column grid that holds a block
 * image and a trash image, and the two templates differ only in the column order and the margin.
 * Each image binds its ClassId to the row's BlockDeleteMessageInfo and sends taps to
 * BlockUserImageTapped or DeleteMessagesUserImageTapped.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Microsoft.AppCenter.Analytics;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPullToRefresh.XForms;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        /// <summary>
        /// Two TrashUser values count as equal when their AdImage and Headline match, so distinct
        /// instances with the same content collapse into one entry in hashed collections.
        /// </summary>
        class TrashComparer : IEqualityComparer<TrashUser>
        {
            public bool Equals(TrashUser x, TrashUser y)
            {
                //Check whether the compared objects reference the same data.
                if (ReferenceEquals(x, y)) return true;

                //Check whether any of the compared objects is null.
                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                    return false;

                //Check whether the ad image and headline are equal.
                return x.AdImage == y.AdImage && x.Headline == y.Headline;
            }

            // If Equals() returns true for a pair of objects
            // then GetHashCode() must return the same value for these objects.

            public int GetHashCode(TrashUser product)
            {
                //Check whether the object is null.
                if (ReferenceEquals(product, null)) return 0;

                // A null AdImage hashes to 0, which agrees with Equals, where == treats two nulls
                // as equal.
                int hashProductName = product.AdImage == null ? 0 : product.AdImage.GetHashCode();

                // A null Headline also hashes to 0, for the same agreement with Equals.
                int hashProductCode = product.Headline == null ? 0 : product.Headline.GetHashCode();

                // XOR gives the same hash when AdImage and Headline swap values, which only adds
                // collisions and never makes unequal items compare equal.
                return hashProductName ^ hashProductCode;
            }
        }


        private DataTemplate CreateLeftSwipeTemplate()
        {
            // Left swipe: the block image goes in column 0 and the trash image in column 1, with a
            // bottom margin of 1.
            return CreateSwipeTemplate(0, 1, new Thickness(0, 0, 0, 1));
        }

        private DataTemplate CreateRightSwipeTemplate()
        {
            // Right swipe: the columns are mirrored, so the trash image is on the left and the
            // block image is on the right, with no margin.
            return CreateSwipeTemplate(1, 0, new Thickness(0));
        }

        private DataTemplate CreateSwipeTemplate(int blockColumn, int trashColumn, Thickness margin)
        {
            // The factory runs for each realized row, so every row gets its own grid, images and
            // tap recognizers.
            return new DataTemplate(() =>
            {
                var grid = new Grid()
                {
                    Margin = margin,
                    BackgroundColor = Color.FromRgb(46, 32, 32),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(grid, 0);
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                // Two equal star columns split the row width in half, one for each icon.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                var blockImage = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = "inbox_list_block.png"
                };
                Grid.SetRow(blockImage, 0);
                Grid.SetColumn(blockImage, blockColumn);
                // ClassId takes the bound item's BlockDeleteMessageInfo, giving each tapped image
                // a per-row value.
                blockImage.SetBinding(Element.ClassIdProperty, "BlockDeleteMessageInfo");
                var blockTap = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                blockTap.Tapped += BlockUserImageTapped;
                blockImage.GestureRecognizers.Add(blockTap);
                grid.Children.Add(blockImage);

                var trashImage = new Image()
                {
                    BackgroundColor = Color.Transparent,
                    Source = "inbox_list_trash.png"
                };
                Grid.SetRow(trashImage, 0);
                Grid.SetColumn(trashImage, trashColumn);
                trashImage.SetBinding(Element.ClassIdProperty, "BlockDeleteMessageInfo");
                var trashTap = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
                trashTap.Tapped += DeleteMessagesUserImageTapped;
                trashImage.GestureRecognizers.Add(trashTap);
                grid.Children.Add(trashImage);

                return grid;
            });
        }
    }
}
