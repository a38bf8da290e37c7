// Stand-in for Xamarin.Forms.Maps' Map: keeps its pins and region; MoveToRegion sets the region and tells the platform renderer, as Forms does.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasScrollEnabledProperty = BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        MapSpan visibleRegion;

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public IList<Pin> Pins => pins;

        public MapSpan LastMoveToRegion { get; private set; }

        public MapSpan VisibleRegion => visibleRegion;

        /// <summary>
        /// Xamarin.Forms throws ArgumentNullException on a null span and leaves VisibleRegion to
        /// the platform renderer; this stub stores and sends a null span and sets VisibleRegion at
        /// once.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan;
            SetVisibleRegion(mapSpan);
            MessagingCenter.Send(this, "MapMoveToRegion", mapSpan);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetVisibleRegion(MapSpan value)
        {
            if (visibleRegion == value)
            {
                return;
            }
            OnPropertyChanging(nameof(VisibleRegion));
            visibleRegion = value;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
