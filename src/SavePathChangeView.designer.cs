// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace MelnoDor
{
    [Register ("SavePathChangeView")]
    partial class SavePathChangeView
    {
        [Outlet]
        AppKit.NSButton AutoDownLoadCheck { get; set; }

        [Outlet]
        AppKit.NSTextField PathText { get; set; }

        [Outlet]
        AppKit.NSButton SaveFolderDisplayCheck { get; set; }

        [Outlet]
        AppKit.NSButton SiteRunCheck { get; set; }

        [Action ("AutoDownLoadCheckClick:")]
        partial void AutoDownLoadCheckClick (Foundation.NSObject sender);

        [Action ("CancelButtonClick:")]
        partial void CancelButtonClick (Foundation.NSObject sender);

        [Action ("OkButtonClick:")]
        partial void OkButtonClick (Foundation.NSObject sender);

        [Action ("PathChangeButtonClick:")]
        partial void PathChangeButtonClick (Foundation.NSObject sender);

        [Action ("SaveFolderDisplayCheckClick:")]
        partial void SaveFolderDisplayCheckClick (Foundation.NSObject sender);

        [Action ("SiteRunCheckClick:")]
        partial void SiteRunCheckClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (AutoDownLoadCheck != null) {
                AutoDownLoadCheck.Dispose ();
                AutoDownLoadCheck = null;
            }

            if (PathText != null) {
                PathText.Dispose ();
                PathText = null;
            }

            if (SaveFolderDisplayCheck != null) {
                SaveFolderDisplayCheck.Dispose ();
                SaveFolderDisplayCheck = null;
            }

            if (SiteRunCheck != null) {
                SiteRunCheck.Dispose ();
                SiteRunCheck = null;
            }
        }
    }
}
