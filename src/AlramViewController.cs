using System;
using AppKit;
using Foundation;

namespace MelnoDor
{
    // 알림 시트: 제목과 내용("||" 는 줄바꿈), 확인 / 예 / 아니오
    public partial class AlramViewController : NSViewController
    {
        string _info = string.Empty;

        public ViewController Presentor { get; set; }

        public event EventHandler DialogAccepted;
        public event EventHandler DialogYesAccepted;
        public event EventHandler DialogNoAccepted;

        public AlramViewController(IntPtr handle) : base(handle)
        {
        }

        public string SetInfo
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                if (InfoText != null)
                {
                    InfoText.StringValue = _info.Replace("||", "\n");
                }
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            InfoText.StringValue = _info.Replace("||", "\n");
        }

        partial void OkButtonClick(NSObject sender)
        {
            DialogAccepted?.Invoke(this, EventArgs.Empty);
            DismissController(this);
        }

        partial void YesButtonClick(NSObject sender)
        {
            DialogYesAccepted?.Invoke(this, EventArgs.Empty);
            DismissController(this);
        }

        partial void NoButtonClick(NSObject sender)
        {
            DialogNoAccepted?.Invoke(this, EventArgs.Empty);
            DismissController(this);
        }
    }
}
