using System;
using System.Collections.Generic;
using AppKit;

namespace MelnoDor
{
    // 다운로드 목록: 행 번호 또는 보드 파일 인덱스(nBoardFileIndex)로 찾는다
    public class DownContentsTabelDataSource : NSTableViewDataSource
    {
        public List<PDOWNCONTEXT> Contents { get; set; } = new List<PDOWNCONTEXT>();

        public override nint GetRowCount(NSTableView tableView)
        {
            return Contents.Count;
        }

        public PDOWNCONTEXT GetContents(int row)
        {
            return Contents[row];
        }

        public PDOWNCONTEXT GetContents(ulong nBoardFileIndex)
        {
            return Contents.Find(x => x.nBoardFileIndex == nBoardFileIndex);
        }

        public void SetContents(PDOWNCONTEXT pFile, int row)
        {
            Contents[row] = pFile;
        }

        public void SetContents(PDOWNCONTEXT pFile)
        {
            int row = Contents.FindIndex(x => x.nBoardFileIndex == pFile.nBoardFileIndex);
            if (row != -1)
            {
                Contents[row] = pFile;
            }
        }

        public PDOWNCONTEXT GetDownContextBoardByNo(ulong nFileNo)
        {
            return Contents.Find(x => x.nFileNo == nFileNo);
        }

        // 전송중(1)인 파일 수
        public int DownCount()
        {
            return Contents.FindAll(x => x.nDownState == 1).Count;
        }

        // 받을 파일이 남았는지 (Set_Down_Start 가 고르는 상태)
        public bool nextContentsDownCheck()
        {
            int[] waiting = { 100, 0, 2, 8, 9, 5555, 20, 9998, 9999 };
            return Contents.Exists(x => Array.IndexOf(waiting, x.nDownState) != -1);
        }

        // 전송중인 파일이 그리드로 받는 중이면 true, 파일 서버에서 직접 받는 중이면 false
        public bool GetDownLoadMode()
        {
            return Contents.Exists(x => x.nDownState == 1 && !x.bGridCheck);
        }

        // 직접 받는 파일의 지금까지 받은 크기
        public ulong GetDownloadFTPRcvOldData()
        {
            return Contents.Find(x => x.nDownState == 1).nFileSizeEnd;
        }

        // 직접 받는 파일의 1초 전 크기: 두 값의 차가 초당 속도
        public ulong GetDownloadFTPRcvSpeed()
        {
            return Contents.Find(x => x.nDownState == 1).nFTPSizeEnd;
        }
    }
}
