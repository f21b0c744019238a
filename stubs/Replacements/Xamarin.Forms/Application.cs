// Replacement for Xamarin.Forms (not served here): the Application, its Properties saved to a file so that
// settings survive a restart (bool, int, double and string keep their types), and its resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application current;
        Page mainPage;
        IDictionary<string, object> properties;

        public Application()
        {
            current = this;
        }

        public static Application Current { get => current; set => current = value; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get => mainPage;
            // Null is accepted here, unlike Xamarin.Forms, which throws ArgumentNullException, and
            // setting the same page again still raises PropertyChanged.
            set
            {
                mainPage = ReplaceLogicalChild(mainPage, value);
                OnPropertyChanged();
            }
        }

        // Where the properties live: the app's folder under the user's local data folder ($XDG_DATA_HOME on Linux).
        string PropertiesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), GetType().Assembly.GetName().Name, "PropertyStore.forms");

        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties == null)
                    properties = LoadProperties();
                return properties;
            }
        }

        Dictionary<string, object> LoadProperties()
        {
            var loaded = new Dictionary<string, object>();
            if (!File.Exists(PropertiesPath))
                return loaded;
            foreach (var line in File.ReadAllLines(PropertiesPath))
            {
                var parts = line.Split('\t', 3);
                if (parts.Length == 3)
                    loaded[parts[0]] = ParseValue(parts[1], parts[2]);
            }
            return loaded;
        }

        static object ParseValue(string type, string text)
        {
            switch (type)
            {
                case "bool": return bool.Parse(text);
                case "int": return int.Parse(text, CultureInfo.InvariantCulture);
                case "double": return double.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }

        /// <summary>
        /// Values of any other type, such as long or DateTime, are written through Convert.ToString
        /// and read back as strings, while Xamarin.Forms serializes them with their own types.
        /// </summary>
        static string TypeName(object value) => value is bool ? "bool" : value is int ? "int" : value is double ? "double" : "string";

        /// <summary>
        /// Writes the file synchronously on the calling thread here and returns a task that has
        /// already completed.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            lock (Properties)
            {
                var lines = Properties.ToArray().Select(p => p.Key + "\t" + TypeName(p.Value) + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture));
                Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath));
                File.WriteAllLines(PropertiesPath, lines);
            }
            return Task.CompletedTask;
        }

        public IPlatformElementConfiguration<T, Application> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Application>(this);

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class Style
    {
        public Type TargetType { get; set; }
        public string BaseResourceKey { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public interface IConfigPlatform
    {
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Application
    {
        // An iOS-only setting: nothing to do on the Android stand-in.
        public static IPlatformElementConfiguration<iOS, Xamarin.Forms.Application> SetEnableAccessibilityScalingForNamedFontSizes(this IPlatformElementConfiguration<iOS, Xamarin.Forms.Application> config, bool value) => config;
    }
}
