// Stand-in for Microsoft.Phone (pages, frame and navigation, the shell's app bar, tray and lifetime
// service, the tasks) and the Silverlight for Windows Phone Toolkit's TransitionFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        /// <summary>
        /// Shows the page before returning, whereas the phone's navigation runs asynchronously and
        /// completes after Navigate returns.
        /// </summary>
        public bool Navigate(Uri source) => frame.Navigate(source);
        /// <summary>
        /// With no back entry this does nothing, where the phone's NavigationService.GoBack throws
        /// InvalidOperationException.
        /// </summary>
        public void GoBack() => frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public ApplicationBar ApplicationBar { get; set; }
        //shell:SystemTray.ProgressIndicator
        public ProgressIndicator ProgressIndicator { get; set; }
        internal Uri Uri { get; set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        //手机显示的框架：应用建的第一个
        internal static PhoneApplicationFrame Main;
        public PhoneApplicationFrame() { Main = Main ?? this; }
        //返回栈：页面；墓碑化后恢复的只有 Uri，返回时再建页面
        internal readonly Stack<object> BackStack = new Stack<object>();
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page = Create(source);
            if (page == null) NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
            else
            {
                if (Content != null) BackStack.Push(Content);
                Show(page);
            }
            return page != null;
        }

        //硬件返回键：没有上一页时返回 false，应用关闭
        internal bool GoBack()
        {
            if (BackStack.Count == 0) return false;
            object entry = BackStack.Pop();
            Show(entry as PhoneApplicationPage ?? Create((Uri)entry));
            return true;
        }

        PhoneApplicationPage Create(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            System.IO.Stream xaml = Application.Resource(parts[0]);
            if (xaml == null) return null;
            string cls = (string)XElement.Load(xaml).Attribute(Xaml.X + "Class");
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(cls));
            page.Uri = source;
            page.NavigationService = new NavigationService(this);
            foreach (string[] pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(q => q.Split('=')))
                page.NavigationContext.QueryString[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : "");
            return page;
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.OnLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        /// <summary>
        /// Starts false here, whereas a new ApplicationBar on the phone is visible by default.
        /// </summary>
        public bool IsVisible { get; set; }
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ProgressIndicator
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public PhoneApplicationService() { Current = this; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnActivated() => Activated?.Invoke(this, new ActivatedEventArgs());
        internal void OnDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    //手机打开的界面，这里打印出来
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => Console.WriteLine("[e-mail] to " + To + ": " + Subject + "\n" + Body);
    }

    public class SmsComposeTask
    {
        public string Body { get; set; }
        public void Show() => Console.WriteLine("[SMS] " + Body);
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() => Console.WriteLine("[browser] " + Uri);
    }
}
