// Stand-in for Syncfusion's SfListView: builds one row a item from ItemTemplate, keeps the selection, and raises tap and swipe events when TapItem/SwipeItem are called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum ListViewCachingStrategy
    {
        CreateNewTemplate,
        RecycleTemplate
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class ItemLoadingEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class SwipeStartedEventArgs : CancelEventArgs
    {
        public object ItemData { get; internal set; }

        public int ItemIndex { get; internal set; }

        public SwipeDirection SwipeDirection { get; internal set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }

        public int ItemIndex { get; internal set; }

        public SwipeDirection SwipeDirection { get; internal set; }
    }

    public class SfListView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).BuildRows());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public static readonly BindableProperty LeftSwipeTemplateProperty = BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView));

        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView));

        readonly List<object> items = new List<object>();
        readonly List<View> rows = new List<View>();
        INotifyCollectionChanged observed;
        View swipeView;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public DataTemplate LeftSwipeTemplate
        {
            get => (DataTemplate)GetValue(LeftSwipeTemplateProperty);
            set => SetValue(LeftSwipeTemplateProperty, value);
        }

        public DataTemplate RightSwipeTemplate
        {
            get => (DataTemplate)GetValue(RightSwipeTemplateProperty);
            set => SetValue(RightSwipeTemplateProperty, value);
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// These are plain properties here, while Syncfusion's SfListView exposes them as bindable
        /// properties, so a binding cannot target them. SelectionBackgroundColor and
        /// ListViewCachingStrategy are stored but never read, so every row is always created anew.
        /// </summary>
        public Color SelectionBackgroundColor { get; set; }

        public bool AllowSwiping { get; set; }

        public double ItemSize { get; set; } = 48;

        public AutoFitMode AutoFitMode { get; set; }

        public ListViewCachingStrategy ListViewCachingStrategy { get; set; }

        public IReadOnlyList<object> Items => items.ToList();

        public int SwipedIndex { get; private set; } = -1;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;

        public event EventHandler<ItemLoadingEventArgs> ItemLoading;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public void RefreshView()
        {
            BuildRows();
        }

        public void TapItem(int index)
        {
            var item = items[index];
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
            SelectedItems.Clear();
            SelectedItems.Add(item);
            SelectedItem = item;
        }

        public bool SwipeItem(int index, SwipeDirection direction)
        {
            ResetSwipe();
            var item = items[index];
            var template = direction == SwipeDirection.Right ? LeftSwipeTemplate : direction == SwipeDirection.Left ? RightSwipeTemplate : null;
            if (!AllowSwiping || template == null)
            {
                return false;
            }
            var started = new SwipeStartedEventArgs { ItemData = item, ItemIndex = index, SwipeDirection = direction };
            SwipeStarted?.Invoke(this, started);
            if (started.Cancel)
            {
                return false;
            }
            swipeView = Create(template, item);
            SwipedIndex = index;
            // The swipe view is added as an extra child after the swiped row, so layout gives it
            // its own slot below that item and the list grows taller. Syncfusion instead reveals
            // the swipe template beside the item within the same row.
            Children.Insert(Children.IndexOf(rows[index]) + 1, swipeView);
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item, ItemIndex = index, SwipeDirection = direction });
            return true;
        }

        public void ResetSwipe()
        {
            if (swipeView != null)
            {
                Children.Remove(swipeView);
                swipeView = null;
                SwipedIndex = -1;
            }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (list.observed != null)
            {
                list.observed.CollectionChanged -= list.OnCollectionChanged;
            }
            list.observed = newValue as INotifyCollectionChanged;
            if (list.observed != null)
            {
                list.observed.CollectionChanged += list.OnCollectionChanged;
            }
            list.BuildRows();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        /// <summary>
        /// Any change to the source, its collection or the template rebuilds every row at once.
        /// ItemLoading and ItemAppearing are raised here for every item whether or not it would be
        /// on screen, unlike Syncfusion's list, which virtualizes rows and raises ItemAppearing as
        /// they come into view.
        /// </summary>
        void BuildRows()
        {
            ResetSwipe();
            Children.Clear();
            rows.Clear();
            items.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            items.AddRange(ItemsSource.Cast<object>());
            foreach (var item in items)
            {
                ItemLoading?.Invoke(this, new ItemLoadingEventArgs { ItemData = item });
                var row = ItemTemplate == null ? new Label { Text = item?.ToString() } : Create(ItemTemplate, item);
                rows.Add(row);
                Children.Add(row);
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs { ItemData = item });
            }
        }

        View Create(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            var content = template.CreateContent();
            var view = content is ViewCell cell ? cell.View : (View)content;
            view.BindingContext = item;
            return view;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double height = 0;
            foreach (var child in Children)
            {
                height += RowHeight(child, widthConstraint);
            }
            return new SizeRequest(new Size(widthConstraint, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
            {
                var rowHeight = RowHeight(child, width);
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, rowHeight));
                y += rowHeight;
            }
        }

        double RowHeight(View child, double width)
        {
            if (AutoFitMode == AutoFitMode.None && ItemSize > 0)
            {
                return ItemSize;
            }
            return child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
        }
    }
}
