/*
 * Builds the placeholder row shown when an ad has no replies: a centred white-and-red message
 * above a grey bottom line, inside a fixed-height grid. Every font size, margin and height is
 * bound to the row's own binding context through one converter. That converter gets a parameter
 * string such as "fontSize=16" and produces the final value.
 */
using System;
using Xamarin.Forms;
using CalraRen.Helper;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        internal object LoadNoRepliesDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The lookup runs inside the factory, so it happens each time a row is created;
                // the result is null when no resource with that key is found.
                IValueConverter scaleHelper = GetScaleHelper();

                var spn_noReplies = new Span
                {
                    Text = "This Ad Has No Replies ",
                    TextColor = Color.White,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                // Both spans use the same "fontSize=16" parameter, so the two coloured parts of
                // the message stay the same size.
                spn_noReplies.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));

                var spn_yet = new Span
                {
                    Text = "Yet",
                    TextColor = Color.Red,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                spn_yet.SetBinding(Span.FontSizeProperty, new Binding(".", converter: scaleHelper, converterParameter: "fontSize=16"));

                var lbl_noReplies = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            spn_noReplies,
                            spn_yet
                        }
                    }
                };
                lbl_noReplies.SetBinding(Xamarin.Forms.View.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=0,0,0,0"));

                var bxv_separator = new BoxView
                {
                    Color = Color.Gray,
                    VerticalOptions = LayoutOptions.End
                };
                bxv_separator.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=1"));
                // Like every other value here, the -2 left inset goes through the converter rather
                // than being set as a fixed Thickness.
                bxv_separator.SetBinding(Xamarin.Forms.View.MarginProperty, new Binding(".", converter: scaleHelper, converterParameter: "thickness=-2,0,0,0"));

                var rgd_viewMsg = new Grid();
                rgd_viewMsg.SetBinding(VisualElement.HeightRequestProperty, new Binding(".", converter: scaleHelper, converterParameter: "height=40"));
                rgd_viewMsg.Children.Add(lbl_noReplies);
                // Both children sit in the grid's single cell; the separator is added last, so it
                // draws over the label, and VerticalOptions.End keeps it at the bottom.
                rgd_viewMsg.Children.Add(bxv_separator);

                return rgd_viewMsg;
            });
        }

        private IValueConverter GetScaleHelper()
        {
            object converter;
            // Page resources are checked before application resources, so a page entry wins; the
            // as cast gives null if the entry is not an IValueConverter.
            if (Resources != null && Resources.TryGetValue("scaleHelper", out converter))
                return converter as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue("scaleHelper", out converter))
                return converter as IValueConverter;
            return null;
        }
    }
}
