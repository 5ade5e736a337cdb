// Stand-in for the phone: one run of the app. It creates App, raises its lifetime events, navigates to the
// manifest's start page, carries out the taps, runs the one UI thread and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

public class Phone : SynchronizationContext
{
    //UI 线程的队列：WebClient 的下载在这里开始、结束，完成事件回到这里
    readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
    int pending;
    Application app;
    PhoneApplicationFrame frame;

    public bool Running { get; private set; }
    //离开时各页的 Uri（先底后顶），墓碑化后用来恢复
    public string[] Pages { get; private set; }
    public object App => app;

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
    public override void OperationStarted() => Interlocked.Increment(ref pending);
    public override void OperationCompleted() => Interlocked.Decrement(ref pending);

    public string Start(string isostore, string[] pages) => Run(() =>
    {
        IsolatedStorageSettings.Folder = isostore;
        app = new TELDETEC.App();
        frame = PhoneApplicationFrame.Main;
        Running = true;
        if (pages == null)
        {
            PhoneApplicationService.Current.OnLaunching();
            XElement manifest = XElement.Load(Application.GetResourceStream(new Uri("/TELDETEC;component/Properties/WMAppManifest.xml", UriKind.Relative)).Stream);
            pages = new[] { "/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value };
        }
        else PhoneApplicationService.Current.OnActivated();
        foreach (string page in pages.SkipLast(1)) frame.BackStack.Push(new Uri(page, UriKind.Relative));
        frame.Navigate(new Uri(pages.Last(), UriKind.Relative));
    });

    public string Do(string command)
    {
        string[] w = command.Split(' ');
        PhoneApplicationPage page = (PhoneApplicationPage)frame.Content;
        object target = w[0] == "tap" && w.Length > 1 ? Tree(page.Content).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == w[1]) : null;
        int n = w.Length > 1 && int.TryParse(w[^1], out int i) ? i : -1;
        Action action = (w[0], target) switch
        {
            ("tap", ListBox list) when n >= 0 && n < list.ItemsSource.Cast<object>().Count() => () => list.SelectedIndex = n,
            ("tap", Button button) => button.OnClick,
            ("tap", Image image) => image.OnMouseLeftButtonDown,
            ("appbar", _) when n >= 0 && n < (page.ApplicationBar?.Buttons.Count ?? 0) => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[n]).OnClick,
            ("back", _) => () => { if (!frame.GoBack()) Close(); },
            ("deactivate", _) => () =>
            {
                Pages = frame.BackStack.Reverse().Select(p => p as Uri ?? ((PhoneApplicationPage)p).Uri).Append(page.Uri).Select(u => u.OriginalString).ToArray();
                PhoneApplicationService.Current.OnDeactivated();
                Running = false;
            },
            ("quit", _) => Close,
            _ => null,
        };
        return action == null ? "[no such command here: " + command + "]\n" : Run(action);
    }

    void Close()
    {
        PhoneApplicationService.Current.OnClosing();
        Running = false;
    }

    //执行一个操作，等 UI 线程空闲、没有下载时，返回所打印的和屏幕
    string Run(Action action)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        SynchronizationContext old = Current;
        Console.SetOut(output);
        SetSynchronizationContext(this);
        try
        {
            action();
            // Unlike a phone, whose UI thread keeps running, each command here returns only when
            // no posted callback is left and no started operation is pending, checking every 100
            // ms.
            while (Volatile.Read(ref pending) > 0 || queue.Count > 0)
                if (queue.TryTake(out var work, 100)) work.Item1(work.Item2);
        }
        catch (Exception e)
        {
            //没有处理的异常交给 Application.UnhandledException，然后应用关闭
            app?.OnUnhandledException(e);
            Console.WriteLine("[unhandled exception, the app closes] " + e.GetBaseException().Message);
            // Silverlight lets an UnhandledException handler set Handled to keep the app running,
            // but here the app always closes after the handler runs.
            Running = false;
            Pages = null;
        }
        finally
        {
            Console.SetOut(console);
            SetSynchronizationContext(old);
        }
        return output + (Running ? Screen() : Pages != null ? "[the app is in the background]\n" : "[the app is closed]\n");
    }

    static IEnumerable<object> Tree(object e) => e == null ? new object[0] : new[] { e }.Concat(
        (e is Panel panel ? panel.Children.Cast<object>() : e is ContentControl c ? new[] { c.Content } : new object[0]).SelectMany(Tree));

    string Screen()
    {
        PhoneApplicationPage page = (PhoneApplicationPage)frame.Content;
        StringBuilder s = new StringBuilder("== " + page.Uri.OriginalString.Split('?')[0].TrimStart('/') + " ==\n");
        foreach (object e in Tree(page.Content))
        {
            string text = e is TextBlock t ? (t.TextBinding == null ? t.Text : Xaml.Bind(page.DataContext, t.TextBinding)) : null;
            if (!string.IsNullOrEmpty(text)) s.AppendLine(text);
            else if (e is Button b) s.AppendLine("[" + b.Content + "] " + b.Name);
            else if (e is Image image) s.AppendLine("(image " + image.Name + ": " + (image.Source is BitmapImage bitmap ? bitmap.Length + " bytes" : "not loaded") + ")");
            else if (e is ProgressBar bar && bar.IsIndeterminate) s.AppendLine("(" + bar.Name + ": loading)");
            else if (e is ListBox list)
            {
                s.AppendLine(list.Name + ":");
                string[] paths = list.ItemTemplate.Xaml.Descendants().Attributes().Where(a => a.Value.StartsWith("{Binding")).Select(a => Xaml.BindingPath(a.Value)).ToArray();
                int i = 0;
                foreach (object item in list.ItemsSource ?? new object[0])
                    s.AppendLine("  " + i++ + ". " + string.Join(" | ", paths.Select(p => Xaml.Bind(item, p))));
            }
        }
        if (page.ProgressIndicator?.IsVisible == true) s.AppendLine("(progress: loading)");
        for (int i = 0; i < (page.ApplicationBar?.Buttons.Count ?? 0); i++)
            s.AppendLine("appbar " + i + ": " + ((ApplicationBarIconButton)page.ApplicationBar.Buttons[i]).Text);
        return s.ToString();
    }
}
