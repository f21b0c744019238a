// Stand-in for Xamarin.Forms.Platform.Android.ViewRenderer (replacement written for this project): a renderer is a stand-in Android view holding the native control, placed where its element is.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TElement, TNativeView> : ViewGroup, IVisualElementRenderer
        where TElement : View
        where TNativeView : AView
    {
        static readonly string[] frameProperties = { "X", "Y", "Width", "Height", "IsVisible" };
        readonly List<Element> ancestors = new List<Element>();

        // A renderer made without a context gets the activity before its element is set.
        protected ViewRenderer() : base(null)
        {
        }

        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            TElement oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnPropertyChanged;
            }
            foreach (Element ancestor in ancestors)
            {
                ancestor.PropertyChanged -= OnAncestorPropertyChanged;
            }
            ancestors.Clear();
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element == null)
            {
                return;
            }
            element.PropertyChanged += OnPropertyChanged;
            for (Element ancestor = element.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                ancestor.PropertyChanged += OnAncestorPropertyChanged;
                ancestors.Add(ancestor);
            }
            Platform.UpdateFrame(this);
        }

        // Adds the control as the renderer's child, filling it.
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            control.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            AddView(control);
        }

        /// <summary>
        /// Empty here, whereas in Xamarin.Forms the base method also raises the renderer's
        /// ElementChanged event.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Array.IndexOf(frameProperties, e.PropertyName) >= 0)
            {
                Platform.UpdateFrame(this);
            }
            OnElementPropertyChanged(sender, e);
        }

        void OnAncestorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Array.IndexOf(frameProperties, e.PropertyName) >= 0)
            {
                Platform.UpdateFrame(this);
            }
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer()
        {
        }

        public ViewRenderer(Context context) : base(context)
        {
        }
    }
}
