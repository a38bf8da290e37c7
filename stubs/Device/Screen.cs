// The phone's screen read as text: the shown page, its open popup, pending dialogs and toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Gms.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace CalraRen.Device
{
    // An element on screen; Row is set for the content of a list row.
    public sealed class Shown
    {
        public Element Element;
        public int Depth;
        public ListView List;
        public Cell Cell;
        public int Row = -1;
    }

    public static class Screen
    {
        public static string Render(Android.App.Activity activity)
        {
            var sb = new StringBuilder();
            if (activity == null || activity.IsFinishing)
            {
                return "(the app is closed)";
            }
            var chain = AndroidPlatform.VisibleChain();
            var overlays = AndroidPlatform.OverlayPages().ToList();
            var pages = chain.Where(p => !overlays.Contains(p)).ToList();
            var page = pages.LastOrDefault();
            if (page == null)
            {
                sb.AppendLine("(no page)");
            }
            else
            {
                sb.AppendLine("page " + page.GetType().Name + Quote(page.Title));
                var toolbar = pages.SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled).Select(t => "[" + t.Text + "]").ToList();
                if (toolbar.Count > 0)
                {
                    sb.AppendLine("  toolbar " + string.Join(" ", toolbar));
                }
                Write(sb, page);
            }
            foreach (var overlay in overlays)
            {
                sb.AppendLine("popup " + overlay.GetType().Name + Quote(overlay.Title));
                Write(sb, overlay);
            }
            foreach (var dialog in Dialogs.Pending)
            {
                sb.AppendLine(dialog.Kind + Quote(dialog.Title) + Quote(dialog.Message) + (dialog.Kind == "prompt" ? " text" + Quote(dialog.Text ?? "") : "") + " " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            foreach (var toast in Android.Widget.Toast.TakeVisible())
            {
                sb.AppendLine("toast" + Quote(toast.Text));
            }
            return sb.ToString().TrimEnd();
        }

        static void Write(StringBuilder sb, Page page)
        {
            foreach (var shown in Walk(page))
            {
                var text = Describe(shown.Element);
                if (text != null)
                {
                    sb.Append(' ', 2 + 2 * shown.Depth).AppendLine(((shown.Row >= 0 && shown.Cell == shown.Element ? "row " + shown.Row + ": " : "") + text).TrimEnd());
                }
            }
        }

        // Every visible element under a page, in reading order; list rows are built from their templates.
        public static List<Shown> Walk(Page page)
        {
            var result = new List<Shown>();
            foreach (var child in Children(page))
            {
                Walk(child, 0, null, null, -1, result);
            }
            return result;
        }

        static void Walk(Element element, int depth, ListView list, Cell cell, int row, List<Shown> result)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var shown = new Shown { Element = element, Depth = depth, List = list, Cell = cell, Row = row };
            result.Add(shown);
            var childDepth = Describe(element) != null ? depth + 1 : depth;
            if (element is ListView listView)
            {
                var cells = listView.TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    var rowCell = cells[i];
                    var rowShown = new Shown { Element = rowCell, Depth = childDepth, List = listView, Cell = rowCell, Row = i };
                    result.Add(rowShown);
                    if (rowCell is ViewCell viewCell && viewCell.View != null)
                    {
                        Walk(viewCell.View, childDepth + 1, listView, rowCell, i, result);
                    }
                }
                return;
            }
            foreach (var child in Children(element))
            {
                Walk(child, childDepth, list, cell, row, result);
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            return ((IElementController)element).LogicalChildren.ToList();
        }

        // One line for what a person sees of an element, or null for plain layout.
        public static string Describe(Element element)
        {
            var name = string.IsNullOrEmpty(element.StyleId) ? "" : " #" + element.StyleId;
            var type = element.GetType().Name;
            switch (element)
            {
                case Label label:
                    return type + name + Quote(LabelText(label)) + (Tappable(label) || (label.FormattedText?.Spans.Any(s => s.GestureRecognizers.Count > 0) ?? false) ? " (tap)" : "");
                case Entry entry:
                    return type + name + Quote(entry.IsPassword ? new string('•', (entry.Text ?? "").Length) : entry.Text ?? "") + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " placeholder" + Quote(entry.Placeholder)) + (entry.IsEnabled ? "" : " (disabled)");
                case Editor editor:
                    return type + name + Quote(editor.Text ?? "") + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " placeholder" + Quote(editor.Placeholder));
                case SearchBar search:
                    return type + name + Quote(search.Text ?? "") + (string.IsNullOrEmpty(search.Placeholder) ? "" : " placeholder" + Quote(search.Placeholder));
                case Button button:
                    return type + name + Quote(button.Text) + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton imageButton:
                    return type + name + " source " + Source(imageButton.Source);
                case Image image:
                    return type + name + " source " + Source(image.Source) + (Tappable(image) ? " (tap)" : "");
                case Switch toggle:
                    return type + name + (toggle.IsToggled ? " on" : " off");
                case CheckBox check:
                    return type + name + (check.IsChecked ? " checked" : " unchecked");
                case RadioButton radio:
                    return type + name + Quote(radio.Content?.ToString()) + (radio.IsChecked ? " checked" : " unchecked");
                case Picker picker:
                    name = string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(picker.ClassId) ? " #" + picker.ClassId : name;
                    return type + name + Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + (string.IsNullOrEmpty(picker.Title) ? "" : " title" + Quote(picker.Title)) + " [" + string.Join("|", picker.Items.Take(12)) + (picker.Items.Count > 12 ? "|…" : "") + "]";
                case DatePicker date:
                    return type + name + Quote(date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format, CultureInfo.InvariantCulture));
                case TimePicker time:
                    return type + name + Quote(DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format, CultureInfo.InvariantCulture));
                case Slider slider:
                    return type + name + " " + slider.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper stepper:
                    return type + name + " " + stepper.Value.ToString(CultureInfo.InvariantCulture);
                case ActivityIndicator busy:
                    return busy.IsRunning ? type + name + " running" : null;
                case ProgressBar progress:
                    return type + name + " " + progress.Progress.ToString(CultureInfo.InvariantCulture);
                case WebView web:
                    return type + name + " " + (web.Source as UrlWebViewSource)?.Url;
                case Map map:
                    return type + name + MapText(map);
                case ListView list:
                    return type + name + " rows " + list.TemplatedItems.Count;
                case TextCell textCell:
                    return type + Quote(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? "" : Quote(textCell.Detail));
                case ViewCell _:
                    return "";
            }
            var text = element.GetType().GetProperty("Text", typeof(string))?.GetValue(element) as string;
            var source = element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource;
            if (source != null)
            {
                return type + name + " source " + Source(source) + (Tappable(element) ? " (tap)" : "");
            }
            if (text != null || (element is Xamarin.Forms.View view && Tappable(view)) || (name != "" && !(element is Layout)))
            {
                return type + name + (text != null ? Quote(text) : "") + (Tappable(element) ? " (tap)" : "");
            }
            return name != "" && Tappable(element) ? type + name + " (tap)" : null;
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }
            return label.Text ?? "";
        }

        public static bool Tappable(Element element)
        {
            return element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return "(none)";
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource _:
                    return "(stream)";
                default:
                    return source.ToString();
            }
        }

        static string MapText(Map map)
        {
            var sb = new StringBuilder();
            var native = (AndroidPlatform.GetRenderer(map) as Xamarin.Forms.Maps.Android.MapRenderer)?.Map;
            if (native != null)
            {
                var camera = native.CameraPosition;
                sb.Append(" camera " + F(camera.Target.Latitude) + "," + F(camera.Target.Longitude) + " zoom " + F(camera.Zoom));
                foreach (var marker in native.Markers)
                {
                    sb.Append("; marker" + Quote(marker.Title) + " at " + F(marker.Position.Latitude) + "," + F(marker.Position.Longitude) + (marker.Icon != null ? " icon " + marker.Icon.Name : ""));
                }
                foreach (var circle in native.Circles)
                {
                    sb.Append("; circle at " + F(circle.Center.Latitude) + "," + F(circle.Center.Longitude) + " radius " + F(circle.Radius) + " m");
                }
            }
            else
            {
                foreach (var pin in map.Pins)
                {
                    sb.Append("; pin" + Quote(pin.Label) + " at " + F(pin.Position.Latitude) + "," + F(pin.Position.Longitude));
                }
            }
            return sb.ToString();
        }

        static string F(double value) => value.ToString("0.#####", CultureInfo.InvariantCulture);

        static string Quote(string text) => text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\"";
    }
}
