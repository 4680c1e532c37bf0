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
    [Register ("ViewController")]
    partial class ViewController
    {
        [Outlet]
        AppKit.NSButton AlramViewButton { get; set; }

        [Outlet]
        AppKit.NSClipView ContentsViewer { get; set; }

        [Outlet]
        AppKit.NSButton DownLoadButton { get; set; }

        [Outlet]
        AppKit.NSTableView ListCtrl { get; set; }

        [Outlet]
        AppKit.NSButton PCExit { get; set; }

        [Outlet]
        AppKit.NSButton ProgramExit { get; set; }

        [Outlet]
        AppKit.NSScroller ScrollerViewerHeight { get; set; }

        [Outlet]
        AppKit.NSScrollView ScrollViewer { get; set; }

        [Outlet]
        AppKit.NSTextField StaticAllPercent { get; set; }

        [Outlet]
        AppKit.NSTextField StaticDownSize { get; set; }

        [Outlet]
        AppKit.NSTextField StaticFileCount { get; set; }

        [Outlet]
        AppKit.NSTextField StaticPathLabel { get; set; }

        [Outlet]
        AppKit.NSTextField StaticPercent { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator StaticProgressBar { get; set; }

        [Outlet]
        AppKit.NSTextField StaticSpeed { get; set; }

        [Outlet]
        AppKit.NSTextField StaticTimeOver { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator TotalProgressBar { get; set; }

        [Action ("CompleteFileDeleteButtonClick:")]
        partial void CompleteFileDeleteButtonClick (Foundation.NSObject sender);

        [Action ("DownLoadButtonClick:")]
        partial void DownLoadButtonClick (Foundation.NSObject sender);

        [Action ("HelpViewButtonClick:")]
        partial void HelpViewButtonClick (Foundation.NSObject sender);

        [Action ("ListCtrlClick:")]
        partial void ListCtrlClick (Foundation.NSObject sender);

        [Action ("ListItemEndMoveDown:")]
        partial void ListItemEndMoveDown (Foundation.NSObject sender);

        [Action ("ListItemFirstMoveUp:")]
        partial void ListItemFirstMoveUp (Foundation.NSObject sender);

        [Action ("ListItemMoveDown:")]
        partial void ListItemMoveDown (Foundation.NSObject sender);

        [Action ("ListItemMoveUp:")]
        partial void ListItemMoveUp (Foundation.NSObject sender);

        [Action ("PCExitButton:")]
        partial void PCExitButton (Foundation.NSObject sender);

        [Action ("PlayButtonClick:")]
        partial void PlayButtonClick (Foundation.NSObject sender);

        [Action ("ProgramExitButton:")]
        partial void ProgramExitButton (Foundation.NSObject sender);

        [Action ("SaveFolderOpenClick:")]
        partial void SaveFolderOpenClick (Foundation.NSObject sender);

        [Action ("SelectFileDeleteButtonClick:")]
        partial void SelectFileDeleteButtonClick (Foundation.NSObject sender);

        [Action ("SettingButtonClick:")]
        partial void SettingButtonClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (AlramViewButton != null) {
                AlramViewButton.Dispose ();
                AlramViewButton = null;
            }

            if (ContentsViewer != null) {
                ContentsViewer.Dispose ();
                ContentsViewer = null;
            }

            if (DownLoadButton != null) {
                DownLoadButton.Dispose ();
                DownLoadButton = null;
            }

            if (ListCtrl != null) {
                ListCtrl.Dispose ();
                ListCtrl = null;
            }

            if (PCExit != null) {
                PCExit.Dispose ();
                PCExit = null;
            }

            if (ProgramExit != null) {
                ProgramExit.Dispose ();
                ProgramExit = null;
            }

            if (ScrollerViewerHeight != null) {
                ScrollerViewerHeight.Dispose ();
                ScrollerViewerHeight = null;
            }

            if (ScrollViewer != null) {
                ScrollViewer.Dispose ();
                ScrollViewer = null;
            }

            if (StaticAllPercent != null) {
                StaticAllPercent.Dispose ();
                StaticAllPercent = null;
            }

            if (StaticDownSize != null) {
                StaticDownSize.Dispose ();
                StaticDownSize = null;
            }

            if (StaticFileCount != null) {
                StaticFileCount.Dispose ();
                StaticFileCount = null;
            }

            if (StaticPathLabel != null) {
                StaticPathLabel.Dispose ();
                StaticPathLabel = null;
            }

            if (StaticPercent != null) {
                StaticPercent.Dispose ();
                StaticPercent = null;
            }

            if (StaticProgressBar != null) {
                StaticProgressBar.Dispose ();
                StaticProgressBar = null;
            }

            if (StaticSpeed != null) {
                StaticSpeed.Dispose ();
                StaticSpeed = null;
            }

            if (StaticTimeOver != null) {
                StaticTimeOver.Dispose ();
                StaticTimeOver = null;
            }

            if (TotalProgressBar != null) {
                TotalProgressBar.Dispose ();
                TotalProgressBar = null;
            }
        }
    }
}
