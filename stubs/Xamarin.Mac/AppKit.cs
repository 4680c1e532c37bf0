// Stand-in for Apple's AppKit framework (Xamarin.Mac binding), which exists only on macOS:
// views and controls are plain objects holding their values, nothing is drawn; Host.cs is the console host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }

        public NSResponder(IntPtr handle) : base(handle) { }
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> subviews = new List<NSView>();

        public NSView[] Subviews => subviews.ToArray();
        public bool Hidden { get; set; }

        /// <summary>
        /// Only appends: unlike AppKit, no superview is set, and a view that is already a subview
        /// is added again rather than moved.
        /// </summary>
        public void AddSubview(NSView view) => subviews.Add(view);
    }

    public class NSControl : NSView
    {
        public nint Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public string StringValue { get; set; } = "";
        public double DoubleValue { get; set; }

        // Selector such as "DownLoadButtonClick:" and its receiver (set by the storyboard loader).
        public string Action { get; set; }
        public NSObject Target { get; set; }

        // Calls the Target's method marked [Action(selector)] with the sender.
        internal void SendAction(NSObject sender)
        {
            // A null Target ends the call here, whereas Cocoa would pass the action up the
            // responder chain.
            if (Action == null || Target == null)
            {
                return;
            }
            MethodInfo method = Host.Hierarchy(Target.GetType()).SelectMany(t => t.GetMethods(Host.AnyInstance))
                .FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Selector == Action)
                ?? throw new InvalidOperationException("no [Action(\"" + Action + "\")] method on "
                    + Target.GetType().Name);
            method.Invoke(Target, BindingFlags.DoNotWrapExceptions, null, new object[] { sender }, null);
        }
    }

    public class NSButton : NSControl
    {
        // Storyboard segue of this button (set by the loader).
        internal string SegueIdentifier;
        internal string SegueDestination;
        internal NSViewController SegueSource;

        public string Title { get; set; } = "";
        public NSImage Image { get; set; }

        // Performs the segue if the button has one, else sends the action (sender null: the button, as in Cocoa).
        public void PerformClick(NSObject sender)
        {
            // The sender passed in becomes the action's sender here, while in Cocoa the button
            // itself is always the sender of its action.
            Host.Invoke(SegueDestination != null ? () => Host.PerformSegue(this) : () => SendAction(sender ?? this));
        }
    }

    public class NSTextField : NSControl { }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
        public double MaxValue { get; set; } = 100;
    }

    public class NSImage : NSObject
    {
        public string Name { get; set; }

        // An image for a file Resources/<name> beside the program, else null.
        public static NSImage ImageNamed(string name)
        {
            // Looks only at that file and builds a new object on each call, unlike AppKit, which
            // also searches the app bundle and the named system images and reuses a cached image.
            bool exists = System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", name));
            return exists ? new NSImage { Name = name } : null;
        }
    }

    public class NSTableColumn : NSObject
    {
        public string Identifier { get; set; }
        public string Title { get; set; } = "";
    }

    public abstract class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }

    public abstract class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }

    public class NSTableView : NSControl
    {
        internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();

        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public nint SelectedRow { get; private set; } = -1;

        internal nint RowCount => DataSource?.GetRowCount(this) ?? 0;

        public NSTableColumn[] TableColumns() => Columns.ToArray();

        // A row outside the table leaves the selection as it is.
        public void SelectRow(nint row, bool byExtendingSelection)
        {
            // byExtendingSelection is ignored and only one row is kept selected, while AppKit adds
            // to the selection when it is true.
            if (row >= 0 && row < RowCount)
            {
                SelectedRow = row;
            }
        }

        public void DeselectAll(NSObject sender)
        {
            SelectedRow = -1;
        }

        // Nothing to redraw: only drops a selection that is past the last row.
        public void ReloadData()
        {
            if (SelectedRow >= RowCount)
            {
                SelectedRow = -1;
            }
        }

        /// <summary>
        /// Both index sets are ignored, so this behaves like the whole-table reload.
        /// </summary>
        public void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes) => ReloadData();
    }

    public class NSClipView : NSView
    {
        public NSView DocumentView { get; set; }
    }

    public class NSScrollView : NSView
    {
        public NSClipView ContentView { get; set; }
        public bool HasVerticalScroller { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public bool AutohidesScrollers { get; set; }
    }

    public class NSScroller : NSControl { }

    public class NSViewController : NSResponder
    {
        // Scene data set by the storyboard loader: its customClass and every view built for it.
        internal string SceneClass;
        internal readonly List<NSView> SceneViews = new List<NSView>();
        internal bool ViewLoaded;

        public NSViewController() { }

        public NSViewController(IntPtr handle) : base(handle) { }

        public NSView View { get; set; }
        public virtual string Title { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public NSViewController PresentingViewController { get; internal set; }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }

        // Closes that sheet; one that is not shown is left alone.
        public virtual void DismissViewController(NSViewController viewController)
        {
            Host.Invoke(() => Host.CloseSheet(viewController));
        }

        public virtual void DismissController(NSObject sender)
        {
            Host.Invoke(() =>
            {
                if (sender is NSViewController controller && Host.IsSheet(controller))
                {
                    DismissViewController(controller);
                }
                else if (Host.IsSheet(this))
                {
                    (PresentingViewController ?? this).DismissViewController(this);
                }
            });
        }

        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            Host.Invoke(() => Host.PresentSheet(viewController, this));
        }
    }

    public class NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        : NSObject
    {
        public string Identifier { get; } = identifier;
        public NSObject SourceController { get; } = sourceController;
        public NSObject DestinationController { get; } = destinationController;
    }

    public class NSSavePanel : NSObject
    {
        public string Prompt { get; set; } = "";
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl Url { get; set; }

        // Asks on the console for a folder: the next input line, an empty one cancels. Returns 1 (OK) or 0.
        public nint RunModal()
        {
            Host.Print("[open panel] " + Prompt + ": type a folder (empty line cancels) [start: "
                + DirectoryUrl?.Path + "]");
            string line = Host.ReadPanelLine()?.Trim();
            if (string.IsNullOrEmpty(line))
            {
                return 0;
            }
            // Any typed path is taken, existing or not, file or folder, and CanChooseFiles and
            // CanChooseDirectories are not checked as a real open panel would check them.
            DirectoryUrl = Url = new NSUrl(System.IO.Path.GetFullPath(line), true);
            return 1;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public void ActivateFileViewer(NSUrl[] fileUrls)
        {
            foreach (NSUrl url in fileUrls)
            {
                Host.Print("[NSWorkspace] show in folder: " + url.Path);
            }
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual void OpenUrls(NSApplication application, NSUrl[] urls) { }
    }

    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        public static void Init() { }

        // Runs the console host (Host.cs); does not return.
        public static void Main(string[] args) => Host.Run(args);

        public void Terminate(NSObject sender)
        {
            var notification = new NSNotification("NSApplicationWillTerminateNotification", this);
            // The delegate is called directly: unlike AppKit, no applicationShouldTerminate check
            // is made and nothing is posted to NSNotificationCenter.
            Host.Guard(() => Delegate?.WillTerminate(notification));
            Host.Print("[terminated]");
            Environment.Exit(0);
        }
    }
}
