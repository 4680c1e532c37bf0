using AppKit;
using Foundation;

namespace MelnoDor
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public override void DidFinishLaunching(NSNotification notification)
        {
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        // 웹 페이지의 링크(melnodor://...?param=...)로 열림: ViewController.GetParameters 로 넘긴다
        public override void OpenUrls(NSApplication application, NSUrl[] urls)
        {
            foreach (NSUrl url in urls)
            {
                NSNotificationCenter.DefaultCenter.PostNotificationName("viewController", url);
            }
        }
    }
}
