// Stand-in for Xamarin.Forms.Platform.Android.Platform (replacement written for this project): creates the exported renderers and places their views at their elements' bounds.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Only three members here; the Xamarin.Forms interface also declares measuring, layout,
    /// tracking and element-changed members.
    /// </summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static Dictionary<Type, Type> registry;

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && renderers.TryGetValue(element, out IVisualElementRenderer renderer) ? renderer : null;
        }

        // The renderer exported for the element's type or its nearest base type, made with (Context) if it has that constructor.
        internal static void CreateRenderer(Element element, Context context, ViewGroup root)
        {
            if (!(element is VisualElement visual) || GetRenderer(visual) != null)
            {
                return;
            }
            Type type = FindRendererType(element.GetType());
            // An element with no exported renderer gets none here, whereas Xamarin.Forms falls
            // back to a default renderer.
            if (type == null)
            {
                return;
            }
            ConstructorInfo withContext = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context) }, null);
            var renderer = (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { context }) : Activator.CreateInstance(type, true));
            if (renderer.View.Context == null)
            {
                renderer.View.Context = context;
            }
            renderers.AddOrUpdate(visual, renderer);
            renderer.SetElement(visual);
            root.AddView(renderer.View);
        }

        static Type FindRendererType(Type elementType)
        {
            if (registry == null)
            {
                registry = new Dictionary<Type, Type>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (ExportRendererAttribute export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    {
                        if (typeof(IVisualElementRenderer).IsAssignableFrom(export.TargetType))
                        {
                            registry[export.HandlerType] = export.TargetType;
                        }
                    }
                }
            }
            for (Type type = elementType; type != null; type = type.BaseType)
            {
                if (registry.TryGetValue(type, out Type rendererType))
                {
                    return rendererType;
                }
            }
            return null;
        }

        // The renderer's view at the element's absolute bounds (sum up the Parent chain) in px; gone when it or an ancestor is hidden.
        internal static void UpdateFrame(IVisualElementRenderer renderer)
        {
            AView view = renderer.View;
            VisualElement element = renderer.Element;
            double x = 0, y = 0;
            bool visible = true;
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v)
                {
                    x += v.Bounds.X;
                    y += v.Bounds.Y;
                    visible &= v.IsVisible;
                }
            }
            float density = view.Resources.DisplayMetrics.Density;
            int left = (int)Math.Round(x * density);
            int top = (int)Math.Round(y * density);
            view.Layout(left, top, left + (int)Math.Round(Math.Max(0, element.Width) * density), top + (int)Math.Round(Math.Max(0, element.Height) * density));
            view.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    // The view holding the renderers' views, filling the activity's window.
    class PlatformRootView : ViewGroup
    {
        public PlatformRootView(Context context) : base(context)
        {
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        }

        internal override void LayoutChild(AView child)
        {
            if (child is IVisualElementRenderer renderer && renderer.Element != null)
            {
                Platform.UpdateFrame(renderer);
            }
            else
            {
                base.LayoutChild(child);
            }
        }
    }
}
