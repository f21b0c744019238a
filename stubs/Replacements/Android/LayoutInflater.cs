// Stand-in for Android.Views.LayoutInflater (replacement written for this project): builds views from the head's layout XML files (embedded resources).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        // resource: a Resource.Layout or Resource.Xml id; the views are added to root (returned) when it is given.
        public View Inflate(int resource, ViewGroup root)
        {
            Type resourceType = FindResource(resource, out string file);
            XDocument document;
            using (Stream stream = resourceType.Assembly.GetManifestResourceStream(file))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("Layout resource not found: " + file);
                }
                document = XDocument.Load(stream);
            }
            View view = Build(document.Root, resourceType);
            if (root == null)
            {
                return view;
            }
            root.AddView(view);
            return root;
        }

        // The file of a resource id: a type named Resource with nested Layout/Xml classes holding the id, in an assembly with layout files.
        static Type FindResource(int resource, out string file)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetManifestResourceNames().Any(n => n.StartsWith("layout/") || n.StartsWith("xml/")))
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested))
                {
                    foreach (string folder in new[] { "Layout", "Xml" })
                    {
                        FieldInfo field = type.GetNestedType(folder)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                            .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == resource);
                        if (field != null)
                        {
                            file = folder.ToLowerInvariant() + "/" + field.Name + ".xml";
                            return type;
                        }
                    }
                }
            }
            throw new InvalidOperationException("Unknown layout resource id 0x" + resource.ToString("x"));
        }

        View Build(XElement element, Type resourceType)
        {
            View view;
            // Only these four tags are built, and any other tag throws; Android instantiates any
            // view class named in a layout, including fully qualified custom ones.
            switch (element.Name.LocalName)
            {
                case "LinearLayout":
                    view = new LinearLayout(context);
                    break;
                case "FrameLayout":
                    view = new FrameLayout(context);
                    break;
                case "ImageView":
                    view = new ImageView(context);
                    break;
                case "View":
                    view = new View(context);
                    break;
                default:
                    throw new NotSupportedException("Layout tag not supported: " + element.Name.LocalName);
            }

            string id = Attribute(element, "id");
            if (id != null)
            {
                string name = id.Substring(id.IndexOf('/') + 1);
                FieldInfo field = resourceType.GetNestedType("Id")?.GetField(name, BindingFlags.Public | BindingFlags.Static);
                if (field == null)
                {
                    throw new InvalidOperationException("No Resource.Id." + name);
                }
                view.Id = (int)field.GetValue(null);
            }
            // Every element's params come from its own attributes; Android creates them through
            // the parent's GenerateLayoutParams and leaves the top view without params when root
            // is null.
            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(Attribute(element, "layout_width")), Dimension(Attribute(element, "layout_height")));
            switch (Attribute(element, "visibility"))
            {
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
            }
            if (view is LinearLayout linear && Attribute(element, "orientation") == "vertical")
            {
                linear.Orientation = Orientation.Vertical;
            }
            if (view is ViewGroup group)
            {
                if (Attribute(element, "gravity") == "center")
                {
                    group.Gravity = GravityFlags.Center;
                }
                foreach (XElement child in element.Elements())
                {
                    group.AddView(Build(child, resourceType));
                }
            }
            return view;
        }

        static string Attribute(XElement element, string name)
        {
            return (string)element.Attribute(AndroidNs + name);
        }

        int Dimension(string value)
        {
            switch (value)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            // Only px and dp sizes are read, with dp rounded to the nearest pixel at density 2.75,
            // so 48dp gives (int)(132 + 0.5) = 132 px; Android also accepts sp, dip, pt, in, mm
            // and dimension resources.
            if (value.EndsWith("px"))
            {
                return (int)float.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture);
            }
            if (value.EndsWith("dp"))
            {
                float dp = float.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture);
                return (int)(dp * context.Resources.DisplayMetrics.Density + 0.5f);
            }
            throw new NotSupportedException("Layout dimension not supported: " + value);
        }
    }
}
