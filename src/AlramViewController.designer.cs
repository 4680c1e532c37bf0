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
    [Register ("AlramViewController")]
    partial class AlramViewController
    {
        [Outlet]
        AppKit.NSTextField InfoText { get; set; }

        [Action ("NoButtonClick:")]
        partial void NoButtonClick (Foundation.NSObject sender);

        [Action ("OkButtonClick:")]
        partial void OkButtonClick (Foundation.NSObject sender);

        [Action ("YesButtonClick:")]
        partial void YesButtonClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (InfoText != null) {
                InfoText.Dispose ();
                InfoText = null;
            }
        }
    }
}
