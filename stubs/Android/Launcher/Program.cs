// Stand-in for Android's activity manager ("am start" / "am startservice"): starts an app component by the Name of its [Activity] or [Service] attribute, keeps running while it does, and prints every broadcast the app sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;

namespace Launcher
{
    internal static class Program
    {
        private const string Usage =
            "usage: Launcher [--root DIR] [--package NAME] [--apps DIR]... (start ACTIVITY | startservice SERVICE) [-a ACTION] [--es|--ei|--ez|--el KEY VALUE]...\n" +
            "While a component runs, further start/startservice lines are read from standard input.";

        private static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            try
            {
                while (arguments.Count > 1 && arguments[0].StartsWith("--"))
                {
                    string option = arguments[0];
                    string value = arguments[1];
                    arguments.RemoveRange(0, 2);
                    switch (option)
                    {
                        case "--root":
                            Application.RootFolder = value;
                            break;
                        case "--package":
                            Application.PackageNameValue = value;
                            break;
                        case "--apps":
                            Application.Components.AddAssemblyFolder(value);
                            break;
                        default:
                            throw new ArgumentException("unknown option " + option);
                    }
                }

                Application.BroadcastSent += PrintBroadcast;

                using (var stopped = new ManualResetEventSlim(false))
                {
                    Application.Components.AllStopped += () => stopped.Set();
                    Console.CancelKeyPress += (sender, e) =>
                    {
                        e.Cancel = true;
                        stopped.Set();
                    };

                    Run(arguments);
                    if (!Application.Components.IsAnyRunning)
                    {
                        return 0;
                    }

                    var reader = new Thread(() => ReadCommands(stopped)) { IsBackground = true };
                    reader.Start();
                    stopped.Wait();
                }

                Application.Components.StopAll();

                Console.WriteLine("Stopped.");
                return 0;
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }

        private static void ReadCommands(ManualResetEventSlim stopped)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                try
                {
                    // Lines are split on single spaces with no quoting, so an --es value cannot
                    // contain a space, whereas arguments passed to am through a shell can, by
                    // quoting.
                    Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList());
                }
                catch (ArgumentException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }

                if (!Application.Components.IsAnyRunning)
                {
                    stopped.Set();
                }
            }
        }

        private static void Run(List<string> arguments)
        {
            if (arguments.Count < 2)
            {
                throw new ArgumentException("missing command");
            }

            string command = arguments[0];
            string name = arguments[1];
            Intent intent = ParseIntent(arguments.Skip(2).ToList());

            switch (command)
            {
                case "start":
                    Type activity = Application.Components.FindActivity(name) ?? throw new ArgumentException("no activity named " + name);
                    intent.SetComponent(new ComponentName(Application.PackageNameValue, activity.FullName));
                    // Real am prints cmp as package/class. This line shows only the type's full
                    // name.
                    Console.WriteLine("Starting: Intent { act=" + intent.Action + " cmp=" + activity.FullName + " }");
                    Application.Components.StartActivity(activity, intent);
                    break;
                case "startservice":
                    Type service = Application.Components.FindService(name) ?? throw new ArgumentException("no service named " + name);
                    intent.SetComponent(new ComponentName(Application.PackageNameValue, service.FullName));
                    Console.WriteLine("Starting service: Intent { act=" + intent.Action + " cmp=" + service.FullName + " }");
                    Application.Components.StartService(service, intent);
                    break;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        private static Intent ParseIntent(List<string> arguments)
        {
            var intent = new Intent();
            for (int i = 0; i < arguments.Count; i++)
            {
                string option = arguments[i];
                if (option == "-a" && i + 1 < arguments.Count)
                {
                    intent.SetAction(arguments[++i]);
                    continue;
                }

                if (i + 2 >= arguments.Count)
                {
                    throw new ArgumentException("incomplete option " + option);
                }

                string key = arguments[++i];
                string value = arguments[++i];
                switch (option)
                {
                    case "--es":
                        intent.PutExtra(key, value);
                        break;
                    case "--ei":
                        intent.PutExtra(key, int.Parse(value));
                        break;
                    case "--ez":
                        intent.PutExtra(key, bool.Parse(value));
                        break;
                    case "--el":
                        intent.PutExtra(key, long.Parse(value));
                        break;
                    default:
                        throw new ArgumentException("unknown option " + option);
                }
            }

            return intent;
        }

        private static void PrintBroadcast(Intent intent)
        {
            var extras = intent.Extras;
            string text = extras == null ? string.Empty : string.Join(", ", extras.KeySet().Select(x => x + "=" + (extras.Get(x) is bool ? extras.Get(x).ToString().ToLowerInvariant() : extras.Get(x))));
            Console.WriteLine("Broadcast: act=" + intent.Action + " pkg=" + intent.Package + " extras={" + text + "}");
        }
    }
}
