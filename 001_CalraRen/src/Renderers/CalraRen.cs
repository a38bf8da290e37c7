/*
 * Declares Xamarin.Forms view subclasses that add no members and have empty constructors, so each
 * behaves like its base control, plus a Map subclass that carries a list of pins and a circle as
 * plain properties.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
namespace CalraRen.Renderers
{
    public class AdBanner : ContentView
    {
        public AdBanner()
        {
        }
    }

    public class BoxViewKeyboardHeight : BoxView
    {
        public BoxViewKeyboardHeight()
        {
        }
    }

    public class CustomEntry : Entry
    {
        public CustomEntry()
        { }
    }

    public class CustomListView : ListView
    {
        public CustomListView()
        { }
    }

    public class FormsBlurView : StackLayout
    {
        public FormsBlurView()
        {
        }
    }

    public class SelectableLabel : Editor
    {
        public SelectableLabel()
        {
        }
    }
}

namespace CalraRen
{
    public class CustomMapUnMove : Map
    {
        /// <summary>
        /// The constructor sets neither this nor Circle, so both stay null until a caller assigns
        /// them.
        /// </summary>
        public List<CustomPinUnMove> CustomPins { get; set; }
        public CustomCircleStatic Circle { get; set; }
        public CustomMapUnMove()
        { }
    }
}
