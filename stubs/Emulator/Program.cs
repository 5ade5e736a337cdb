// Stand-in for the phone: the emulator's console. Each run of the app (a start, or coming back after it was
// tombstoned) gets a load context of its own, as each gets a process of its own on the phone.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

public class PhoneHost
{
    readonly string isostore;
    dynamic phone;

    public PhoneHost(string isostore)
    {
        this.isostore = Path.GetFullPath(isostore);
        Screen = Start(null);
    }

    public string Screen { get; private set; }
    public object App { get { return phone.App; } }
    public bool Closed { get { return !phone.Running && phone.Pages == null; } }

    string Start(string[] pages)
    {
        Assembly emulator = new AppProcess().LoadFromAssemblyName(typeof(Phone).Assembly.GetName());
        phone = Activator.CreateInstance(emulator.GetType(typeof(Phone).FullName));
        return phone.Start(isostore, pages);
    }

    //activate：墓碑化的应用在新的进程里回来
    public string Do(string command)
    {
        if (command == "activate") return Closed || phone.Running ? "[the app is not in the background]\n" : Start(phone.Pages);
        return phone.Running ? phone.Do(command) : "[the app is not running]\n";
    }

    class AppProcess : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            if (!new[] { "Emulator", "WindowsPhone", "TELDETEC" }.Contains(name.Name)) return null;
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }
    }

    static void Main(string[] args)
    {
        PhoneHost host = new PhoneHost(args.Length > 1 && args[0] == "--isostore" ? args[1] : "isostore");
        Console.Write(host.Screen);
        string line;
        while (!host.Closed && (line = Console.ReadLine()) != null)
            if (line.Trim() != "") Console.Write(host.Do(line.Trim()));
        if (!host.Closed) Console.Write(host.Do("quit"));
    }
}
