using AppKit;

namespace MelnoDor
{
    // 목록의 칸: 0 파일명, 1 상태, 2 진행 막대, 3 속도
    public class DownContentsTableDelegate : NSTableViewDelegate
    {
        readonly DownContentsTabelDataSource _dataSource;

        public DownContentsTableDelegate(ViewController controller, DownContentsTabelDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            PDOWNCONTEXT pFile = _dataSource.Contents[(int)row];
            NSTextField view = new NSTextField();

            switch (tableColumn.Identifier)
            {
                case "Progress":
                    return pFile.cProgressBar;
                case "Status":
                    view.StringValue = ViewController.SetItemStatus(pFile.nDownState);
                    break;
                case "Speed":
                    view.StringValue = pFile.nDownSpeedInfo ?? string.Empty;
                    break;
                default:
                    view.StringValue = Utils.ByteToString(pFile.pFileName);
                    break;
            }
            return view;
        }
    }
}
