using System;
using AppKit;
using Foundation;

namespace MelnoDor
{
    // 환경설정 시트: 저장 폴더, 자동 전송, 폴더 선택 표시, 사이트 아이콘
    public partial class SavePathChangeView : NSViewController
    {
        public ViewController Presentor { get; set; }
        public string SetPath { get; set; } = string.Empty;
        public bool AutoDownLoadFlag { get; set; }
        public bool SaveFolderDisplayFlag { get; set; }
        public bool MelnoDorSiteRunFlag { get; set; }
        public bool PathChangeCheck { get; set; }

        public event EventHandler DialogAccepted;

        public SavePathChangeView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            PathText.StringValue = SetPath;
            ShowCheck(AutoDownLoadCheck, AutoDownLoadFlag);
            ShowCheck(SaveFolderDisplayCheck, SaveFolderDisplayFlag);
            ShowCheck(SiteRunCheck, MelnoDorSiteRunFlag);
        }

        // 체크 버튼: Tag 1 => 해제, 2 => 체크
        static void ShowCheck(NSButton button, bool check)
        {
            button.Tag = check ? 2 : 1;
            button.Image = NSImage.ImageNamed(check ? "check_normal_2.jpg" : "check_normal_1.jpg");
        }

        partial void AutoDownLoadCheckClick(NSObject sender)
        {
            AutoDownLoadFlag = !AutoDownLoadFlag;
            ShowCheck(AutoDownLoadCheck, AutoDownLoadFlag);
        }

        partial void SaveFolderDisplayCheckClick(NSObject sender)
        {
            SaveFolderDisplayFlag = !SaveFolderDisplayFlag;
            ShowCheck(SaveFolderDisplayCheck, SaveFolderDisplayFlag);
        }

        partial void SiteRunCheckClick(NSObject sender)
        {
            MelnoDorSiteRunFlag = !MelnoDorSiteRunFlag;
            ShowCheck(SiteRunCheck, MelnoDorSiteRunFlag);
        }

        partial void PathChangeButtonClick(NSObject sender)
        {
            NSOpenPanel dlg = new NSOpenPanel();
            dlg.CanChooseFiles = false;
            dlg.CanChooseDirectories = true;
            dlg.Prompt = "선택";
            dlg.DirectoryUrl = new NSUrl(SetPath, false);

            if (dlg.RunModal() == 1)
            {
                SetPath = dlg.Url.Path;
                PathText.StringValue = SetPath;
                PathChangeCheck = true;
            }
        }

        partial void OkButtonClick(NSObject sender)
        {
            DialogAccepted?.Invoke(this, EventArgs.Empty);
        }

        partial void CancelButtonClick(NSObject sender)
        {
            DismissController(this);
        }
    }
}
