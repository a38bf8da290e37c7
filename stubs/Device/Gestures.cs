// What a finger does on the phone's screen: finds the element by x:Name or text and sends it the tap, typing, choice or swipe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CalraRen.Device
{
    static class Gestures
    {
        // Only the top popup takes touches while one is open; otherwise the innermost page does.
        static List<Shown> Touchable()
        {
            if (Dialogs.Pending.Count > 0)
            {
                throw new InvalidOperationException("a dialog is open: answer it or go back");
            }
            var overlays = AndroidPlatform.OverlayPages().ToList();
            var page = overlays.LastOrDefault() ?? AndroidPlatform.VisibleChain().LastOrDefault() ?? throw new InvalidOperationException("no page is shown");
            return Screen.Walk(page);
        }

        // Of several elements with the same name or text, a finger reaches the one that takes the touch.
        static Shown Find(string target, Func<Shown, bool> prefer = null)
        {
            var shown = Touchable();
            var words = target.Split(' ', 3);
            if (words.Length == 3 && words[0] == "row" && int.TryParse(words[1], out var row))
            {
                shown = shown.Where(s => s.Row == row).ToList();
                target = words[2];
            }
            var matches = shown.Where(s => s.Element.StyleId == target || (s.Element is Picker && string.IsNullOrEmpty(s.Element.StyleId) && s.Element.ClassId == target)).ToList();
            if (matches.Count == 0)
            {
                matches = shown.Where(s => Text(s.Element) == target).ToList();
            }
            if (matches.Count == 0)
            {
                matches = shown.Where(s => string.Equals(Text(s.Element), target, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            if (matches.Count == 0)
            {
                matches = shown.Where(s => s.Element is Label label && label.FormattedText != null && label.FormattedText.Spans.Any(sp => sp.Text?.Trim() == target)).ToList();
            }
            if (matches.Count == 0)
            {
                matches = shown.Where(s => (Screen.Describe(s.Element) ?? "").Contains(" source " + target)).ToList();
            }
            return matches.FirstOrDefault(s => prefer != null && prefer(s)) ?? matches.FirstOrDefault()
                ?? throw new InvalidOperationException("nothing named or labelled '" + target + "' on screen");
        }

        static bool TakesTaps(Shown shown)
        {
            for (Element element = shown.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is Button || element is ImageButton || element is CheckBox || element is Switch || element is RadioButton || (element is Cell && shown.List != null)
                    || (element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                {
                    return true;
                }
            }
            return shown.Element is Label label && label.FormattedText != null && label.FormattedText.Spans.Any(s => s.GestureRecognizers.Count > 0);
        }

        static string Text(Element element)
        {
            switch (element)
            {
                case Button button:
                    return button.Text;
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Entry entry:
                    return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case Editor editor:
                    return string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                case SearchBar search:
                    return string.IsNullOrEmpty(search.Text) ? search.Placeholder : search.Text;
                case TextCell cell:
                    return cell.Text;
                case RadioButton radio:
                    return radio.Content?.ToString();
                case Picker picker:
                    return picker.Title;
                default:
                    return element.GetType().GetProperty("Text", typeof(string))?.GetValue(element) as string;
            }
        }

        public static void Tap(string target)
        {
            if (target.StartsWith("row ", StringComparison.Ordinal) && int.TryParse(target.Substring(4), out var row))
            {
                var touchable = Touchable();
                var rowShown = touchable.Where(s => s.Row == row && s.Cell == s.Element).FirstOrDefault();
                if (rowShown != null)
                {
                    rowShown.List.NotifyRowTapped(row, rowShown.Cell);
                    return;
                }
                var sfList = touchable.Select(s => s.Element).OfType<SfListView>().FirstOrDefault(l => row >= 0 && row < l.Items.Count) ?? throw new InvalidOperationException("no row " + row);
                sfList.TapItem(row);
                return;
            }
            var toolbarItem = AndroidPlatform.VisibleChain().SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == target);
            if (toolbarItem != null && Dialogs.Pending.Count == 0 && !AndroidPlatform.OverlayPages().Any())
            {
                ((IMenuItemController)toolbarItem).Activate();
                return;
            }
            var shown = Find(target, TakesTaps);
            if (shown.Element is Label spanned && spanned.FormattedText != null)
            {
                var span = spanned.FormattedText.Spans.FirstOrDefault(s => s.Text?.Trim() == target && s.GestureRecognizers.Count > 0);
                if (span != null)
                {
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(spanned);
                    }
                    return;
                }
            }
            for (Element element = shown.Element; element != null && !(element is Page); element = element.Parent)
            {
                // A disabled element, or one inside a disabled parent, makes the tap an error
                // here. On an Android device, a tap on a disabled view does nothing and raises no
                // error.
                if (element is VisualElement visual && !visual.IsEnabled)
                {
                    throw new InvalidOperationException(shown.Element.GetType().Name + " is disabled");
                }
                switch (element)
                {
                    case Button button:
                        button.SendClicked();
                        return;
                    case ImageButton imageButton:
                        imageButton.SendClicked();
                        return;
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        return;
                    case Cell cell when shown.List != null:
                        shown.List.NotifyRowTapped(shown.Row, cell);
                        return;
                }
                if (element is Xamarin.Forms.View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
                    if (taps.Count > 0)
                    {
                        foreach (var tap in taps)
                        {
                            tap.SendTapped(view);
                        }
                        return;
                    }
                    if (view.Parent is SfListView list)
                    {
                        list.TapItem(IndexIn(list, view));
                        return;
                    }
                }
            }
            throw new InvalidOperationException("'" + target + "' does not take taps");
        }

        public static void Type(string target, string text)
        {
            var element = Find(target).Element;
            switch (element)
            {
                case Entry entry when entry.IsEnabled && !entry.IsReadOnly:
                    entry.Text = entry.MaxLength >= 0 && text.Length > entry.MaxLength ? text.Substring(0, entry.MaxLength) : text;
                    return;
                // Editor text is set in full here, and so is SearchBar text below, with no cut at
                // MaxLength. Xamarin.Forms on Android holds typed text to MaxLength for Editor and
                // SearchBar, as it does for Entry.
                case Editor editor when editor.IsEnabled && !editor.IsReadOnly:
                    editor.Text = text;
                    return;
                case SearchBar search when search.IsEnabled:
                    search.Text = text;
                    // Typing into a SearchBar here also presses its search button, which raises
                    // SearchButtonPressed. On a device, typing alone does not submit the search.
                    search.OnSearchButtonPressed();
                    return;
            }
            throw new InvalidOperationException("'" + target + "' does not take typing");
        }

        public static void Pick(string target, string value)
        {
            var element = Find(target).Element;
            switch (element)
            {
                case Picker picker:
                    var index = picker.Items.IndexOf(value);
                    if (index < 0)
                    {
                        throw new InvalidOperationException("'" + target + "' has no item '" + value + "'");
                    }
                    picker.SelectedIndex = index;
                    return;
                case DatePicker date:
                    var day = DateTime.Parse(value, CultureInfo.InvariantCulture);
                    date.Date = day < date.MinimumDate ? date.MinimumDate : day > date.MaximumDate ? date.MaximumDate : day;
                    return;
                case XamForms.Controls.Calendar calendar:
                    calendar.SelectedDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
                    return;
                case TimePicker time:
                    time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                    return;
                case Slider slider:
                    slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    return;
                case Stepper stepper:
                    stepper.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    return;
            }
            throw new InvalidOperationException("'" + target + "' is not a picker");
        }

        public static void Swipe(string target, string way)
        {
            SwipeDirection direction;
            if (!Enum.TryParse(way, true, out direction))
            {
                throw new ArgumentException("swipe left, right, up or down");
            }
            var shown = Find(target);
            for (Element element = shown.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is Xamarin.Forms.View view)
                {
                    var swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(direction)).ToList();
                    if (swipes.Count > 0)
                    {
                        foreach (var swipe in swipes)
                        {
                            swipe.SendSwiped(view, direction);
                        }
                        return;
                    }
                    if (direction == SwipeDirection.Down && view is Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pull)
                    {
                        pull.Pull();
                        return;
                    }
                    if (view.Parent is SfListView list)
                    {
                        if (!list.SwipeItem(IndexIn(list, view), direction))
                        {
                            throw new InvalidOperationException("the row does not swipe " + way);
                        }
                        return;
                    }
                }
            }
            throw new InvalidOperationException("'" + target + "' does not swipe " + way);
        }

        static int IndexIn(SfListView list, Xamarin.Forms.View row)
        {
            var items = list.Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (Equals(items[i], row.BindingContext))
                {
                    return i;
                }
            }
            throw new InvalidOperationException("the row is not in the list");
        }

        public static void MoveCamera(double latitude, double longitude, float zoom)
        {
            var map = Touchable().Select(s => s.Element).OfType<VisualElement>().Select(AndroidPlatform.GetRenderer).OfType<Xamarin.Forms.Maps.Android.MapRenderer>().FirstOrDefault(r => r.Map != null)
                ?? throw new InvalidOperationException("no map is shown");
            map.Map.MoveCamera(Android.Gms.Maps.CameraUpdateFactory.NewLatLngZoom(new Android.Gms.Maps.Model.LatLng(latitude, longitude), zoom));
        }
    }
}
