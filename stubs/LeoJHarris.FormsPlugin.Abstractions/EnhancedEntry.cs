// Stand-in for LeoJHarris' EnhancedEntry: an Entry with border and padding settings; on Completed it runs KeyBoardAction, or else focuses NextEntry.
using System.Windows.Input;
using Xamarin.Forms;

namespace LeoJHarris.FormsPlugin.Abstractions
{
    public enum ReturnKeyTypes
    {
        Default,
        Go,
        Next,
        Done
    }

    /// <summary>
    /// No code in this stub reads ReturnKeyType or the border, corner and padding values, so the
    /// keyboard's return key and the entry's look stay as the platform draws a plain Entry; in the
    /// plugin, its platform renderers apply these values.
    /// </summary>
    public class EnhancedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EnhancedEntry), Color.Default);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(EnhancedEntry), 0d);

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty LeftPaddingProperty = BindableProperty.Create(nameof(LeftPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty RightPaddingProperty = BindableProperty.Create(nameof(RightPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty TopBottomPaddingProperty = BindableProperty.Create(nameof(TopBottomPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnKeyTypes), typeof(EnhancedEntry), ReturnKeyTypes.Default);

        public static readonly BindableProperty NextEntryProperty = BindableProperty.Create(nameof(NextEntry), typeof(View), typeof(EnhancedEntry));

        public static readonly BindableProperty KeyBoardActionProperty = BindableProperty.Create(nameof(KeyBoardAction), typeof(ICommand), typeof(EnhancedEntry));

        public EnhancedEntry()
        {
            Completed += (sender, e) =>
            {
                if (KeyBoardAction != null)
                {
                    if (KeyBoardAction.CanExecute(null))
                    {
                        KeyBoardAction.Execute(null);
                    }
                }
                else
                {
                    NextEntry?.Focus();
                }
            };
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int LeftPadding
        {
            get => (int)GetValue(LeftPaddingProperty);
            set => SetValue(LeftPaddingProperty, value);
        }

        public int RightPadding
        {
            get => (int)GetValue(RightPaddingProperty);
            set => SetValue(RightPaddingProperty, value);
        }

        public int TopBottomPadding
        {
            get => (int)GetValue(TopBottomPaddingProperty);
            set => SetValue(TopBottomPaddingProperty, value);
        }

        public ReturnKeyTypes ReturnKeyType
        {
            get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        public View NextEntry
        {
            get => (View)GetValue(NextEntryProperty);
            set => SetValue(NextEntryProperty, value);
        }

        public ICommand KeyBoardAction
        {
            get => (ICommand)GetValue(KeyBoardActionProperty);
            set => SetValue(KeyBoardActionProperty, value);
        }
    }
}
