/*
 * Builds in code the view for an inbox header row: a grid holding a centered label whose red and
 * white spans bind to the item's Headline and Description, with a gray line at the grid's bottom.
 * Each height, margin and font size binds to the whole binding context through the injected
 * converter, which gets a "name=value" parameter, so the final sizes come from the converter.
 */
using Plugin.Media;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.Helper.LVDataTemplates;
using static MarcTron.Plugin.Controls.AdSize;
namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        #region Templates
        private sealed class InboxHeaderTemplate
        {
            /// <summary>
            /// Shared by every size, margin and font-size binding that LoadDataTemplate creates.
            /// </summary>
            private readonly IValueConverter scaleHelper;

            internal InboxHeaderTemplate(IValueConverter scaleHelper)
            {
                this.scaleHelper = scaleHelper;
            }

            /// <summary>
            /// Creates new controls on each call; nothing built here is kept or reused between
            /// calls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=40"));

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=0,0,0,0"));

                var formattedText = new FormattedString();

                var headlineSpan = new Span
                {
                    TextColor = Color.Red,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                // Both spans sit in one label with no text added between them, so the headline and
                // description run together.
                headlineSpan.SetBinding(Span.TextProperty, "Headline");
                headlineSpan.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));
                formattedText.Spans.Add(headlineSpan);

                var descriptionSpan = new Span
                {
                    TextColor = Color.White,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                descriptionSpan.SetBinding(Span.TextProperty, "Description");
                descriptionSpan.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));
                formattedText.Spans.Add(descriptionSpan);

                label.FormattedText = formattedText;
                grid.Children.Add(label);

                // Both children share the grid's only cell; End alignment keeps this line at the
                // bottom edge, over the label's area.
                var separator = new BoxView
                {
                    Color = Color.Gray,
                    VerticalOptions = LayoutOptions.End
                };
                separator.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=1"));
                separator.SetBinding(BoxView.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=-2,0,0,0"));
                grid.Children.Add(separator);

                return grid;
            }
        }
        #endregion
    }
}
