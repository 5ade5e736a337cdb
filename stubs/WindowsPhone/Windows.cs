// Stand-in for Silverlight's System.Windows on Windows Phone 7.1: the types and members the app calls,
// and the XAML loader behind Application.LoadComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Xml.Linq;

//应用引用了这些命名空间，但没有用其中的类型
namespace System.Windows.Ink { internal class Stroke { } }
namespace System.Windows.Documents { internal class Run { } }
namespace System.Windows.Media.Animation { internal class Storyboard { } }

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
    }

    public class UIElement { }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
        /// <summary>
        /// A plain property here, whereas in Silverlight a child inherits its parent's DataContext
        /// when it has none of its own.
        /// </summary>
        public object DataContext { get; set; }
        public event EventHandler<RoutedEventArgs> Loaded;
        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Prints and returns at once, while Silverlight's MessageBox.Show waits for the user and
        /// returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText) => Console.WriteLine("[MessageBox] " + messageBoxText);
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public Application() { Current = this; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        internal void OnUnhandledException(Exception e) => UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e });

        //资源的包内路径，如 Views/DetailPage.xaml
        internal static Stream Resource(string path) => Current.GetType().Assembly.GetManifestResourceStream(path.TrimStart('/'));

        //uri 形如 /TELDETEC;component/xmls/province.xml
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string s = uriResource.OriginalString;
            Stream stream = Resource(s.Substring(s.IndexOf(";component/") + 11));
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Fill(component, XElement.Load(GetResourceStream(resourceLocator).Stream), component);
    }

    //XAML：元素、x:Name、属性、属性元素、事件
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static void Fill(object target, XElement element, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Name.LocalName.Contains('.')))
            {
                if (a.Name == X + "Name") component.GetType().GetField(a.Value, BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(component, target);
                EventInfo ev = type.GetEvent(a.Name.LocalName);
                PropertyInfo p = type.GetProperty(a.Name.LocalName);
                Type t = p?.PropertyType;
                // Only events, TextBlock bindings and Uri, enum, primitive or string values are
                // set; other markup extensions and other value types are left as they were, where
                // Silverlight would resolve or convert them.
                if (ev != null) ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                else if (a.Value.StartsWith("{Binding") && target is TextBlock text) text.TextBinding = BindingPath(a.Value);
                else if (t != null && !a.Value.StartsWith("{"))
                    p.SetValue(target, t == typeof(Uri) ? new Uri(a.Value, UriKind.RelativeOrAbsolute) : t.IsEnum ? Enum.Parse(t, a.Value)
                        : t.IsPrimitive || t == typeof(string) || t == typeof(object) ? Convert.ChangeType(a.Value, t == typeof(object) ? typeof(string) : t, CultureInfo.InvariantCulture) : p.GetValue(target));
            }
            foreach (XElement child in element.Elements())
            {
                //属性元素（如 ListBox.ItemTemplate、SystemTray.ProgressIndicator）或内容
                string name = child.Name.LocalName;
                PropertyInfo p = name.Contains('.') ? type.GetProperty(name.Substring(name.IndexOf('.') + 1)) : type.GetProperty("Children") ?? type.GetProperty("Buttons") ?? type.GetProperty("Content");
                foreach (XElement item in p == null ? new XElement[0] : name.Contains('.') ? child.Elements() : new[] { child })
                {
                    object value = Create(item, component);
                    if (p.GetValue(target) is IList list) list.Add(value);
                    else p.SetValue(target, value);
                }
            }
        }

        static object Create(XElement element, object component)
        {
            // Finds the type by simple name among this assembly's public types and ignores the XML
            // namespace, unlike Silverlight, which uses the xmlns mappings.
            Type type = typeof(Xaml).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName && t.IsPublic);
            object value = Activator.CreateInstance(type);
            if (value is DataTemplate template) template.Xaml = element;
            else Fill(value, element, component);
            return value;
        }

        //{Binding DealTitle} -> DealTitle；{Binding} -> ""
        internal static string BindingPath(string value) => value.Substring(8).TrimEnd('}').Trim();

        internal static string Bind(object source, string path) => Convert.ToString(path == "" ? source : source?.GetType().GetProperty(path)?.GetValue(source));
    }
}
