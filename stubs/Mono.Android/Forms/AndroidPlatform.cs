// Stands in for the page and renderer bookkeeping of Xamarin.Forms' Android platform: what is on screen, appearing/disappearing, and the exported renderers made for shown elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public static class AndroidPlatform
    {
        static readonly Dictionary<Type, Type> exported = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static List<Page> shown = new List<Page>();

        public static global::Android.App.Activity Activity { get; internal set; }

        public static Application Application { get; internal set; }

        // Pages drawn above the app's pages, e.g. the popup plugin's stack; set by that plugin's Init.
        public static Func<IEnumerable<Page>> OverlayPages { get; set; } = () => Enumerable.Empty<Page>();

        public static Action<Page> CloseOverlay { get; set; }

        internal static void RegisterExportedRenderers()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                IList<CustomAttributeData> attributes;
                try
                {
                    attributes = assembly.GetCustomAttributesData();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var attribute in attributes)
                {
                    if (attribute.AttributeType == typeof(ExportRendererAttribute) && attribute.ConstructorArguments.Count >= 2)
                    {
                        var target = (Type)attribute.ConstructorArguments[0].Value;
                        var handler = (Type)attribute.ConstructorArguments[1].Value;
                        exported[target] = handler;
                    }
                }
            }
        }

        // The chain of pages shown, from the app's root (or top modal) to the innermost current page, then open overlays.
        public static List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            var app = Application;
            if (app?.MainPage == null)
            {
                return chain;
            }
            var root = app.MainPage;
            var modals = root.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : root;
            while (page != null)
            {
                chain.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        if (flyout.IsPresented && flyout.Flyout != null)
                        {
                            chain.Add(flyout.Flyout);
                        }
                        page = flyout.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            chain.AddRange(OverlayPages());
            return chain;
        }

        // Called after each piece of main-thread work, as Android's renderers would react to page changes.
        internal static void Refresh()
        {
            if (Application == null)
            {
                return;
            }
            var all = VisibleChain();
            var overlays = OverlayPages().ToList();
            var now = all.Where(p => !overlays.Contains(p)).ToList();
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in gone)
            {
                page.SendDisappearing();
            }
            foreach (var page in come)
            {
                page.IsPlatformEnabled = true;
                var size = Device.Info.ScaledScreenSize;
                page.Layout(new Rectangle(0, 0, size.Width, size.Height));
                page.SendAppearing();
            }
            foreach (var page in all)
            {
                Render(page);
            }
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        /// <summary>
        /// A renderer is made once per element, given the current activity as its context, and is
        /// never disposed or swapped; the table drops it only when the element itself is collected.
        /// </summary>
        static void Render(Element element)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsPlatformEnabled)
                {
                    visual.IsPlatformEnabled = true;
                }
                if (!renderers.TryGetValue(visual, out _))
                {
                    var handler = HandlerFor(visual.GetType());
                    if (handler != null)
                    {
                        var renderer = (IVisualElementRenderer)System.Activator.CreateInstance(handler, Activity);
                        renderers.Add(visual, renderer);
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Render(child);
            }
        }

        /// <summary>
        /// The base types are searched up to, but not including, VisualElement, so a type with no
        /// exported renderer of its own or an ancestor's gets none.
        /// </summary>
        static Type HandlerFor(Type type)
        {
            for (var t = type; t != null && t != typeof(VisualElement); t = t.BaseType)
            {
                if (exported.TryGetValue(t, out var handler))
                {
                    return handler;
                }
            }
            return null;
        }
    }
}
