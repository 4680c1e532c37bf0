// Stand-in for Apple's Foundation framework (Xamarin.Mac binding), which exists only on macOS:
// plain managed classes with the same names and signatures, enough for MelnoDor to run on Linux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        public NSObject() { }

        /// <summary>
        /// The handle is ignored, and Dispose releases nothing, because no native object stands
        /// behind this one.
        /// </summary>
        public NSObject(IntPtr handle) { }

        public NSObject Self => this;

        // Runs the action on the main thread and waits for it (inline there, or when no host runs).
        public void InvokeOnMainThread(Action action) => Host.Invoke(action);

        public virtual void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) { }
    }

    public class NSString(string value) : NSObject
    {
        public override string ToString() => value;

        public static implicit operator NSString(string value) => value == null ? null : new NSString(value);
    }

    public class NSNotification(string name, NSObject obj) : NSObject
    {
        public NSObject Object { get; } = obj;
        public string Name { get; } = name;
    }

    public class NSNotificationCenter : NSObject
    {
        private sealed class Observer : NSObject
        {
            public string Name;
            public NSObject FromObject;
            public Action<NSNotification> Notify;
        }

        private readonly List<Observer> observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
        {
            var observer = new Observer { Name = aName?.ToString(), FromObject = fromObject, Notify = notify };
            lock (observers)
            {
                observers.Add(observer);
            }
            return observer;
        }

        // Calls every observer of that name synchronously on the calling thread.
        public void PostNotificationName(string aName, NSObject anObject)
        {
            Observer[] matching;
            lock (observers)
            {
                matching = observers.Where(o => (o.Name == null || o.Name == aName)
                    && (o.FromObject == null || o.FromObject == anObject)).ToArray();
            }
            var notification = new NSNotification(aName, anObject);
            foreach (Observer observer in matching)
            {
                observer.Notify?.Invoke(notification);
            }
        }
    }

    public class NSUrl : NSObject
    {
        private readonly string text;
        private readonly string filePath;

        public NSUrl(string urlString)
        {
            text = urlString;
        }

        // A file URL for a path.
        public NSUrl(string path, bool isDir)
        {
            filePath = path;
            // The path is neither percent-escaped nor given a trailing slash for isDir, as a Cocoa
            // file URL would be.
            text = "file://" + path;
        }

        public string Path => filePath ?? (Uri.TryCreate(text, UriKind.Absolute, out Uri uri)
            ? Uri.UnescapeDataString(uri.AbsolutePath) : null);

        public string AbsoluteString => text;

        public override string ToString() => text;
    }

    // Settings kept in ~/.NSUserDefaults, one "key=value" line each (\n, \r, \\ escaped), shared by all instances.
    public class NSUserDefaults : NSObject
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// Every read and write goes straight to this file with no in-memory cache, unlike the
        /// Cocoa defaults system.
        /// </summary>
        private static string FilePath => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".NSUserDefaults");

        public void SetString(string value, string defaultName)
        {
            lock (FileLock)
            {
                Dictionary<string, string> values = Load();
                if (value == null)
                {
                    values.Remove(defaultName);
                }
                else
                {
                    values[defaultName] = value;
                }
                // written whole, then moved over the old file: another instance never reads half a file
                string written = FilePath + "." + Environment.ProcessId;
                File.WriteAllLines(written, values.Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
                File.Move(written, FilePath, true);
            }
        }

        public string StringForKey(string defaultName)
        {
            lock (FileLock)
            {
                return Load().TryGetValue(defaultName, out string value) ? value : null;
            }
        }

        private static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            foreach (string line in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : Array.Empty<string>())
            {
                int split = line.IndexOf('=');
                if (split >= 0)
                {
                    values[Unescape(line.Substring(0, split))] = Unescape(line.Substring(split + 1));
                }
            }
            return values;
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s) => Regex.Replace(s, @"\\(.)",
            m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value);
    }

    public class NSIndexSet(int value) : NSObject
    {
        /// <summary>
        /// Holds a single index only, where the Cocoa class holds a set of indexes.
        /// </summary>
        public nuint FirstIndex { get; } = (nuint)value;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute(string name) : Attribute
    {
        public RegisterAttribute() : this(null) { }

        public string Name { get; set; } = name;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class OutletAttribute(string name) : Attribute
    {
        public OutletAttribute() : this(null) { }

        public string Name { get; set; } = name;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute(string selector) : Attribute
    {
        public ActionAttribute() : this(null) { }

        public string Selector { get; set; } = selector;
    }
}
