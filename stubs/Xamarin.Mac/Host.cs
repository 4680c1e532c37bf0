// Stand-in for the macOS run loop, window server and storyboard loading of AppKit: a console host.
// It loads Main.storyboard, keeps a stack of shown controllers (the window, then sheets), runs the
// main thread's queue of work and takes commands from standard input (show, click, select, open, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    internal static class Host
    {
        // One item of the main thread's queue: an action, or an input line (both null: end of input).
        private sealed record Work(Action Action, string Line);

        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public
            | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly BlockingCollection<Work> Queue = new BlockingCollection<Work>();
        private static readonly object PrintLock = new object();
        private static readonly List<NSViewController> Windows = new List<NSViewController>();
        private static readonly Dictionary<string, XElement> Scenes = new Dictionary<string, XElement>();
        private static Thread mainThread;
        private static volatile TaskCompletionSource<string> panelAnswer;
        private static volatile bool inputEnded;

        internal static void Print(string text)
        {
            lock (PrintLock)
            {
                Console.WriteLine(text);
                Console.Out.Flush();
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Print("[exception] " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        // Runs the action on the main thread and waits; its exception is rethrown here.
        internal static void Invoke(Action action)
        {
            if (mainThread == null || Thread.CurrentThread == mainThread)
            {
                action();
                return;
            }
            var task = new Task(action);
            Queue.Add(new Work(task.RunSynchronously, null));
            task.GetAwaiter().GetResult();
        }

        private static void RunWork(Work work)
        {
            TaskCompletionSource<string> answer = panelAnswer;
            if (work.Action != null)
            {
                Guard(work.Action);
                return;
            }
            inputEnded |= work.Line == null;
            if (answer != null)
            {
                panelAnswer = null;
                answer.TrySetResult(work.Line);
            }
            else if (work.Line != null)
            {
                Guard(() => Execute(work.Line));
            }
        }

        // The next input line, for an open panel (null at end of input); the main thread keeps working meanwhile.
        internal static string ReadPanelLine()
        {
            if (mainThread == null || inputEnded)
            {
                return mainThread == null ? Console.ReadLine() : null;
            }
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            panelAnswer = answer;
            while (Thread.CurrentThread == mainThread && !answer.Task.IsCompleted)
            {
                RunWork(Queue.Take());
            }
            return answer.Task.Result;
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Queue.Add(new Work(null, line));
            }
            Queue.Add(new Work(null, null));
        }

        // NSApplication.Main: delegate, initial window, launch, links from the command line, then the main loop.
        internal static void Run(string[] args)
        {
            mainThread = Thread.CurrentThread;
            XDocument document = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Main.storyboard"));
            foreach (XElement element in document.Descendants().Where(e => e.Name.LocalName == "viewController"
                || (string)e.Attribute("sceneMemberID") == "viewController"))
            {
                Scenes[(string)element.Attribute("id")] = element;
            }
            NSApplication app = NSApplication.SharedApplication;
            Type delegateType = AllTypes()
                .FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(typeof(NSApplicationDelegate)));
            // The delegate is the first non-abstract NSApplicationDelegate subclass in the entry
            // assembly, made through Create. AppKit instead takes the delegate from the
            // storyboard's application scene, which this stub never reads.
            app.Delegate = delegateType == null ? null : (NSApplicationDelegate)Create(delegateType);
            Guard(() =>
            {
                NSViewController window = Instantiate((string)document.Root.Attribute("initialViewController"));
                Windows.Add(window);
                Appear(window);
                Print("[window] " + window.SceneClass);
            });
            var launched = new NSNotification("NSApplicationDidFinishLaunchingNotification", app);
            Guard(() => app.Delegate?.DidFinishLaunching(launched));
            foreach (string arg in args)
            {
                Guard(() => app.Delegate?.OpenUrls(app, new[] { new NSUrl(arg) }));
            }
            new Thread(ReadInput) { IsBackground = true, Name = "stdin reader" }.Start();
            while (true)
            {
                RunWork(Queue.Take());
            }
        }

        // ---- windows and sheets ----

        // Windows is changed on the main thread only.
        private static NSViewController Front => Windows.LastOrDefault();

        internal static bool IsSheet(NSViewController controller) => Windows.IndexOf(controller) > 0;

        private static void Appear(NSViewController controller)
        {
            if (!controller.ViewLoaded)
            {
                controller.ViewLoaded = true;
                controller.ViewDidLoad();
            }
            controller.ViewWillAppear();
            controller.ViewDidAppear();
        }

        internal static void PerformSegue(NSButton button)
        {
            NSViewController destination = Instantiate(button.SegueDestination);
            button.SegueSource?.PrepareForSegue(
                new NSStoryboardSegue(button.SegueIdentifier, button.SegueSource, destination), button);
            PresentSheet(destination, button.SegueSource);
        }

        // Shows the sheet, then prints its title and its text field outlets, two spaces in.
        internal static void PresentSheet(NSViewController sheet, NSViewController presenter)
        {
            sheet.PresentingViewController = presenter;
            Windows.Add(sheet);
            Appear(sheet);
            IEnumerable<string> texts = Outlets(sheet.GetType()).Select(p => p.GetValue(sheet)).OfType<NSTextField>()
                .SelectMany(f => (f.StringValue ?? "").Split('\n')).Select(l => "  " + l.TrimEnd('\r'));
            Print(string.Join("\n", new[] { "[sheet] " + sheet.Title }.Concat(texts)));
        }

        internal static void CloseSheet(NSViewController sheet)
        {
            if (IsSheet(sheet))
            {
                Windows.Remove(sheet);
                // Only ViewDidDisappear is called here. AppKit calls viewWillDisappear before
                // viewDidDisappear when a sheet is dismissed.
                sheet.ViewDidDisappear();
            }
        }

        // The type and its base types, most derived first.
        internal static IEnumerable<Type> Hierarchy(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type;
            }
        }

        // [Outlet] properties in declaration order, base types first.
        private static IEnumerable<PropertyInfo> Outlets(Type type) => Hierarchy(type).Reverse()
            .SelectMany(t => t.GetProperties(AnyInstance).Where(p => p.IsDefined(typeof(OutletAttribute)))
                .OrderBy(p => p.MetadataToken));

        private static PropertyInfo FindProperty(Type type, string name) =>
            Hierarchy(type).Select(t => t.GetProperty(name, AnyInstance)).FirstOrDefault(p => p != null);

        // ---- commands ----

        private static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            NSApplication app = NSApplication.SharedApplication;
            NSViewController front = Front;
            switch (command)
            {
                case "open":
                    app.Delegate?.OpenUrls(app, new[] { new NSUrl(argument) });
                    break;
                case "click":
                    Click(front, argument);
                    break;
                case "select" when long.TryParse(argument, out long row):
                    NSTableView table = front.SceneViews.OfType<NSTableView>().FirstOrDefault();
                    if (table == null)
                    {
                        Print("[host] no table");
                        break;
                    }
                    if (row >= 0 && row < table.RowCount)
                    {
                        table.SelectRow((nint)row, false);
                    }
                    else
                    {
                        table.DeselectAll(null); // a click below the last row
                    }
                    table.SendAction(table);
                    break;
                case "show":
                    Show(front);
                    break;
                case "quit":
                    app.Terminate(null);
                    break;
                default:
                    Print("[host] unknown command");
                    break;
            }
        }

        // The control: an outlet of that name, else by action ("NAME:"), segue identifier or button title.
        private static void Click(NSViewController front, string name)
        {
            NSControl control = FindProperty(front.GetType(), name)?.GetValue(front) as NSControl
                ?? front.SceneViews.OfType<NSControl>().FirstOrDefault(c => c.Action == name + ":")
                ?? front.SceneViews.OfType<NSButton>().FirstOrDefault(b => b.SegueIdentifier == name)
                ?? front.SceneViews.OfType<NSButton>().FirstOrDefault(b => b.Title == name);
            if (control == null)
            {
                Print("[host] no control " + name);
            }
            else if (control is NSButton button)
            {
                button.PerformClick(null);
            }
            else
            {
                control.SendAction(control);
            }
        }

        private static void Show(NSViewController front)
        {
            var lines = new List<string> { "== " + front.SceneClass + " \"" + front.Title + "\"" };
            foreach (PropertyInfo outlet in Outlets(front.GetType()).OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                object value = outlet.GetValue(front);
                string text = value switch
                {
                    NSTextField field => field.StringValue,
                    NSButton button => "[" + button.Title + "] image=" + (button.Image?.Name ?? "-")
                        + " tag=" + button.Tag,
                    NSProgressIndicator progress => Number(progress.DoubleValue),
                    NSTableView table => "rows=" + table.RowCount + " selected=" + table.SelectedRow,
                    _ => null,
                };
                if (text != null)
                {
                    lines.Add(outlet.Name + ": " + text);
                }
                for (nint row = 0; value is NSTableView table && row < table.RowCount; row++)
                {
                    lines.Add("  " + row + ": " + string.Join(" | ", table.Columns.Select(
                        c => Describe(table.Delegate?.GetViewForItem(table, c, row)))));
                }
            }
            Print(string.Join("\n", lines));
        }

        private static string Describe(NSView view) => view switch
        {
            null => "",
            NSTextField field => field.StringValue,
            NSProgressIndicator progress => Number(progress.DoubleValue) + "%"
                + string.Concat(progress.Subviews.OfType<NSTextField>().Select(f => " " + f.StringValue)),
            _ => view.GetType().Name,
        };

        private static string Number(double value) => value.ToString(CultureInfo.InvariantCulture);

        // ---- storyboard ----

        // A fresh controller of that scene with its views, outlets, actions and segues.
        private static NSViewController Instantiate(string id)
        {
            if (id == null || !Scenes.TryGetValue(id, out XElement element))
            {
                throw new InvalidOperationException("no scene with view controller id " + id);
            }
            string customClass = (string)element.Attribute("customClass");
            Type type = customClass == null ? typeof(NSViewController) : FindType(customClass);
            var controller = (NSViewController)Create(type);
            controller.SceneClass = customClass ?? nameof(NSViewController);
            if (element.Attribute("title") != null)
            {
                controller.Title = (string)element.Attribute("title");
            }
            var objects = new Dictionary<string, object> { [id] = controller };
            var owners = new List<(XElement, object)> { (element, controller) };
            Build(element, null, controller, objects, owners);
            foreach ((XElement owner, object source) in owners)
            {
                Connect(owner, source, controller, objects);
            }
            return controller;
        }

        // Creates the views under the container (looking through unknown elements) and adds them to parent.
        private static void Build(XElement container, NSView parent, NSViewController controller,
            Dictionary<string, object> objects, List<(XElement, object)> owners)
        {
            foreach (XElement element in container.Elements().Where(e => e.Name.LocalName != "connections"))
            {
                object item = CreateElement(element);
                if (item == null)
                {
                    Build(element, parent, controller, objects, owners);
                    continue;
                }
                objects[(string)element.Attribute("id") ?? Guid.NewGuid().ToString()] = item;
                if (element.Element("connections") != null)
                {
                    owners.Add((element, item));
                }
                if (item is NSTableColumn column)
                {
                    (parent as NSTableView)?.Columns.Add(column);
                    continue;
                }
                var view = (NSView)item;
                controller.SceneViews.Add(view);
                if (parent == null)
                {
                    controller.View ??= view;
                }
                else
                {
                    if (parent is NSScrollView scroll && view is NSClipView clip)
                    {
                        scroll.ContentView = clip;
                    }
                    else if (parent is NSClipView parentClip)
                    {
                        parentClip.DocumentView ??= view;
                    }
                    parent.AddSubview(view);
                }
                Build(element, view, controller, objects, owners);
            }
        }

        private static readonly Dictionary<string, Type> ElementTypes = new Dictionary<string, Type>
        {
            ["button"] = typeof(NSButton), ["textField"] = typeof(NSTextField),
            ["progressIndicator"] = typeof(NSProgressIndicator), ["tableView"] = typeof(NSTableView),
            ["tableColumn"] = typeof(NSTableColumn), ["scrollView"] = typeof(NSScrollView),
            ["clipView"] = typeof(NSClipView), ["scroller"] = typeof(NSScroller),
            ["view"] = typeof(NSView), ["customView"] = typeof(NSView),
        };

        private static object CreateElement(XElement element)
        {
            if (!ElementTypes.TryGetValue(element.Name.LocalName, out Type type))
            {
                return null;
            }
            string customClass = (string)element.Attribute("customClass");
            object item = Create(customClass == null ? type : FindType(customClass));
            string title = (string)element.Attribute("title");
            string maxValue = (string)element.Attribute("maxValue");
            switch (item)
            {
                case NSButton button when title != null:
                    button.Title = title;
                    break;
                case NSTextField field when title != null:
                    field.StringValue = title;
                    break;
                case NSTableColumn column:
                    column.Identifier = (string)element.Attribute("identifier");
                    column.Title = title ?? "";
                    break;
                case NSProgressIndicator progress when maxValue != null:
                    progress.MaxValue = double.Parse(maxValue, CultureInfo.InvariantCulture);
                    break;
            }
            if (item is NSControl control)
            {
                control.Tag = (nint)long.Parse((string)element.Attribute("tag") ?? "0", CultureInfo.InvariantCulture);
            }
            if (item is NSView view)
            {
                view.Hidden = (string)element.Attribute("hidden") == "YES";
            }
            return item;
        }

        private static void Connect(XElement owner, object source, NSViewController controller,
            Dictionary<string, object> objects)
        {
            foreach (XElement connection in owner.Element("connections")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                string destination = (string)connection.Attribute("destination") ?? "";
                switch (connection.Name.LocalName)
                {
                    case "outlet":
                        string name = (string)connection.Attribute("property");
                        PropertyInfo property = FindProperty(source.GetType(), name);
                        // A property the source type lacks is printed and skipped in this stub.
                        // AppKit throws NSUnknownKeyException when it sets an outlet key that the
                        // class does not have.
                        if (property == null || !objects.TryGetValue(destination, out object value))
                        {
                            Print("[host] storyboard: no outlet " + name + " -> " + destination
                                + " on " + source.GetType().Name);
                            break;
                        }
                        property.SetValue(source, value);
                        break;
                    case "action" when source is NSControl control:
                        control.Action = (string)connection.Attribute("selector");
                        objects.TryGetValue((string)connection.Attribute("target") ?? "", out object target);
                        // A target id that is not a built object, or no target at all, makes the
                        // scene's controller the target in this stub. AppKit leaves such an action
                        // without a target and sends it along the responder chain.
                        control.Target = target as NSObject ?? controller;
                        break;
                    case "segue" when source is NSButton button:
                        button.SegueIdentifier = (string)connection.Attribute("identifier");
                        button.SegueDestination = destination;
                        button.SegueSource = controller;
                        break;
                }
            }
        }

        private static Type[] AllTypes() => Assembly.GetEntryAssembly()?.GetTypes() ?? Type.EmptyTypes;

        // A customClass: the entry assembly's type with [Register(name)], else the type of that name.
        private static Type FindType(string name)
        {
            // An unknown customClass throws here. AppKit logs an unknown class in the Interface
            // Builder file and goes on with the element's own class.
            return AllTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? AllTypes().FirstOrDefault(t => t.Name == name || t.FullName == name)
                ?? throw new InvalidOperationException("storyboard customClass not found: " + name);
        }

        // View controllers through their (IntPtr) constructor when they have one, others parameterless.
        private static object Create(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo withHandle = typeof(NSViewController).IsAssignableFrom(type)
                ? type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null) : null;
            ConstructorInfo constructor = withHandle ?? type.GetConstructor(flags, null, Type.EmptyTypes, null)
                ?? throw new InvalidOperationException("no parameterless constructor on " + type.Name);
            // The IntPtr constructor gets IntPtr.Zero. Xamarin.Mac passes the handle of the native
            // object that the storyboard has created.
            object[] arguments = withHandle != null ? new object[] { IntPtr.Zero } : Array.Empty<object>();
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }
}
