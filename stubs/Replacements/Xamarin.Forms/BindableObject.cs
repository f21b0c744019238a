// Replacement for Xamarin.Forms (not served here): bindable objects with change notification and the element tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue);
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        object bindingContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => bindingContext;
            set
            {
                // Unlike Xamarin.Forms, this stub raises PropertyChanged on every set, even when
                // the value is unchanged. Child elements also do not inherit the context here.
                bindingContext = value;
                OnPropertyChanged(nameof(BindingContext));
            }
        }

        public object GetValue(BindableProperty property)
        {
            lock (values)
                return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            lock (values)
            {
                if (Equals(GetValue(property), value))
                    return;
                values[property] = value;
            }
            OnPropertyChanged(property.PropertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element)
        {
            Element = element;
        }

        public Element Element { get; }
    }

    public class Element : BindableObject
    {
        internal readonly List<Element> LogicalChildren = new List<Element>();
        internal Dictionary<string, object> NameScope;
        string classId;

        public event EventHandler<ElementEventArgs> DescendantAdded;

        public string ClassId
        {
            get => classId;
            set
            {
                classId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private in this stub, whereas Xamarin.Forms lets any caller set Parent.
        /// </summary>
        public Element Parent { get; private set; }

        public IEnumerable<Element> Descendants()
        {
            foreach (var child in LogicalChildren.ToArray())
            {
                yield return child;
                foreach (var descendant in child.Descendants())
                    yield return descendant;
            }
        }

        internal void AddLogicalChild(Element child)
        {
            child.Parent = this;
            LogicalChildren.Add(child);
            // Only the added child itself is reported, not the elements already below it;
            // Xamarin.Forms also raises DescendantAdded for each of the child's own descendants.
            for (var e = this; e != null; e = e.Parent)
                e.DescendantAdded?.Invoke(e, new ElementEventArgs(child));
        }

        // Puts value in the place of old among the children; returns value.
        internal T ReplaceLogicalChild<T>(T old, T value) where T : Element
        {
            if (old != null)
                RemoveLogicalChild(old);
            if (value != null)
                AddLogicalChild(value);
            return value;
        }

        internal void RemoveLogicalChild(Element child)
        {
            LogicalChildren.Remove(child);
            child.Parent = null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out var found) ? (T)found : default(T);
            return default(T);
        }
    }
}
