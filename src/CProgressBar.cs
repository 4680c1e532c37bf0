using AppKit;

namespace MelnoDor
{
    // 목록의 진행 막대: 값과 크기/퍼센트 글자
    public class CProgressBar : NSProgressIndicator
    {
        readonly NSTextField _textInfo = new NSTextField();

        public CProgressBar()
        {
            AddSubview(_textInfo);
        }

        public void SetProgressValue(double value)
        {
            DoubleValue = value;
        }

        public void SetProgressTextInfo(string text)
        {
            _textInfo.StringValue = text;
        }

        public string GetProgressTextInfo()
        {
            return _textInfo.StringValue;
        }
    }
}
