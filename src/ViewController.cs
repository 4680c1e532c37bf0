/*
 * Runs a macOS download window. GetParameters decodes a URL notification into one request per
 * item, and InitCommand parses each request, restarts the server ping and sends an auth message
 * through NetWork. Once the login reply sets m_bAuth, a timer sends the queued list requests. The
 * OnResult_ handlers then add rows and step each file through pre-download, download and
 * download-info replies until a worker thread fetches it through libmgrid or plain HTTP. Every
 * decision reads the integer nDownState of each row in _dataSource, and widget work goes through
 * InvokeOnMainThread. _callMode is set before AlramViewButton is clicked, and the AlramView segue
 * reads it.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using AppKit;
using System.Diagnostics;
using System.Timers;
using System.Text.RegularExpressions;
using AVFoundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoDor
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Both are rebuilt by every ViewDidAppear with this controller passed in. Because they are
        /// static, the NetWork and Works made for the latest controller replace earlier ones for
        /// every instance of the class.
        /// </summary>
        public static Works _works;
        public static NetWork _netWork;
        public static AlramViewController _alram;
        /// <summary>
        /// Set true in this class only by OnResult_Login on an auth result. timer_FileListREQ keeps
        /// the queued list requests until it is true, and after more than 100 ticks without it
        /// restarts the init and retry timers.
        /// </summary>
        public bool m_bAuth;
        /// <summary>
        /// Gate shared by the start and stop paths. Set_Down_Start proceeds only while it is false
        /// and then sets it; Set_Down_Stop resets flags and labels only while it is true. The start
        /// paths first set it true and then clear it for each pending row they find, so
        /// Set_Down_Start can run.
        /// </summary>
        public bool m_bDownStart;
        public bool m_AutoDownStart;
        /// <summary>
        /// Dialog selector read by the AlramView case of PrepareForSegue. Set it before
        /// AlramViewButton.PerformClick, because the segue reads whatever value is current at that
        /// moment. A value with no case leaves the dialog with only its Presentor set.
        /// </summary>
        public int _callMode;
        /// <summary>
        /// Reset to 0 by SplitTokenFromEncodedString and sent as nUID in the DOWNINFO message.
        /// </summary>
        public int m_pUID;

        /// <summary>
        /// Each timer is created by SetTimer and stopped by KillTimer. With no synchronizing
        /// object, Elapsed handlers run on pool threads, which is why handler code marshals widget
        /// work to the main thread. SetTimer overwrites the field without stopping an earlier
        /// instance, so KillTimer is paired with SetTimer where a timer of that kind may already be
        /// running.
        /// </summary>
        public static System.Timers.Timer _timerInit;
        public static System.Timers.Timer _timerUseTime;
        public static System.Timers.Timer _timerFileListREQ;
        public static System.Timers.Timer _timerExitCheck;
        public static System.Timers.Timer _timerAutoStart;
        public static System.Timers.Timer _timerServerPing;
        public static System.Timers.Timer _timerRetryDelayCheck; 
        public static System.Timers.Timer _timerUpdateData;
        public static System.Timers.Timer _timerUpdateDataForce;
        public static System.Timers.Timer _timerReDawControl;
        public static System.Timers.Timer _timerRequestDownload;
        public static System.Timers.Timer _timerRequestDownload2;
        public static System.Timers.Timer _timerDownladStart;
        public static System.Timers.Timer _timerFilteringStatus;

        /// <summary>
        /// Both are cleared by InitCommand when the parameter cannot be parsed.
        /// </summary>
        public bool m_bInitRunning;
        public bool m_bTheadWorking;

        /// <summary>
        /// Set by Set_Down_Stop and cleared by Set_Down_Start. While m_bStopFlag is true,
        /// ReSetTransInfo shows zero time and speed instead of computing them.
        /// </summary>
        public bool m_bAbort;
        public bool m_bStopFlag;
        /// <summary>
        /// Set by NonExploerClient from the last '#&lt;' field of a product string: 1 when that
        /// field is "1", otherwise 2.
        /// </summary>
        public int m_FreeMode;

        public int m_nKGridPort;
        public int m_strFilteringCheck;

        public bool m_bGradeCheck;

        public int m_nCompleteFileCount;
        /// <summary>
        /// Counts file-list timer ticks spent waiting for m_bAuth. It is reset when the timer fires
        /// with auth set, or when the restart threshold is passed.
        /// </summary>
        public int m_nAddItemTimerCount;
        /// <summary>
        /// Running totals over the rows. AddItemToItemText adds each row's nFileSizeReal and one to
        /// the count, and both delete handlers subtract them. ReSetTransInfo divides by the byte
        /// total for the overall percentage and the remaining time.
        /// </summary>
        public ulong m_nFileSizeTotal;
        public int m_nFileCount;

        /// <summary>
        /// Bytes per second chosen by ReSetTransInfo, either from the HTTP fetcher or from the
        /// native library. Zero skips the remaining-time calculation.
        /// </summary>
        public ulong m_nTransSpeed;
        public PDOWNCONTEXT m_nFTPCurrent;
        public bool m_ftpServerIngStatus;

        /// <summary>
        /// Taken from the first two parameter tokens, then overwritten from the login reply in
        /// OnResult_Login.
        /// </summary>
        public string m_UserID = string.Empty;
        public string m_UserPW = string.Empty;
        public string getChangePath = string.Empty;

        public string _testStrParameter = "4E 44 67 73 4D 54 49 30 4C 44 45 79 4E 43 77 78 4D 6A 51 73 4D 54 49 30 4C 44 55 77 4C 44 45 79 4E 43 77 78 4D 6A 51 73 4E 44 6B 73 4D 54 49 30 4C 44 45 79 4E 43 77 31 4D 43 77 31 4E 79 77 31 4E 69 77 31 4E 43 77 31 4E 79 77 31 4E 53 77 31 4E 69 77 30 4F 53 77 78 4D 6A 51 73 4D 54 49 30 4C 44 55 77 4C 44 51 34 4C 44 51 35 4C 44 55 79 4C 44 55 7A 4C 44 55 78 4C 44 55 77 4C 44 55 32 4C 44 51 35 4C 44 45 79 4E 43 77 78 4D 6A 51 73 4E 44 67 73 4D 54 49 30 4C 44 45 79 4E 43 77 30 4F 53 77 32 4E 69 77 30 4F 53 77 31 4E 69 77 31 4D 53 77 32 4E 79 77 32 4E 69 77 32 4E 69 77 31 4E 69 77 32 4E 79 77 31 4E 69 77 30 4F 43 77 31 4E 79 77 31 4E 43 77 31 4E 53 77 31 4E 43 77 32 4E 79 77 31 4D 53 77 31 4E 69 77 32 4E 53 77 31 4D 43 77 32 4E 79 77 33 4D 43 77 32 4E 79 77 32 4F 53 77 31 4E 43 77 31 4E 43 77 31 4E 43 77 32 4E 69 77 32 4E 53 77 31 4D 69 77 31 4D 79 77 33 4D 43 77 31 4D 43 77 30 4F 53 77 32 4E 79 77 32 4E 53 77 32 4E 53 77 31 4D 69 77 31 4E 69 77 30 4D 69 77 78 4D 6A 51 73 4D 54 49 30 4C 44 45 78 4E 69 77 78 4D 44 45 73 4D 54 45 77 4C 44 51 32 4C 44 45 77 4F 53 77 78 4D 54 63 73 4F 54 63 73 4D 54 41 77 4C 44 59 30 4C 44 55 31 4C 44 55 77 4C 44 51 35 4C 44 55 33 4C 44 6B 33 4C 44 45 77 4E 79 77 35 4E 79 77 78 4D 44 63 25 33 64 "; // 다운로드 폴더 이동시 테스트 (넷타입 파라메터 필요)

        /// <summary>
        /// Filled from parameter tokens 2 to 6 by SplitTokenFromEncodedString. m_sServerFree is a
        /// copy of m_sFree, and AddItemToItemText checks it for "0" or "1"; m_sTime is set only
        /// when the last token has an '&amp;' part.
        /// </summary>
        public string m_sType = string.Empty;
        public string m_sIdx = string.Empty;
        public string m_sIdx_ = string.Empty;
        public string m_sFree = string.Empty;
        public string m_sFlag = string.Empty;
        public string m_sTime = string.Empty;
        public string m_sServerFree = string.Empty;
        /// <summary>
        /// Set to "1" after the settings dialog changes the save path. OnResult_DownLoadPre then
        /// rebuilds each file's save and full paths under m_rPathBasic.
        /// </summary>
        public string m_strFolderChange = string.Empty;

        /// <summary>
        /// Rows shown in ListCtrl. Each update writes a row back with SetContents and then re-binds
        /// the table's DataSource and a new delegate, so the table reads the current list.
        /// </summary>
        public DownContentsTabelDataSource _dataSource = new DownContentsTabelDataSource();
                                            
        /// <summary>
        /// Product strings waiting to be sent as LOAD_DOWNLIST. NonExploerClient adds a string only
        /// when no equal one is queued, and timer_FileListREQ clears the list after sending.
        /// </summary>
        List<string> m_FileListArray = new List<string>();
        /// <summary>
        /// Passed by reference to _works.Init before each auth attempt.
        /// </summary>
        List<string> m_arrServerList = new List<string>();

        /// <summary>
        /// Settings query address, rebuilt from the free flag each time a parameter is parsed.
        /// </summary>
        internal string _getServerInfo = string.Empty;
        /// <summary>
        /// Save folder settings. RegRead resets both to the app folder, FileToListSet and the
        /// settings dialog change them, and RegWrite stores them.
        /// </summary>
        private string m_rPathBasic = string.Empty;
        private string m_rPathLast = string.Empty;
        /// <summary>
        /// Option strings kept as "0" or "1" and stored by RegWrite. RegRead supplies defaults when
        /// a stored value is null or empty.
        /// </summary>
        private string m_rDownExitCheck = string.Empty;
        private string m_rDownAutoTrans = string.Empty;
        private string m_rDisplaySiteIcon = string.Empty;
        private string m_folderDisplay = string.Empty; // 폴더 경로 표시

        private string m_rPCExit = string.Empty; //파일 전송 완료시 PC 종료 확인


        public PDOWNCONTEXT GetSelectContents
        {
            get
            {
                return _getSelectContents;
            }
            set
            {
                _getSelectContents = value;
            }
        }
        PDOWNCONTEXT _getSelectContents;
        /// <summary>
        /// Holds the context returned by FileToListSet for the last item reply.
        /// </summary>
        private PDOWNCONTEXT pProcessFile;


        /// <summary>
        /// True while _downloadProc is fetching. The reorder and delete handlers refuse to move
        /// rows while it is set, and ReSetTransInfo uses it to pick the speed source.
        /// </summary>
        bool m_nDownloading;
        /// <summary>
        /// Per-second rate measured by _downloadProc and zeroed when a fetch starts. A non-zero
        /// value makes ReSetTransInfo use the HTTP branch of its speed choice.
        /// </summary>
        ulong m_nFTPDownRecvSize;
        /// <summary>
        /// Loop flag for StartMGridDownlad's polling loop. It is cleared on completion, on failure
        /// and after the loop ends.
        /// </summary>
        bool m_bRunning;
        /// <summary>
        /// Latest values parsed from the native status JSON by ParsingDownInfo; the speed has
        /// already been multiplied by 1024 when it is stored.
        /// </summary>
        double m_getSpeed;
        ulong m_CurrentFileSize;
        ulong m_ReceiveSize;

        /// <summary>
        /// Set once any item string contains "ADT" and not cleared in this class, so every later
        /// item is read with the ADT field layout.
        /// </summary>
        private bool m_adtCheck;
        /// <summary>
        /// Counts from the last completeFileTrans pass, shown in the completion dialogs 30 to 32.
        /// </summary>
        private int nCountComplete;
        private int nCountFailed;

        /// <summary>
        /// Native calls into libmgrid with the C calling convention. stopDownload ends the current
        /// native transfer. startDownload takes an ANSI JSON job and returns a status whose
        /// negative values mean failure. getDownInfo returns a pointer to an ANSI JSON status,
        /// which ParsingDownInfo reads.
        /// </summary>
        [DllImport("libmgrid.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int stopDownload();

        [DllImport("libmgrid.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr startDownload(IntPtr json);

        [DllImport("libmgrid.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getDownInfo();

        /// <summary>
        /// RegRead forces this to 0, which satisfies FileToListSet's condition for adding items.
        /// </summary>
        uint m_rDownAddItemPath;
        /// <summary>
        /// Most recent decoded parameter. GetParameters replaces it with each per-item string while
        /// it splits a batch.
        /// </summary>
        string GetParameterArgmunts = string.Empty;
        /// <summary>
        /// Every accepted per-item parameter string. GetParameters skips strings already contained
        /// in an entry, and SplitTokenFromEncodedString looks requests up here by exact match.
        /// </summary>
        List<string> getParameterInfo = new List<string>();
        public const int WTS_CURRENT_SESSION = -1;

        /// <summary>
        /// When auto transfer is "0", the first DownLoadButtonClick only sets this flag and starts
        /// nothing; later clicks start or stop as usual.
        /// </summary>
        bool m_bFirstDownCheck;

        /// <summary>
        /// Set true by GetParameters for each notification and cleared by the first FileToListSet
        /// call, so only the first item reply after a notification can show the folder panel.
        /// </summary>
        bool m_bDisplayFolderOpen; // 폴더 다운로드의 경우 폴더를 선택하는 화면에서 0초에 팝업을 없게 하기 위해 추가함


        public ViewController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Registers GetParameters for notifications named "viewController". The notification
        /// object is expected to be an NSUrl; any other object fails the cast inside GetParameters'
        /// try block and is ignored.
        /// </summary>
        public override void ViewDidLoad()
        {
            // Download event param passing
            NSNotificationCenter.DefaultCenter.AddObserver(new NSString("viewController"), GetParameters);

            base.ViewDidLoad();
        }

        /// <summary>
        /// Each appearance makes sure the app folder exists, loads the settings, and creates new
        /// NetWork and Works objects before showing the save path.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            

            // The folder must exist before LogInfo appends to its log file and before downloads
            // are saved under it.
            DirectoryInfo df = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/MelnoDor/");
            if (!df.Exists)
            {
                df.Create();
            }

            // RegRead runs first so that m_rPathLast is set when the label is filled below.
            RegRead();
            _netWork = new NetWork(this);
            _works = new Works(this);

            StaticPathLabel.StringValue = m_rPathLast;
        }
        
        // Download event param passing
        public async void GetParameters(NSNotification notification)
        {
            // Lets the first item reply caused by this notification show the folder picker in
            // FileToListSet.
            m_bDisplayFolderOpen = true;
            try
            {
                // Only the text between the first and second '=' is kept. An encoded '=' survives
                // because it is still written as %3D at this point.
                string[] words = ((NSUrl)notification.Object).ToString().Split('=');
                string getValue = words[1];
                getValue = getValue.Replace("%3D", "=");
                // Base64 decoding, then the Utils ASCII and cross-string conversions, turn the
                // payload into space-separated parameter text.
                getValue = Utils.Base64Decoding(getValue);
                getValue = Utils.AsciiToString(getValue);
                getValue = Utils.ConvertCrossString(getValue); //변환작업

                GetParameterArgmunts = getValue;

                // In a multi-item request both index tokens carry comma lists, so halving the
                // comma total gives the number of extra items. One comma yields 0 and is treated
                // as a single item; "10,11" with "20,21" gives two commas and a count of 1.
                int count = Regex.Matches(GetParameterArgmunts, ",").Count;  //다운로드 항목체크(",")
                count /= 2;
                if (count == 0)//한개만 받았을경우
                {
                    // Duplicate check by substring: a string contained in any stored entry is
                    // ignored, so the same request arriving twice is started once.
                    int foundIndex = getParameterInfo.FindIndex(delegate (string x)
                    {
                        return x.Contains(GetParameterArgmunts);
                    });
                    if (foundIndex == -1)
                    {
                        getParameterInfo.Add(GetParameterArgmunts);
                        InitCommand(GetParameterArgmunts);
                    }
                }
                else
                {
                    // Tokens 3 and 4 are parallel comma lists. If the first list is longer than
                    // the second, indexing throws and the catch ends processing, keeping the items
                    // already started.
                    string[] splitValue = GetParameterArgmunts.Split(" ");
                    string[] idx = splitValue[3].Split(",");
                    string[] idx_ = splitValue[4].Split(",");
                 

                    for (int i = 0; i < idx.Length; i++)
                    {
                        // Rebuilds a one-item request. For example, "id pw t 10,11 20,21 f g"
                        // yields "id pw t 10 20 f g " and then "id pw t 11 21 f g ", each with a
                        // trailing space.
                        GetParameterArgmunts = splitValue[0] + " " + splitValue[1] + " " + splitValue[2] + " " + idx[i] + " " + idx_[i] + " " + splitValue[5] + " " + splitValue[6] + " ";
                       
                        int foundIndex = getParameterInfo.FindIndex(delegate (string x)
                        {
                            return x.Contains(GetParameterArgmunts);
                        });
                        if (foundIndex == -1)
                        {
                            getParameterInfo.Add(GetParameterArgmunts);
                            InitCommand(GetParameterArgmunts);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public void ReLoadTable()
        {

        }

        public void UpdateLoadTable()
        {
            ListCtrl.ReloadData();
        }

        public override void DismissViewController(NSViewController viewController)
        {
            base.DismissViewController(viewController);
        }
            
        /// <summary>
        /// Creates and starts a new timer of the given kind. Interval is in milliseconds, so the
        /// value named sec fires every 1000 ms for one second, every 1500 ms for the list timer,
        /// and almost at once for 10. Timers repeat by default, so one-shot handlers call KillTimer
        /// first. A kind with no case starts nothing.
        /// </summary>
        public void SetTimer(ONTIMER type, int sec)
        {
            switch (type)
            {
                case ONTIMER.DEF_TIMER_INI:
                    // Only the init and file-list cases also set Enabled; Start alone already
                    // enables a timer.
                    _timerInit = new System.Timers.Timer();
                    _timerInit.Interval = sec;
                    _timerInit.Elapsed += new ElapsedEventHandler(timer_Init);
                    _timerInit.Enabled = true;
                    _timerInit.Start();
                    break;    
                case ONTIMER.DEF_TIMER_UESR_TIME:
                    _timerUseTime = new System.Timers.Timer();
                    _timerUseTime.Interval = sec;
                    _timerUseTime.Elapsed += new ElapsedEventHandler(timer_UserTime);
                    _timerUseTime.Start();
                    break;
                case ONTIMER.DEF_TIMER_EXIT_CHECK:
                    _timerExitCheck = new System.Timers.Timer();
                    _timerExitCheck.Interval = sec;
                    _timerExitCheck.Elapsed += new ElapsedEventHandler(timer_ExitCheck);
                    _timerExitCheck.Start();
                    break;
                case ONTIMER.DEF_TIMER_AUTO_START:
                    _timerAutoStart = new System.Timers.Timer();
                    _timerAutoStart.Interval = sec;
                    _timerAutoStart.Elapsed += new ElapsedEventHandler(timer_AutoStart);
                    _timerAutoStart.Start();
                    break;
                case ONTIMER.DEF_TIMER_FILELIST_REQ:
                    _timerFileListREQ = new System.Timers.Timer();
                    _timerFileListREQ.Interval = sec;
                    _timerFileListREQ.Elapsed += new ElapsedEventHandler(timer_FileListREQ);
                    _timerFileListREQ.Enabled = true;
                    _timerFileListREQ.Start();
                    break;
                case ONTIMER.DEF_TIMER_SERVER_PING:
                    _timerServerPing = new System.Timers.Timer();
                    _timerServerPing.Interval = sec;
                    _timerServerPing.Elapsed += new ElapsedEventHandler(timer_ServerPing);
                    _timerServerPing.Start();
                    break;
                    case ONTIMER.DEF_TIMER_RETRYDELAY_CHECK:
                    _timerRetryDelayCheck = new System.Timers.Timer();
                    _timerRetryDelayCheck.Interval = sec;
                    _timerRetryDelayCheck.Elapsed += new ElapsedEventHandler(timer_RetryDelayCheck);
                    _timerRetryDelayCheck.Start();
                    break;
                case ONTIMER.DEF_TIMER_UPDATE_DATA:
                    _timerUpdateData = new System.Timers.Timer();
                    _timerUpdateData.Interval = sec;
                    _timerUpdateData.Elapsed += new ElapsedEventHandler(timer_UpdateData);
                    _timerUpdateData.Start();
                    break;

                case ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE:
                    _timerUpdateDataForce = new System.Timers.Timer();
                    _timerUpdateDataForce.Interval = sec;
                    _timerUpdateDataForce.Elapsed += new ElapsedEventHandler(timer_UpdateDataForce);
                    _timerUpdateDataForce.Start();
                    break;
                case ONTIMER.DEF_TIMER_REQUEST_DEDOWNLOAD:
                    _timerRequestDownload = new System.Timers.Timer();
                    _timerRequestDownload.Interval = sec;
                    _timerRequestDownload.Elapsed += new ElapsedEventHandler(timer_RequestDeDownload);
                    _timerRequestDownload.Start();
                    break;
                case ONTIMER.DEF_TIMER_REQUEST_DEDOWNLOAD2:
                    _timerRequestDownload2 = new System.Timers.Timer();
                    _timerRequestDownload2.Interval = sec;
                    _timerRequestDownload2.Elapsed += new ElapsedEventHandler(timer_RequestDeDownload2);
                    _timerRequestDownload2.Start();
                    break;
                case ONTIMER.DEF_TIMER_DERLAY_FILTERING_STATUS:
                    _timerFilteringStatus = new System.Timers.Timer();
                    _timerFilteringStatus.Interval = sec;
                    _timerFilteringStatus.Elapsed += new ElapsedEventHandler(timer_FilteringStatus);
                    _timerFilteringStatus.Start();
                    break;
                case ONTIMER.DEF_TIMER_REDRAW_CONTROL:
                    _timerReDawControl = new System.Timers.Timer();
                    _timerReDawControl.Interval = sec;
                    _timerReDawControl.Elapsed += new ElapsedEventHandler(timer_RedrawControl);
                    _timerReDawControl.Start();
                    break;
            }
        }

        /// <summary>
        /// Stops and disposes the timer of the given kind if its field is set. The field keeps the
        /// disposed object until SetTimer replaces it. The redraw kind has no stopping code, so a
        /// redraw timer keeps firing once it is set.
        /// </summary>
        public void KillTimer(ONTIMER type)
        {
            switch (type)
            {
                case ONTIMER.DEF_TIMER_INI:
                    if (_timerInit != null)
                    {
                        _timerInit.Stop();
                        _timerInit.Close();
                        _timerInit.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_UESR_TIME:
                    if (_timerUseTime != null)
                    {
                        _timerUseTime.Stop();
                        _timerUseTime.Close();
                        _timerUseTime.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_EXIT_CHECK:
                    if (_timerExitCheck != null)
                    {
                        _timerExitCheck.Stop();
                        _timerExitCheck.Close();
                        _timerExitCheck.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_AUTO_START:
                    if (_timerAutoStart != null)
                    {
                        _timerAutoStart.Stop();
                        _timerAutoStart.Close();
                        _timerAutoStart.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_FILELIST_REQ:
                    if (_timerFileListREQ != null)
                    {
                        _timerFileListREQ.Stop();
                        _timerFileListREQ.Close();
                        _timerFileListREQ.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_SERVER_PING:
                    if (_timerServerPing != null)
                    {
                        _timerServerPing.Stop();
                        _timerServerPing.Close();
                        _timerServerPing.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_RETRYDELAY_CHECK:
                    if (_timerRetryDelayCheck != null)
                    {
                        _timerRetryDelayCheck.Stop();
                        _timerRetryDelayCheck.Close();
                        _timerRetryDelayCheck.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_UPDATE_DATA:
                    if (_timerUpdateData != null)
                    {
                        _timerUpdateData.Stop();
                        _timerUpdateData.Close();
                        _timerUpdateData.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE:
                    if (_timerUpdateDataForce != null)
                    {
                        _timerUpdateDataForce.Stop();
                        _timerUpdateDataForce.Close();
                        _timerUpdateDataForce.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_REQUEST_DEDOWNLOAD:
                    if (_timerRequestDownload != null)
                    {
                        _timerRequestDownload.Stop();
                        _timerRequestDownload.Close();
                        _timerRequestDownload.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_REQUEST_DEDOWNLOAD2:
                    if (_timerRequestDownload2 != null)
                    {
                        _timerRequestDownload2.Stop();
                        _timerRequestDownload2.Close();
                        _timerRequestDownload2.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_DERLAY_FILTERING_STATUS:
                    if (_timerFilteringStatus != null)
                    {
                        _timerFilteringStatus.Stop();
                        _timerFilteringStatus.Close();
                        _timerFilteringStatus.Dispose();
                    }
                    break;
                case ONTIMER.DEF_TIMER_REDRAW_CONTROL:
                    break;
            }
        }

        /// <summary>
        /// Parses one per-item parameter. On a successful _works.Init it restarts the one-second
        /// ping and sends CHK_AUTH with the parsed credentials. Exceptions are swallowed by the
        /// catch, so a bad parameter ends this request without a message.
        /// </summary>
        private void InitCommand(string parameter)
        {
            try
            {
                // A parse failure clears the running flags and stops before any network call.
                if (SplitTokenFromEncodedString(parameter) == false)
                {
                    m_bInitRunning = false;
                    m_bTheadWorking = false;
                    return;
                }

                // When _works.Init returns false no auth is sent here. The file-list timer armed
                // during parsing later restarts login through timer_Init.
                if (_works.Init(ref m_arrServerList))//서버리스트 워너 호출 
                {
                    // Killing first keeps a single ping timer when several requests arrive.
                    KillTimer(ONTIMER.DEF_TIMER_SERVER_PING);
                    SetTimer(ONTIMER.DEF_TIMER_SERVER_PING, 1000);
                    INFOAUTH pLogin = new INFOAUTH();

                    // The user ID goes into a zero-filled 64-byte buffer. An ID longer than 64
                    // bytes makes BlockCopy throw, and the catch drops the login.
                    pLogin.pUserID = new byte[64];
                    pLogin.pUserPW = new byte[64];
                    byte[] si = Utils.StringToByte(m_UserID);

                    Buffer.BlockCopy(si, 0, pLogin.pUserID, 0, si.Length);
                    // The password array replaces the preallocated one, so the password is sent at
                    // its converted length.
                    pLogin.pUserPW = Utils.StringToByte(m_UserPW);
                    pLogin.nUID = 0;
                    pLogin.nLoginMode = 100;
                    // Appends a line to the log file in the app folder.
                    LogInfo("MESSAGE_TYPE.CHK_AUTH Send");
                    _netWork.SendData(MESSAGE_TYPE.CHK_AUTH, pLogin);


                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// One-shot retry of the auth sequence, armed by timer_FileListREQ; it kills itself first
        /// because timers repeat. Unlike InitCommand it does not re-parse the parameter, and it
        /// sends the ID at its converted length.
        /// </summary>
        void timer_Init(Object sender, ElapsedEventArgs e)
        {
            KillTimer(ONTIMER.DEF_TIMER_INI);

            try
            {
                if (_works.Init(ref m_arrServerList))//서버리스트 워너 호출 
                {
                    KillTimer(ONTIMER.DEF_TIMER_SERVER_PING);
                    SetTimer(ONTIMER.DEF_TIMER_SERVER_PING, 1000);

                    INFOAUTH pLogin = new INFOAUTH();
                    pLogin.pUserID = Utils.StringToByte(m_UserID);
                    pLogin.pUserPW = Utils.StringToByte(m_UserPW);
                    pLogin.nUID = 0;
                    pLogin.nLoginMode = 100;
                    _netWork.SendData(MESSAGE_TYPE.CHK_AUTH, pLogin);
                }
            }
            catch (Exception ex)
            {
              
            }
        }

        void timer_UserTime(Object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Repeats every 1500 ms after NonExploerClient arms it. With auth done, it sends each
        /// queued product string as LOAD_DOWNLIST and clears the queue. Without auth, it counts
        /// ticks and restarts login after too many.
        /// </summary>
        void timer_FileListREQ(object sender, ElapsedEventArgs e)
        {
            if (m_bAuth)
            {
                // Stopped at once so the queue is sent a single time.
                KillTimer(ONTIMER.DEF_TIMER_FILELIST_REQ);
                m_nAddItemTimerCount = 0;
                if (m_FileListArray.Count > 0)
                {
                    for (var i = 0; i < m_FileListArray.Count; i++)
                    {
                        // Strings that Utils.StringToByte turns into null are skipped.
                        var buf = Utils.StringToByte(m_FileListArray[i]);

                        if (buf != null)
                        {
                            _netWork.SendDatapData(MESSAGE_TYPE.LOAD_DOWNLIST, buf);
                        }
                    }
                }

                else
                {
                    KillTimer(ONTIMER.DEF_TIMER_FILELIST_REQ);
                }


                // The queue is cleared after the loop, and also when it was already empty.
                m_FileListArray.Clear();
            }
            else
            {
                // The post-increment compares the old value, so the restart happens on the 102nd
                // tick without auth, about 153 seconds at 1500 ms. The list timer is then stopped
                // and stays idle until NonExploerClient arms it again.
                if (m_nAddItemTimerCount++ > 100)
                {
                    KillTimer(ONTIMER.DEF_TIMER_FILELIST_REQ);
                    m_nAddItemTimerCount = 0;
                    KillTimer(ONTIMER.DEF_TIMER_INI);
                    KillTimer(ONTIMER.DEF_TIMER_RETRYDELAY_CHECK);

                    // Restarts login through timer_Init after 10 ms and starts the retry check
                    // timer at 100 ms.
                    SetTimer(ONTIMER.DEF_TIMER_INI, 10);
                    SetTimer(ONTIMER.DEF_TIMER_RETRYDELAY_CHECK, 100);
                }
            }
        }

        void timer_ExitCheck(object sender, ElapsedEventArgs e)
        {
        }

        void timer_AutoStart(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Every second, while NetWork reports a connection, it sends USER_PTR_UPDATE; with no
        /// connection the tick does nothing.
        /// </summary>
        void timer_ServerPing(object sender, ElapsedEventArgs e)
        {
            if (_netWork._connected)
            {
                _netWork.SendDataPing(MESSAGE_TYPE.USER_PTR_UPDATE);
            }
        }

        void timer_RetryDelayCheck(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// One-shot: stops itself, then calls ReSetTransInfo with false, which returns at once.
        /// </summary>
        void timer_UpdateData(object sender, ElapsedEventArgs e)
        {
            KillTimer(ONTIMER.DEF_TIMER_UPDATE_DATA);
            ReSetTransInfo(false);
        }

        /// <summary>
        /// One-shot refresh used after state changes. It stops itself so the 10 ms timer runs only
        /// once, then recomputes the totals and the row text.
        /// </summary>
        void timer_UpdateDataForce(object sender, ElapsedEventArgs e)
        {
            KillTimer(ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE);
            ReSetTransInfo(true);
        }

        void timer_RedrawControl(object sender, ElapsedEventArgs e)
        {
            
        }

        void timer_RequestDeDownload(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// One-shot hand-off to NextDownloadStart.
        /// </summary>
        void timer_RequestDeDownload2(object sender, ElapsedEventArgs e)
        {
            KillTimer(ONTIMER.DEF_TIMER_REQUEST_DEDOWNLOAD2);//파일전송 성공
            NextDownloadStart();
        }
        

        void timer_DownloadStart(object sender, ElapsedEventArgs e)
        {
        }

        void timer_FilteringStatus(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the stored entry equal to the parameter and splits it on spaces into ID, password,
        /// type, two indexes, free flag and a flag&amp;time token. It then passes a '#&lt;'-joined
        /// product string to NonExploerClient. Returns true whenever the stored list is non-empty,
        /// and false when the list is empty or a missing token makes the catch run.
        /// </summary>
        private bool SplitTokenFromEncodedString(string paramter)
        {
            try
            {

                // With no stored entries nothing is parsed and the method returns false.
                if (getParameterInfo.Count > 0)
                {
                    for (int i = 0; i < getParameterInfo.Count; i++)
                    {
                        // Exact match, unlike the substring test in GetParameters, so the string
                        // must equal a stored entry.
                        if (getParameterInfo[i] == paramter)
                        {
                            // Token order is ID, password, type, index, second index, free flag,
                            // then flag&time. Fewer than seven tokens throws from indexing and
                            // ends in the catch.
                            string[] arrResult = paramter.Split(' ');
                            if (arrResult.Length > 0)
                            {
                                m_pUID = 0;
                                m_UserID = arrResult[0];
                                m_UserPW = arrResult[1];
                                m_sType = arrResult[2];
                                m_sIdx = arrResult[3];
                                m_sIdx_ = arrResult[4];
                                m_sFree = arrResult[5];
                                // The server free flag is copied here; AddItemToItemText later
                                // treats values other than "0" or "1" as invalid.
                                m_sServerFree = m_sFree;


                                _getServerInfo = "http://www.download.example/mmsv/app_setting.php?free=" + m_sServerFree + "&app=down";

                                // Token 6 is split on '&': "g" sets only the flag, while "g&t"
                                // sets flag g and time t.
                                string[] flagAndTime = arrResult[6].Split('&');
                                if (flagAndTime.Length > 0)
                                {
                                    if (flagAndTime.Length == 1)
                                    {
                                        m_sFlag = flagAndTime[0];
                                    }
                                    else
                                    {
                                        m_sFlag = flagAndTime[0];
                                        m_sTime = flagAndTime[1];
                                    }
                                }

                                // For tokens t, 10, 20 and f the product string is "t#<10#<20#<f".
                                string products = m_sType + "#<" + m_sIdx + "#<" + m_sIdx_ + "#<" + m_sFree;
                                // The position passed is the entry's index plus one.
                                // NonExploerClient arms the send timer only when it equals the
                                // list count, so within a batch the last stored entry triggers the
                                // send.
                                if (getParameterInfo.Count == 1)
                                {
                                    NonExploerClient(products, 1, false);
                                }
                                else
                                {
                                    NonExploerClient(products, i+1,true);
                                }
                            }
                            else
                            {
                                _callMode = 16;
                                InvokeOnMainThread(() =>
                                {
                                    AlramViewButton.PerformClick(Self);
                                });
                            }
                        }
                    }
                    

                    // True even when no stored entry matched the parameter.
                    return true;
                }
            }
            catch (Exception ex)
            {

            }



            return false;
        }

        /// <summary>
        /// Validates the free flag at the end of a product string, queues the string for
        /// LOAD_DOWNLIST, and arms the 1500 ms send timer for a single request or for the last one
        /// in a batch.
        /// </summary>
        private void NonExploerClient(string parameterData, int cnt, bool flags)
        {
            StringBuilder collectString = new StringBuilder();
            // Builds the string reversed, so the last field comes first after splitting on "<#",
            // the reverse of "#<".
            for (int i = parameterData.Length; i > 0; i--)
            {
                collectString.Append(parameterData[i - 1]);
            }

            string[] reversedFields = collectString.ToString().Split("<#");

            // For "t#<10#<20#<1" the reverse is "1<#02<#01<#t" and field 0 is "1", giving free
            // mode 1; any other value gives 2. A multi-character flag appears reversed, so "10" is
            // read as "01".
            if (reversedFields[0] == "1")
            {
                m_FreeMode = 1;
            }
            else
            {
                m_FreeMode = 2;
            }
            // Values other than "0" and "1" show dialog 16; the string is still queued below.
            if ((reversedFields[0] != "0") && (reversedFields[0] != "1"))
            {
                _callMode = 16;
                InvokeOnMainThread(() =>
                {
                    AlramViewButton.PerformClick(Self);
                });
            }

            if (m_FileListArray == null)
            {
                m_FileListArray = new List<string>();
            }

            // Equal strings are queued once, so repeated requests for the same product send one
            // list request.
            int foundIndex = m_FileListArray.FindIndex(delegate (string x)
            {
                return x == parameterData;
            });
                
            if (foundIndex == -1)
            {
                m_FileListArray.Add(parameterData);
            }
            // flags is false for a single request, so the timer restarts on every call. In a batch
            // it restarts only for the entry at the end of the stored list.
            if (!flags)
            {
                KillTimer(ONTIMER.DEF_TIMER_FILELIST_REQ);
                SetTimer(ONTIMER.DEF_TIMER_FILELIST_REQ, 1500);
            }
            else
            {
                if (getParameterInfo.Count == cnt)
                {   
                    KillTimer(ONTIMER.DEF_TIMER_FILELIST_REQ);
                    SetTimer(ONTIMER.DEF_TIMER_FILELIST_REQ, 1500);
                }
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
        }

        /// <summary>
        /// Configures the destination of the two named segues. SavePathChange gets the current
        /// options and writes the dialog's choices back on accept. AlramView gets its title, text
        /// and button handlers from _callMode. An exception is caught, and the destination is then
        /// treated as the alarm dialog with a generic message.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            try
            {
                switch (segue.Identifier)
                {
                    case "SavePathChange":

                        var dlg = (SavePathChangeView)segue.DestinationController;
                        dlg.Presentor = this;
                        dlg.Title = "환경설정";
                        dlg.SetPath = m_rPathLast;
                        // Stores the current option strings in the user defaults before the dialog
                        // opens.
                        NSUserDefaults defaults = new NSUserDefaults();
                        defaults.SetString(m_rDownAutoTrans, "MelnoDorAutoTrans");
                        defaults.SetString(m_folderDisplay, "MelnoDorFolderDisplay"); // 폴더 경로 표시
                        defaults.SetString(m_rDisplaySiteIcon, "DisplaySiteIcon");

                        // "1" turns each checkbox on; any other value, including "0" and null,
                        // turns it off.
                        if (m_rDownAutoTrans == "1")
                        {
                            dlg.AutoDownLoadFlag = true;
                        }
                        else
                        {
                            dlg.AutoDownLoadFlag = false;
                        }
                        
                        if (m_folderDisplay == "1")
                        {
                            dlg.SaveFolderDisplayFlag = true;
                        }
                        else
                        {
                            dlg.SaveFolderDisplayFlag = false;
                        }
                        
                        if (m_rDisplaySiteIcon == "1")
                        {
                            dlg.MelnoDorSiteRunFlag = true;
                        }
                        else
                        {
                            dlg.MelnoDorSiteRunFlag = false;
                        }

                        // On accept, every option is mapped back to "1" or "0" and saved before
                        // any path change is applied.
                        dlg.DialogAccepted += (s, e) =>
                        {
                                if (dlg.AutoDownLoadFlag)
                                {
                                    m_rDownAutoTrans = "1";
                                }
                                else
                                {
                                    m_rDownAutoTrans = "0";
                                }

                                if (dlg.SaveFolderDisplayFlag)
                                {
                                    m_folderDisplay = "1";
                                }
                                else
                                {
                                    m_folderDisplay = "0";
                                }

                                if (dlg.MelnoDorSiteRunFlag)
                                {
                                    m_rDisplaySiteIcon = "1";
                                }
                                else
                                {
                                    m_rDisplaySiteIcon = "0";
                                }
                                RegWrite();

                                // A new path stops transfers, marks m_strFolderChange so later
                                // pre-download replies rebuild their paths, stores the path, and
                                // resets the button to its start state with tag 1.
                                if (dlg.PathChangeCheck)
                                {
                                    Set_Down_Stop();
                                    m_strFolderChange = "1";
                                    m_rPathBasic = dlg.SetPath;
                                    m_rPathLast = dlg.SetPath;
                                    RegWrite();
                                    this.DownLoadButton.Tag = 1;
                                    this.DownLoadButton.Image = NSImage.ImageNamed("btn_start_1.jpg");
                                    Thread.Sleep(1);
                                }

                                DismissViewController(dlg);
                        };

                        break;
                    // The alarm dialog's title and text come from _callMode.
                    case "AlramView":
                        var dialog = (AlramViewController)segue.DestinationController;
                        dialog.Presentor = this;

                        // Most codes register Yes, No and Accept handlers. No dismisses the dialog
                        // for every code that sets it except 2, whose No handler is empty, while
                        // Accept mostly quits the app.
                        switch (_callMode)
                        {
                            case 1:
                                dialog.Title = "프로그램 종료";
                                dialog.SetInfo = "전송 프로그램을 종료 하시겠습니까?";
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            // Duplicate login: Yes dismisses and calls LoginReConnect, which sends
                            // auth with nProcess set to 1; Accept quits; No does nothing.
                            case 2:
                                dialog.Title = "중복접속 처리";
                                dialog.SetInfo = "이미 같은 아이디로 접속중입니다||이전 연결을 끊고 접속하려면 '예', \b로그인을 취소하려면 '아니오'를||클릭해 주세요";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    LoginReConnect();
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {

                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            // Codes 3, 4 and 7 set only the title and text; no handlers are
                            // attached here.
                            case 3:
                                dialog.Title = "동영상 플레이어 설치";
                                dialog.SetInfo = 
                                "동영상 재생을 위해서는 동영상 플레이어가 필요합니다||설치하시겠습니까?";
                                break;
                            case 4:
                                dialog.Title = "전송창 비활성화 안내";
                                dialog.SetInfo =
                                "파일 전송중에는 종료할 수 없습니다||'예'를 클릭해서 트레이 아이콘으로 보낼 수 있습니다.";
                                break;
                            case 7:
                                dialog.Title = "서버연결 안내";
                                dialog.SetInfo =
                                 "세션 서버와의 연결이 종료되어 5분 뒤에 자동 연결됩니다.||지금 바로 연결 하시겠습니까?";
                                break;
                            // Login failure codes 10 to 14 come from OnResult_Login; each quits on
                            // Yes or Accept and only dismisses on No.
                            case 10:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo =
                                 "로그인에 실패 했습니다!||존재하지 않는 아이디 입니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 11:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo =
                                 "로그인에 실패 했습니다!||비밀번호가 틀립니다.";
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.Presentor = this;
                                break;
                            case 12:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo =
                                 "로그인에 실패 했습니다!||회원님은 현재 정지 상태입니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.Presentor = this;
                                break;
                            case 13:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo =
                                 "현재 서버 점검중입니다!||1~2분 후에 재다운로드 부탁드립니다.||같은 현상이 반복되면, 1:1상담으로 문의주세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.Presentor = this;
                                break;
                            case 14:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo = 
                                 "로그인에 실패 했습니다!"+
                                 "같은 문제가 계속되면 관리자에게 문의해 주십시오";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.Presentor = this;
                                break;
                            case 15:
                                dialog.Title = "서버와의 연결이 종료되었습니다.";
                                dialog.SetInfo = "잠시후에 다시 이용해 주십시오.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 16:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo = "잘못된 값이 인지되, 프로그램을 종료하겠습니다.||다운로더를 [제어]에서 삭제 후 다시 설치해||이용해보세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            // No sendable file: every button only dismisses the dialog, so the app
                            // keeps running with its list intact.
                            case 17:
                                dialog.Title = "알려드립니다";
                                dialog.SetInfo = "전송 가능한 파일이 존재하지 않습니다!";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                break;
                            case 18:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "로컬디스크의 용량이 부족합니다!||확인후 다시 시도해 주십시오||드라이브의 남은 용량을 확인하세요!";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 19:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "\b죄송합니다!||현재 해당파일에 다운로드가 너무 많습니다.||잠시후 다시 이용해주세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 20:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "파일이 존재하지 않습니다.||파일이 삭제되었거나 기간이 만료된 파일입니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };

                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 21:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "업로드가 완료되지 않은 파일입니다.||완료된 파일이면 관리자에게 문의 바랍니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };

                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 22:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "해당파일의 서버부하로 전송이 불가능합니다||나중에 다시 시도해주십시오";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };

                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 23:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "다운로드 받으시려는 경로에 같은 이름의 파일이 존재합니다.||다운로드 경로를 변경하시거나, 기존 파일의 이름을||변경하고 다시 다운로드 받아주세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };

                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 24:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "다운로드를 위해 권한을 체크하는데 실패 했습니다.||잠시후에 다시 시도해주세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 25:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "해당 컨텐츠는 구매기간이 만료 되었습니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 26:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "졍액제 사용시간이 아닙니다.||사용시간을 확인해주세요.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 27:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "정액제 사용시간이 초과되었습니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 28:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "블로그 개인자료의 다운로드는 소유자만 다운로드 가능합니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 29:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "본 자료는 환불처리된 자료입니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            // Codes 30 and 31 include the success and failure counts computed by
                            // completeFileTrans, so that method sets them before raising the
                            // dialog.
                            case 30:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "전송이 완료되었습니다.||전송성공 : " + nCountComplete.ToString() + " 전송실패 : " +nCountFailed.ToString()+" ||컴퓨터를 종료합니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            case 31:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "전송이 완료되었습니다.||전송성공 : " + nCountComplete.ToString() + " 전송실패 : " + nCountFailed.ToString() + " ||프로그\u007F램을 종료합니다.";
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                            // Completion summary without exit: Yes and No dismiss, Accept quits.
                            case 32:
                                dialog.Title = "알려드립니다.";
                                dialog.SetInfo = "전송이 완료되었습니다.||전송성공 : " + nCountComplete.ToString() + " 전송실패 : " + nCountFailed.ToString();
                                
                                dialog.DialogYesAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogNoAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                };
                                dialog.DialogAccepted += (s, e) =>
                                {
                                    DismissViewController(dialog);
                                    NSApplication.SharedApplication.Terminate(this);
                                };
                                break;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Assumes the failing segue was the alarm one and shows a generic message on it.
                var dialog = (AlramViewController)segue.DestinationController;
                dialog.Title = "알려드립니다";
                dialog.SetInfo = "같은 문제가 계속되면 관리자에게 문의해 주십시오.";
            }
        }

        /// <summary>
        /// Sends CHK_AUTH again with nProcess set to 1, which the other auth senders leave unset. A
        /// NetWork is created and connected only if none exists; otherwise the existing one is
        /// reused as it is.
        /// </summary>
        void LoginReConnect()
        {
            if (_netWork == null)
            {
                _netWork = new NetWork(this);
                _netWork.NetWorkConnect();
            }
            INFOAUTH pLogin = new INFOAUTH();
            pLogin.pUserID = Utils.StringToByte(m_UserID);
            pLogin.pUserPW = Utils.StringToByte(m_UserPW);
            // The only auth sender in this class that sets nProcess.
            pLogin.nProcess = 1;
            pLogin.nUID = 0;
            pLogin.nLoginMode = 100;
            _netWork.SendData(MESSAGE_TYPE.CHK_AUTH, pLogin);
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
                // Update the view, if already loaded.
            }
        }

        // Test function
        public void TestData()
        {
            // Sends the same auth message as timer_Init without touching the ping timer.
            INFOAUTH pLogin = new INFOAUTH();
            pLogin.pUserID = Utils.StringToByte(m_UserID);
            pLogin.pUserPW = Utils.StringToByte(m_UserPW);
            pLogin.nUID = 0;
            pLogin.nLoginMode = 100;
            _netWork.SendData(MESSAGE_TYPE.CHK_AUTH, pLogin);
        }
        
        /// <summary>
        /// Starts or stops according to the download button's tag, read on the main thread. Tag 1
        /// switches the button to stop (2), resets row counters and starts the next pending row;
        /// any other tag restores start (1) and stops. Callers set Tag to 1 beforehand when they
        /// want the next file to begin. Exceptions are swallowed.
        /// </summary>
        private void NextDownloadStart()
        {
            try
            {
                int getTag = 0;
                // InvokeOnMainThread waits for the block, so getTag is set before it is tested.
                this.InvokeOnMainThread(() =>
                {
                    getTag = Convert.ToInt32(DownLoadButton.Tag);              
                });

                if (getTag == 1)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        this.DownLoadButton.Tag = 2;
                        this.DownLoadButton.Image = NSImage.ImageNamed("btn_stop_1.jpg");
                    });

                    // Both flags are set before the scan; the scan clears m_bDownStart again when
                    // it finds work.
                    m_bDownStart = true;
                    m_AutoDownStart = true;

                    //리스트 초기화해줌 
                    PDOWNCONTEXT pdx;
                    // Rows other than complete (5) and 15 get their error count and start time
                    // cleared before the scan.
                    int count = _dataSource.Contents.Count;
                     for (int i = 0; i < count; i++)
                     {
                            pdx = _dataSource.Contents[i];
                            if ((pdx.nDownState != 5) && (pdx.nDownState != 15) )
                            {
                               

                                if ((pdx.nDownState != 1) || (pdx.nDownState != 2) || (pdx.nDownState != 20) || (pdx.nDownState != 100) || (pdx.nDownState != 15) || (pdx.nDownState != 16) || (pdx.nDownState != 7777))
                                {
                                    pdx.nErrorCount = 0;
                                    pdx.nStartTime = 0;
                                    _dataSource.SetContents(pdx, i);
                                }
                            }
                     }

                // 리스트중에 대기중상태인걸 찾아
                int cnts = 0;
                // Pending states are 0, 1, 2, 6, 7, 8, 9, 20, 21 and 100. Finding any of them
                // clears m_bDownStart so Set_Down_Start can run.
                for (int i = 0; i < count; i++)
                {
                    pdx = _dataSource.Contents[i];
                    if ((pdx.nDownState == 0) || (pdx.nDownState == 1) || (pdx.nDownState == 2) || (pdx.nDownState == 7) || (pdx.nDownState == 8) || (pdx.nDownState == 9) || (pdx.nDownState == 21) || (pdx.nDownState == 100) || (pdx.nDownState == 20) || (pdx.nDownState == 6))
                    {
                        cnts++;
                        m_bDownStart = false;
                    } 

                    if (pdx.nDownState == 9) //필터링 체크가 호출이됏음  그래서 nDownState==9일때 8로 바꿔줌
                    {
                        pdx.nDownState = 8;
                        pdx.nConnRetries = 0;
                        _dataSource.SetContents(pdx, i);
                        SetTimer(ONTIMER.DEF_TIMER_DERLAY_FILTERING_STATUS, 10000);
                    }
                }
                    
                    // With nothing pending, the button stays on stop and dialog 17 reports that no
                    // file can be sent.
                    if (cnts == 0)
                    {
                        // 전송할 파일이 없음
                        m_bDownStart = false;
                        this.InvokeOnMainThread(() =>
                        {
                            this.DownLoadButton.Tag = 2;
                            this.DownLoadButton.Image = NSImage.ImageNamed("btn_stop_1.jpg");
                            _callMode = 17;
                            AlramViewButton.PerformClick(Self);
                        });
                        return;
                    }
                    // Set_Down_Start then sends the pre-download request for the first startable
                    // row.
                    Set_Down_Start();
                }
                else
                {
                    // Any tag other than 1 stops: the button returns to start and transfers halt.
                    this.InvokeOnMainThread(() =>
                    {
                        this.DownLoadButton.Tag = 1;
                        this.DownLoadButton.Image = NSImage.ImageNamed("btn_start_1.jpg");
                    });
                    Set_Down_Stop();
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Halts the native transfer and marks active rows as stopped (2) with zero speed. If a
        /// start was in progress, it also clears the flags, zeroes the time and speed labels, and
        /// schedules a forced refresh.
        /// </summary>
        private void Set_Down_Stop()
        {
            PDOWNCONTEXT pFile;

            // The native library is told to stop before the rows change, whichever path is
            // running.
            stopDownload();

            // Active states are 1, 20, 21, 100, 7777 and 9998; each such row becomes 2 and is
            // redrawn on the main thread.
            int nCount = _dataSource.Contents.Count;
            for (int i = 0; i < nCount; i++)
            {
                pFile = _dataSource.Contents[i];

                // 다운중이거나 필터링작업중
                if ( (pFile.nDownState == 1) || (pFile.nDownState == 20) || (pFile.nDownState == 9998) || (pFile.nDownState == 21)
                      || (pFile.nDownState == 100) || (pFile.nDownState == 7777) )
                {
                    if ((pFile.nDownState != 5) || (pFile.nDownState != 15) || (pFile.nDownState != 16))
                    {
                        if ((pFile.nDownState != 7777) || (pFile.nDownState != 9999))
                        {
                            pFile.bStopFlag = false;
                            pFile.nDownState = 2;
                            pFile.bReDownCheck = false;
                            pFile.nDownSpeedInfo = "0.0 MB/초";

                            this.InvokeOnMainThread(() =>
                            {
                                _dataSource.SetContents(pFile);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                UpdateLoadTable();
                            });
                        }
                    }
                }
            }

            // Without a start in progress, the row reset above is all that happens.
            if (!m_bDownStart)
                return;

            m_nDownloading = false;
            m_bAbort = true;
            m_bDownStart = false;
            m_bStopFlag = true;

            this.InvokeOnMainThread(() =>
            {
                StaticTimeOver.StringValue = "00:00:00";
                StaticSpeed.StringValue = "0.0 MB/초";
            });

            // A 10 ms one-shot refresh redraws totals and rows with the new states.
            SetTimer(ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE, 10);
        }
        
        /// <summary>
        /// Begins one file. When no start is in progress, it takes the first row in a startable
        /// state, marks it ready (100) and sends LOAD_DOWNPRE for it. Later files start from
        /// NextDownloadStart after each one ends.
        /// </summary>
        private void Set_Down_Start()
        {
            PDOWNCONTEXT pFile;

            // A second call while a start is in progress does nothing.
            if (!m_bDownStart)
            {
                m_bAbort = false;
                m_bStopFlag = false;
                m_bDownStart = true;

                int count = _dataSource.Contents.Count;          

                for (int i = 0; i < count; i++)
                {
                    pFile = _dataSource.Contents[i];

                    // Startable states are 0, 2, 8, 9, 20, 100, 5555, 9998 and 9999.
                    if ((pFile.nDownState == 100) || (pFile.nDownState == 0) || (pFile.nDownState == 2) || (pFile.nDownState == 8) || (pFile.nDownState == 9) || (pFile.nDownState == 5555) || (pFile.nDownState == 20) || (pFile.nDownState == 9998) || (pFile.nDownState == 9999))
                    {
                        // Ready (100) also makes the row count as active for Set_Down_Stop and as
                        // pending for the start paths.
                        pFile.nDownState = 100;
                        pFile.bReDownCheck = false;

                        // The block runs synchronously, so the captured loop index still names
                        // this row.
                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pFile, i);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            UpdateLoadTable();
                        });

                        // Only nFree 1 is sent as free; every other value is sent as 0. Size,
                        // result and file number are sent as 0.
                        LOADPREDOWN pMsg = new LOADPREDOWN();

                        pMsg.nFileType = (uint)pFile.nFileType;
                        pMsg.nPurchaseIndex = pFile.nPurchaseIndex;
                        pMsg.nBoardIndex = pFile.nBoardIndex;
                        // (목록 DB의 인덱스 번호)
                        pMsg.nFileIdx = pFile.nBoardFileIndex;
                        // 1=무료, 0=유료
                        if (pFile.nFree == 1)
                        {
                            pMsg.nFree = 1;
                        }

                        else
                        {
                            pMsg.nFree = 0;
                        }

                        pMsg.nFileRealSize = 0;
                        pMsg.nResult = 0;
                        pMsg.nFileNo = 0;
                        _netWork.SendData(MESSAGE_TYPE.LOAD_DOWNPRE, pMsg);
                        // Stopping after the first match keeps one pre-download request in flight.
                        break;
                    }
                }
            }
        }

        private void GetProcNextDownloadFile(PDOWNCONTEXT pFileContext, int index)
        {
        }
        
        /// <summary>
        /// Tag 2 shows the stop image and means a transfer is running; tag 1 shows start. It
        /// touches the button directly, so call it on the main thread.
        /// </summary>
        public void DownLoadButtonStatus(bool flag)
        {
            if(flag == true)
            {
                this.DownLoadButton.Tag = 2;
                this.DownLoadButton.Image = NSImage.ImageNamed("btn_stop_1.jpg");
            }
            else
            {
                this.DownLoadButton.Tag = 1;
                this.DownLoadButton.Image = NSImage.ImageNamed("btn_start_1.jpg");
            }
        }
        
        /// <summary>
        /// Opens the alarm dialog for the current _callMode from any thread.
        /// </summary>
        public void AlramMessage()
        {
            this.InvokeOnMainThread(() =>
            {
                AlramViewButton.PerformClick(Self);
            });
        }
        
        /// <summary>
        /// Loads options from the user defaults, replaces missing ones with defaults, syncs both
        /// checkbox buttons (tag 1 unchecked, tag 2 checked) and writes everything back.
        /// </summary>
        private void RegRead()
        {
            NSUserDefaults defaults = new NSUserDefaults();
            m_rPathBasic = defaults.StringForKey("MelnoDorBasicPath");
            m_rPathLast = defaults.StringForKey("MelnoDorLastPath");
            m_rDownAddItemPath = Convert.ToUInt32(defaults.StringForKey("MelnoDorItemPath"));
            m_rDownAutoTrans = defaults.StringForKey("MelnoDorAutoTrans");
            m_rDownExitCheck = defaults.StringForKey("MelnoDorExitCheck");
            m_rPCExit = defaults.StringForKey("MelnoDorPCExit");
            m_folderDisplay = defaults.StringForKey("MelnoDorFolderDisplay");
            m_rDisplaySiteIcon = defaults.StringForKey("DisplaySiteIcon");


            // Whatever paths were stored, both are reset to the app folder under the home
            // directory, and the item-path mode is reset to 0.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            filePath += @"/MelnoDor";
            m_rPathBasic = filePath;
            m_rPathLast = filePath;
            m_rDownAddItemPath = 0;

            // Defaults for empty values: auto transfer on, folder display on, site icon off, exit
            // and PC exit off.
            if (m_rDownAutoTrans == null || m_rDownAutoTrans == "")
            {
                m_rDownAutoTrans = "1";
            }

            if (m_folderDisplay == null || m_folderDisplay == "") // 폴더 경로 표시
            {
                m_folderDisplay = "1";
            }

            if (m_rDisplaySiteIcon == null || m_rDisplaySiteIcon == "")
            {
                m_rDisplaySiteIcon = "0";
            }

            // 완료시 종료
            if (m_rDownExitCheck == null || m_rDownExitCheck == "")
            {
                m_rDownExitCheck = "0";
                this.ProgramExit.Tag = 1;
                this.ProgramExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
            }
            else
            {
                // "0" shows the unchecked image; any other stored value shows checked.
                if (m_rDownExitCheck == "0")
                {
                    this.ProgramExit.Tag = 1;
                    this.ProgramExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
                }
                else
                {
                    this.ProgramExit.Tag = 2;
                    this.ProgramExit.Image = NSImage.ImageNamed("check_normal_2.jpg");
                }

            }

            // 파일 전송 완료시 PC 종료
            if (m_rPCExit == null || m_rPCExit == "")
            {
                m_rPCExit = "0";
                this.PCExit.Tag = 1;
                this.PCExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
            }
            else
            {
                if (m_rPCExit == "0")
                {
                    this.PCExit.Tag = 1;
                    this.PCExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
                }
                else
                {
                    this.PCExit.Tag = 2;
                    this.PCExit.Image = NSImage.ImageNamed("check_normal_2.jpg");
                }
            }

            // Writes the defaults back so later reads find them.
            RegWrite();
        }

        /// <summary>
        /// Stores all eight option values as strings under their keys; a null value is passed
        /// through as it is.
        /// </summary>
        private void RegWrite()
        {
            NSUserDefaults defaults = new NSUserDefaults();
            defaults.SetString(m_rPathBasic, "MelnoDorBasicPath");
            defaults.SetString(m_rPathLast, "MelnoDorLastPath");
            defaults.SetString(m_rDownAddItemPath.ToString(), "MelnoDorItemPath");
            defaults.SetString(m_rDownAutoTrans, "MelnoDorAutoTrans"); //전송자동실행
            defaults.SetString(m_rDownExitCheck, "MelnoDorExitCheck"); //전송완료시터미널종료
            defaults.SetString(m_folderDisplay, "MelnoDorFolderDisplay"); // 폴더 경로 표시
            defaults.SetString(m_rDisplaySiteIcon, "DisplaySiteIcon");
            defaults.SetString(m_rPCExit, "MelnoDorPCExit");
        }
        
        /// <summary>
        /// Handles one item reply. It resets the save folder to the app folder, works out whether
        /// the reply lists files or a folder, and picks the target directory, with an open panel
        /// for the first reply when folder display is on. It then adds one row per
        /// '#&gt;'-separated entry. Returns a new empty context, so nothing in it comes from the
        /// reply.
        /// </summary>
        private PDOWNCONTEXT FileToListSet(string fileList)
        {
            PDOWNCONTEXT pFileContext = new PDOWNCONTEXT();

            string strFileOrFolderCheck = string.Empty;
            string strGetFolderName = string.Empty;
            // The path ends with a slash; later joins add another separator before names.
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            filePath += @"/MelnoDor/";
            m_rPathLast = filePath;
            m_rPathBasic = filePath;
            
            RegWrite();

            // Both paths were just set to the same folder, so this only creates the app folder
            // when it is missing.
            DirectoryInfo df = new DirectoryInfo(m_rPathBasic);
            if (!df.Exists)
            {
                df = new DirectoryInfo(m_rPathLast);
                if (!df.Exists)
                {
                    m_rPathBasic = filePath;
                    m_rPathLast = filePath;
                    df.Create();
                }
                else
                {
                    m_rPathBasic = m_rPathLast;
                }
            }

            // With the mode forced to 0 by RegRead, this branch runs.
            if ((m_rDownAddItemPath == 0) || ((m_rDownAddItemPath == 1) && (m_rPathLast == "")))
            {
                if (fileList.Contains("#<file"))
                {
                    strFileOrFolderCheck = "file";
                }
                else if (fileList.Contains("#<folder"))
                {
                    strFileOrFolderCheck = "folder";
                }
                else
                {
                    strFileOrFolderCheck = "";
                }

                if (strFileOrFolderCheck == "folder")
                {
                    // Splits on "#<". The path always gets field 6, while the folder name is field
                    // 6 when field 7 contains "#>" and field 7 otherwise.
                    string[] strlist = fileList.Split("#<");
                    if (strlist[7].Contains("#>") == true)
                    {
                        strGetFolderName = strlist[6];
                        filePath = filePath + @"/" + strlist[6];
                    }
                    else
                    {
                        strGetFolderName = strlist[7];
                        filePath = filePath + @"/" + strlist[6];
                    }
                    // A folder name that resolves outside the base, such as "../x", stops here and
                    // no rows are added.
                    if (!IsPathInside(m_rPathBasic, filePath) || !IsPathInside(m_rPathBasic, m_rPathBasic + @"/" + strGetFolderName))
                    {
                        RegWrite();
                        return pFileContext;
                    }
                    m_rPathLast = filePath;
                }


                try
                {
                    // Runs on the main thread because it shows a panel and changes labels and the
                    // table.
                    InvokeOnMainThread(() =>
                    {
                        if (m_folderDisplay == "1") // 폴더 경로 표시
                        {
                            // Only the first reply after a notification opens the panel; the flag
                            // is cleared either way.
                            if (m_bDisplayFolderOpen)
                            {
                                m_bDisplayFolderOpen = false;

                                NSOpenPanel dlg = new NSOpenPanel();
                                dlg.CanChooseFiles = false;
                                dlg.CanChooseDirectories = true;
                                dlg.Prompt = "선택";

                                NSUrl directroyUrl = new NSUrl(m_rPathBasic, false);
                                dlg.DirectoryUrl = directroyUrl;

                                // A return of 1 means the user chose a directory; cancelling
                                // leaves the paths as they were.
                                if (dlg.RunModal() == 1)
                                {
                                    if (strFileOrFolderCheck == "folder")
                                    {
                                        // For a folder, the named subfolder is created inside the
                                        // chosen directory and becomes the last path, while the
                                        // base path is left unchanged.
                                        string selectedDirPath = dlg.Url.Path + @"/" + strGetFolderName;
                                        DirectoryInfo selectedDir = new DirectoryInfo(selectedDirPath);
                                        if (!selectedDir.Exists)
                                        {
                                            selectedDir.Create();
                                        }

                                        // 폴더명을 넣어줌
                                        m_rPathLast = selectedDirPath;
                                    }
                                    else
                                    {
                                        // For files, the chosen directory becomes both paths.
                                        m_rPathBasic = m_rPathLast = dlg.Url.Path;
                                    }
                                }
                            }
                            else
                            {
                                // Without the panel, a folder reply still saves into its named
                                // subfolder under the base.
                                m_bDisplayFolderOpen = false;
                                if (strFileOrFolderCheck == "folder")
                                {
                                    m_rPathLast = m_rPathBasic + @"/" + strGetFolderName;
                                }
                            }
                        }
                        else
                        {
                            m_bDisplayFolderOpen = false;
                            if (strFileOrFolderCheck == "folder")
                            {
                                m_rPathLast = m_rPathBasic + @"/" + strGetFolderName;
                            }
                        }

                        // The path is stored and shown before rows are added, because
                        // AddItemToItemText builds each save path from m_rPathLast.
                        RegWrite();
                        StaticPathLabel.StringValue = m_rPathLast;


                        // Each '#>' piece is one entry; a reply without '#>' still gives one
                        // piece, so count is only informational.
                        int count = Regex.Matches(fileList, "#>").Count;  //파일건수만큼 갯수르 반환해줌
                        if (strFileOrFolderCheck == "folder")
                        {
                            if (count >= 0)
                            {
                                string[] strlist = fileList.Split("#>");
                                for (int i = 0; i < strlist.Length; i++)
                                    AddItemToItemText(strlist[i], "folder");
                            }

                        }
                        else
                        {
                            if (count >= 0)
                            {
                                string[] strlist = fileList.Split("#>");
                                for (int i = 0; i < strlist.Length; i++)
                                    AddItemToItemText(strlist[i], "file");
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }

            RegWrite();
            return pFileContext;
        }

        /// <summary>
        /// Parses one '#&lt;' entry into a new row in state 20, sets its save path under
        /// m_rPathLast, and adds it with the running totals updated. An entry whose file name
        /// resolves outside the folder is dropped.
        /// </summary>
        private bool AddItemToItemText(String strItem, string type) 
        {
            // pFileContext->nBoardFileIndex = 오라클의 인덱스번호
            // pFileContext->nFileType = 보드번호 (10~23)
            // pFileContext->nBoardIndex ; =게시물번호
            bool bResult = false;
            // An "ADT" anywhere in the text switches on the ADT layout for this entry and all
            // later ones.
            if (strItem.Contains("ADT"))
            {
                m_adtCheck = true;
            }

            string[] strlist = strItem.Split("#<");

            if (strlist.Length > 0)
            {
                PDOWNCONTEXT pFileContext = new PDOWNCONTEXT();
                pFileContext.nDownMode = 1;//디폴트
                
                // A leading empty field, from text that begins with "#<", shifts the numeric
                // fields one place to the right.
                if (strlist[0] == "")
                {
                    pFileContext.nDownState = 20;
                    pFileContext.nFileType = Convert.ToInt32(strlist[1]);
                    pFileContext.nPurchaseIndex = Convert.ToUInt64(strlist[2]);
                    pFileContext.nBoardIndex = Convert.ToUInt64(strlist[3]);
                    pFileContext.nBoardFileIndex = Convert.ToUInt64(strlist[4]);
                    pFileContext.nFileNo = pFileContext.nBoardFileIndex;
                    pFileContext.nFileSizeReal = Convert.ToUInt64(strlist[5]);
                    pFileContext.nFileSizeStart = 0;
                    pFileContext.nFileSizeEnd = 0;
                    pFileContext.bCopyRightChecked = false;
                    pFileContext.bConKeeperUsed = false;
                    pFileContext.pFileName = Utils.StringToByte(strlist[6]);
                    pFileContext.pFolderName = Utils.StringToByte(strlist[7]);
                }
                else
                {
                    // For "10#<123#<456#<789#<2048#<a.mp4#<dir#<1": type 10, purchase 123, board
                    // 456, board file and file number 789, real size 2048, name a.mp4, folder dir.
                    // Non-numeric fields throw from Convert.
                    pFileContext.nDownState = 20;
                    pFileContext.nFileType = Convert.ToInt32(strlist[0]);
                    pFileContext.nPurchaseIndex = Convert.ToUInt64(strlist[1]);
                    pFileContext.nBoardIndex = Convert.ToUInt64(strlist[2]);
                    pFileContext.nBoardFileIndex = Convert.ToUInt64(strlist[3]);
                    pFileContext.nFileNo = pFileContext.nBoardFileIndex;
                    pFileContext.nFileSizeReal = Convert.ToUInt64(strlist[4]);
                    pFileContext.nFileSizeStart = 0;
                    pFileContext.nFileSizeEnd = 0;
                    pFileContext.bCopyRightChecked = false;
                    pFileContext.bConKeeperUsed = false;
                    pFileContext.pFileName = Utils.StringToByte(strlist[5]);
                    pFileContext.pFolderName = Utils.StringToByte(strlist[6]);
                }

                // The ADT layout reads the filter value from field 8 and does not set nFree here.
                // Otherwise nFree is field 7 and the filter value is "n".
                if (m_adtCheck)
                {
                    pFileContext.pFilterCheck = Utils.StringToByte(strlist[8]);
                }
                else
                {
                    pFileContext.nFree = Convert.ToInt32(strlist[7]);
                    pFileContext.pFilterCheck = Utils.StringToByte("n");
                }

                // Server free flag "1" or a row nFree of 3 gives 1, flag "0" gives 0, and any
                // other flag shows dialog 16.
                if ((m_sServerFree == "1") || (pFileContext.nFree == 3))
                {
                    pFileContext.getSaveFreeData = 1;
                }
                else if(m_sServerFree == "0")
                {
                    pFileContext.getSaveFreeData = 0;
                }
                else
                {
                    _callMode = 16;
                    // Called from FileToListSet's main-thread block, so the button is clicked
                    // directly.
                    AlramViewButton.PerformClick(Self);
                }

                // Path.Combine returns the name alone when it is rooted, so an absolute name fails
                // the check below, as does one such as "../x".
                String strsn = Path.Combine(m_rPathLast, Utils.ByteToString(pFileContext.pFileName));

                if (!IsPathInside(m_rPathLast, strsn))
                {
                    return bResult;
                }

                pFileContext.pSavePath = Utils.StringToByte(strsn);
                pFileContext.pFullPath = Utils.StringToByte(strsn);
                pFileContext.nDownSpeedInfo = "0.0 MB/초";

                String strExtChek = Utils.ByteToString(pFileContext.pFileName);

                // These extensions are matched anywhere in the name, not only at its end.
                if (strExtChek.Contains(".3gp") || strExtChek.Contains(".asf") || strExtChek.Contains(".avi") || strExtChek.Contains(".divx") || strExtChek.Contains(".dsf") || strExtChek.Contains(".flv") || strExtChek.Contains(".m1v") ||
                    strExtChek.Contains(".m2v") || strExtChek.Contains(".mkv") || strExtChek.Contains(".mov") || strExtChek.Contains(".mp4") || strExtChek.Contains(".mpeg") || strExtChek.Contains(".mpg") ||
                    strExtChek.Contains(".ogm") || strExtChek.Contains(".rm") || strExtChek.Contains(".rmvb") || strExtChek.Contains(".skm") || strExtChek.Contains(".ts") || strExtChek.Contains(".tp") ||
                    strExtChek.Contains(".vob") || strExtChek.Contains(".wmv"))
                {
                    pFileContext.bIsMovie = true;
                }
                else
                {
                    pFileContext.bIsMovie = false;
                }

                pFileContext.cProgressBar = new CProgressBar();

                // Totals grow here and shrink in the delete handlers.
                _dataSource.Contents.Add(pFileContext);
                m_nFileCount++;
                m_nFileSizeTotal += pFileContext.nFileSizeReal;

                // Past nine rows, the list gets a fixed vertical scroller.
                if (_dataSource.Contents.Count > 9)
                {
                    this.ContentsViewer.DocumentView = ListCtrl;
                    this.ScrollViewer.ContentView = this.ContentsViewer;
                    this.ScrollViewer.HasVerticalScroller = true;
                    this.ScrollViewer.HasHorizontalScroller = false;
                    this.ScrollViewer.AutohidesScrollers = false;
                    this.ScrollerViewerHeight.Enabled = true;
                }

                ListCtrl.DataSource = _dataSource;
                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
            }

            return bResult;
        }
        
        /// <summary>
        /// Reports whether path resolves strictly inside baseFolder. Both are made absolute, the
        /// base gets exactly one trailing separator, and the test is an ordinal prefix match. With
        /// base "/a/D", "/a/D/x" passes, while "/a/DX/x", "/a/D/../E" and "/a/D" itself fail. An
        /// empty base means the current directory, and any exception gives false.
        /// </summary>
        private static bool IsPathInside(string baseFolder, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Binds a one-row sample list to the table. The local _dataSource hides the field, so the
        /// field's rows are untouched.
        /// </summary>
        void TestListView()
        {
            PDOWNCONTEXT pFile = new PDOWNCONTEXT();
            pFile.cProgressBar = new CProgressBar();
            pFile.nBoardFileIndex = 111111111;

            pFile.pFileName = Utils.StringToByte("징비록.E11.150321.HDTV.H264.720p-WITH.mp4");
            pFile.nDownCurrentSpeed = 0;
            pFile.nDownState = 0;



            this.InvokeOnMainThread(delegate ()
            {
                DownContentsTabelDataSource _dataSource = new DownContentsTabelDataSource();
                _dataSource.Contents.Add(pFile);
                ListCtrl.DataSource = _dataSource;
                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
            });
        }

        /// <summary>
        /// Recomputes totals, speed, remaining time and overall percent, then rewrites the text of
        /// each row whose state or received size changed since the last call. It runs only with
        /// bForce true; false returns at once.
        /// </summary>
        private void ReSetTransInfo(bool bForce = true)
        {
            if (bForce == false)
            {
                return;
            }

            PDOWNCONTEXT pFile;

            ulong nTotalDownSize = 0;
            int hour = 0, min = 0, sec = 0;
            int nCompleteCount = 0;

            // In-progress states add their received bytes, and state 5 adds the full size and
            // counts as complete. Other states add nothing.
            int nCount = _dataSource.Contents.Count;
            for (int i = 0; i < nCount; i++)
            {
                pFile = _dataSource.Contents[i];

                if ((pFile.nDownState == 0) || (pFile.nDownState == 1) || (pFile.nDownState == 2) || (pFile.nDownState == 13) || (pFile.nDownState == 7) ||
                    (pFile.nDownState == 8) || (pFile.nDownState == 9) || (pFile.nDownState == 21) || (pFile.nDownState == 100) || (pFile.nDownState == 9998) || (pFile.nDownState == 20))
                {
                    // In-progress states are 0, 1, 2, 7, 8, 9, 13, 20, 21, 100 and 9998.
                    nTotalDownSize += pFile.nFileSizeEnd;
                }
                else if (pFile.nDownState == 5)
                {
                    pFile.nDownCurrentSpeed = 0;
                    nTotalDownSize += pFile.nFileSizeReal;
                    nCompleteCount++;
                    m_nCompleteFileCount++;
                }
            }

            // The size label shows the overall total, not the received amount, next to the
            // complete / total file count.
            String strSize1 = Utils.SetSizerFormatEx(nTotalDownSize);
            String strSize2 = Utils.SetSizerFormatEx(m_nFileSizeTotal);

            this.InvokeOnMainThread(() =>
            {
                StaticDownSize.StringValue = strSize2;
                StaticFileCount.StringValue = nCompleteCount + " / " + m_nFileCount;
            });

            // 다운로드 스피드 이곳에서 셋팅
            if (!m_bStopFlag) // 완료를 누르면 값없음 (0으로 됨)
            {
                // Speed source: with the HTTP fetcher running and a measured rate, the speed
                // changes only when GetDownLoadMode is false. Then a zero speed is seeded from the
                // data source's FTP readings and a non-zero one takes the measured rate. In all
                // other cases the native library's speed is used.
                if (m_nDownloading == true)
                {
                    if (m_nFTPDownRecvSize > 0)//ftp 전송일 경우 
                    {
                        if(_dataSource.GetDownLoadMode() == false)
                        {
                            if (m_nTransSpeed == 0)
                            {
                                m_nTransSpeed = _dataSource.GetDownloadFTPRcvOldData() - _dataSource.GetDownloadFTPRcvSpeed();
                            }
                            else
                            {
                                m_nTransSpeed = m_nFTPDownRecvSize;
                            }
                        }
                    }

                    else//일반 전송일경우 
                    {
                        m_nTransSpeed = (ulong)m_getSpeed;
                    }
                }
                else
                {
                    m_nTransSpeed = (ulong)m_getSpeed;
                }

                // Nothing is shown for time or speed while the speed is zero.
                if (m_nTransSpeed > 0)  // 남은 시간을 계산하는 부분
                {
                    // 스피드 표시
                    String buff = Utils.SetSpeedFormat(m_nTransSpeed, 0, 0) + "/초";

                    this.InvokeOnMainThread(() =>
                    {
                        StaticPercent.StringValue = buff;
                    });
                    
                    // Remaining seconds: a total of 629,145,600 bytes, with 104,857,600 received
                    // at 1,048,576 per second, gives 500, shown as 00:08:20.
                    ulong remain = (m_nFileSizeTotal - nTotalDownSize) / m_nTransSpeed;

                    sec = (int)(remain % 60);
                    min = (int)((remain / 60) % 60);
                    hour = (int)(remain / 3600);

                    String hourStr = hour.ToString();
                                  
                    // Pads each part to two digits; hours above 99 keep all their digits.
                    if (hourStr.Length == 1)
                    {
                        hourStr = "0" + hourStr;
                    }
                    
                    String minStr = min.ToString();
                    if (minStr.Length == 1)
                    {
                        minStr = "0" + minStr;
                    }

                    String secStr = sec.ToString();
                    if (secStr.Length == 1)
                    {
                        secStr = "0" + secStr;
                    }

                    this.InvokeOnMainThread(() =>
                    {
                        StaticTimeOver.StringValue = hourStr + ":" + minStr + ":" + secStr;
                    });
                }
            }
            else
            {
                this.InvokeOnMainThread(() =>
                {
                    StaticTimeOver.StringValue = "00:00:00";
                    StaticPercent.StringValue = "0.0 MB/초";
                });
            }

            // With nothing received or no total, the overall progress reads 0%, which also avoids
            // dividing by zero.
            if ((nTotalDownSize == 0) || (m_nFileSizeTotal == 0))
            {
                // 다운로드하면 뜨는 퍼센트 0%임

                this.InvokeOnMainThread(() =>
                {
                    StaticAllPercent.StringValue = "0%";
                    StaticPercent.StringValue = "0.0 MB/초";
                    StaticProgressBar.DoubleValue = 0;
                });
            }
            else
            {
                // Integer percent: 104,857,600 of 629,145,600 bytes gives 16.
                int nPercent = (int)(nTotalDownSize * 100 / m_nFileSizeTotal);

                this.InvokeOnMainThread(() =>
                {
                    StaticProgressBar.DoubleValue = nPercent;
                    StaticAllPercent.StringValue = nPercent + "%";
                });
            }

            int rchanged = 0;
            int nCnt = _dataSource.Contents.Count;
            for (int i = 0; i < nCnt; i++)
            {
                PDOWNCONTEXT pdx = _dataSource.Contents[i];
                // Only rows whose state or received size changed since the last pass are redrawn,
                // and the backup fields are updated right away.
                if ((pdx.nDownState != pdx.nBackDownState) || (pdx.nFileSizeEnd !=  pdx.nBakFileSizeEnd))
                {
                    rchanged++;
                    String strDownSize = string.Empty;
                    int nPercent = 0;

                    pdx.nBackDownState = pdx.nDownState;
                    pdx.nBakFileSizeEnd = pdx.nFileSizeEnd;

                    int px = 0;
                    // Row percent: 512 of 2048 bytes gives 25. The value is capped at 100 below.
                    if ((pdx.nFileSizeEnd != 0) || (pdx.nFileSizeReal != 0))
                    {
                        px = Math.Abs((int)((pdx.nFileSizeEnd * 100) / pdx.nFileSizeReal));
                    }

                    String strPercent = string.Empty;
                    if (px > 100)
                    {
                        px = 100;
                    }

                    strPercent = "(" + px + "%)";

                    // 5의 값이 다운로드가 완료된 값임
                    if (pdx.nDownState == 5)
                    {
                        // Completed rows show their full size with the percent and a full bar.
                        String strFileSize = Utils.SetSizerFormatEx(pdx.nFileSizeReal);
                        strDownSize = strFileSize + " " + strPercent; // strPercent는 퍼센트 정보임

                        this.InvokeOnMainThread(() =>
                        {
                            pdx.cProgressBar.SetProgressValue(100);
                            _dataSource.Contents[i].cProgressBar.SetProgressValue(100);
                            pdx.cProgressBar.SetProgressTextInfo(strDownSize);
                            pdx.nDownSpeedInfo = "0.0 MB/초";
                            _dataSource.SetContents(pdx, i);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            ReLoadTable();
                        });
                    }
                    else
                    {
                        // Stopped, filtering-check, blocked and 7777 or 9999 rows get zero speed
                        // text.
                        if ((pdx.nDownState == 2) || (pdx.nDownState == 9) || (pdx.nDownState == 7777) || (pdx.nDownState == 15) || (pdx.nDownState == 16) || (pdx.nDownState == 9999))
                        {
                            this.InvokeOnMainThread(() =>
                            {
                                pdx.nDownSpeedInfo = "0.0 MB/초";
                                _dataSource.SetContents(pdx, i);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                ReLoadTable();
                            });
                        }

                        // Text such as "512 B/2 KB (25%)" in the Utils format; the percent below
                        // treats a zero size as 1.
                        strDownSize = Utils.SetSizerFormatEx(pdx.nFileSizeEnd) + "/" + Utils.SetSizerFormatEx(pdx.nFileSizeReal) + " " + strPercent; // 퍼센트 정보임
                        
                        nPercent = (int)((pdx.nFileSizeEnd * 100) / ((pdx.nFileSizeReal <= 0) ? 1 : pdx.nFileSizeReal)); 
                    }
                    
                    string strText1 = string.Empty;

                    // The bar text is read on the main thread, and the invoke waits, so strText1
                    // is filled before the comparison.
                    this.InvokeOnMainThread(() =>
                    {
                        strText1 = _dataSource.Contents[i].cProgressBar.GetProgressTextInfo();
                    });
                    
                    // A row is rewritten only when its text would change.
                    if (!strText1.Equals(strDownSize))
                    {
                        this.InvokeOnMainThread(() =>
                        {
                            if (pdx.nDownState == 1)//다운로드중일땐 속도표기를 위해 별도로 처리
                            {
                                pdx.cProgressBar.SetProgressValue(nPercent);
                                pdx.cProgressBar.SetProgressTextInfo(strDownSize);
                                pdx.nDownSpeedInfo = StaticPercent.StringValue; //속도표기정보갱신
                                _dataSource.SetContents(pdx);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);

                                // Only a downloading row reloads its column 2 cell, which shows
                                // the speed copied from the label.
                                if (_dataSource.Contents[i].nDownState == 1)
                                {
                                    NSIndexSet indexSet = new NSIndexSet(i);
                                    NSIndexSet columnSet = new NSIndexSet(2);
                                    ListCtrl.ReloadData(indexSet, columnSet);
                                }
                            }
                            else
                            {
                                pdx.cProgressBar.SetProgressTextInfo(strDownSize);
                                _dataSource.SetContents(pdx);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);

                                if (_dataSource.Contents[i].nDownState == 1)
                                {
                                    NSIndexSet indexSet = new NSIndexSet(i);
                                    NSIndexSet columnSet = new NSIndexSet(2);
                                    ListCtrl.ReloadData(indexSet, columnSet);
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Stores the credentials from the reply and acts on the result. Auth sets m_bAuth and
        /// shows the start button if nothing is running. Each failure picks its dialog: DUPC 2, ID
        /// 10, PW 11, STOP 12, SERVERSTOP 13, FAIL 14. Other results do nothing.
        /// </summary>
        public void OnResult_Login(INFOAUTH pLogin)
        {
            try
            {
                m_UserID = Utils.ByteToString(pLogin.pUserID);
                m_UserPW = Utils.ByteToString(pLogin.pUserPW);

                switch ((LOGIN_RESULT)pLogin.nResult)
                {
                    case LOGIN_RESULT.LOGIN_RESULT_AUTH:

                        // This unblocks timer_FileListREQ, which sends the queued list on its next
                        // tick.
                        m_bAuth = true;
                        if (!m_bDownStart)
                        {
                            this.InvokeOnMainThread(() =>
                            {
                                this.DownLoadButton.Tag = 1;
                                this.DownLoadButton.Image = NSImage.ImageNamed("btn_start_1.jpg");
                            });
                        }
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_FAIL_DUPC:
                        _callMode = 2;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_FAIL_ID:
                        _callMode = 10;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_FAIL_PW:
                        _callMode = 11;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_FAIL_STOP:
                        _callMode = 12;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_SERVERSTOP:
                        _callMode = 13;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                    case LOGIN_RESULT.LOGIN_RESULT_FAIL:
                        _callMode = 14;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Turns a non-empty item reply into rows through FileToListSet, then clicks the download
        /// button with tag 1 so that the start branch runs.
        /// </summary>
        public void OnResult_Item_Add(byte[] buf)
        {
            // 들어온 값을 파일 항목에 집어 넣어줌
            string strMsg = Utils.ByteToString(buf);

            if (strMsg != "")
            {
                // FileToListSet => AddItemToItemText를 호출함
                PDOWNCONTEXT fileContext = FileToListSet(strMsg);

                // Keeps FileToListSet's returned context; it holds no reply data.
                pProcessFile = fileContext;

                this.InvokeOnMainThread(() =>
                {
                    DownLoadButton.Tag = 1;
                    DownLoadButton.PerformClick(Self);
                });
            }
        }
        
        /// <summary>
        /// Handles the pre-download reply for one row. Result 4 prepares the local file and then
        /// either marks the row complete, stops for lack of disk space, or sends LOAD_DOWNLOAD with
        /// the resume offset. Other results show a dialog, mark the row cancelled (3) and stop.
        /// </summary>
        public void OnResult_DownLoadPre(LOADPREDOWN pRedown)
        {
            try
            {
                // The row is found by board file index. Rows downloading (1), blocked (15, 16),
                // complete (5) or in 7777 are left alone.
                PDOWNCONTEXT pCurrentTrans = _dataSource.GetContents(pRedown.nFileIdx); // 오라클 DB의 인덱스와 일치

                // 이미 하고 있는 중이면 처리하지 않는다
                if ((pCurrentTrans.nDownState == 1) || (pCurrentTrans.nDownState == 15) ||
                                                    (pCurrentTrans.nDownState == 16) ||
                                                    (pCurrentTrans.nDownState == 5) || (pCurrentTrans.nDownState == 7777))
                {
                    return;
                }

                // The server's file number is stored before anything else so later replies can
                // find the row by it.
                pCurrentTrans.nFileNo = pRedown.nFileNo;

                this.InvokeOnMainThread(() =>
                {
                    _dataSource.SetContents(pCurrentTrans);
                    ListCtrl.DataSource = _dataSource;
                    ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                    UpdateLoadTable();
                });

                int downRes = pRedown.nResult;

                if (downRes == 4)//다운로드요청
                {
                    ulong nOpenSize = 0;

                    // After a save path change, paths are rebuilt in 4096-byte buffers: save path
                    // and folder get the base path, and the full path gets base/filename. A name
                    // escaping the base ends processing.
                    if (m_strFolderChange == "1")
                    {
                        pCurrentTrans.pFolderName = new byte[4096];
                        pCurrentTrans.pFullPath = new byte[4096];
                        pCurrentTrans.pSavePath = new byte[4096];
                        string strGetFileName = Utils.ByteToString(pCurrentTrans.pFileName);
                        string strFullPath = m_rPathBasic + @"/" + strGetFileName;
                        if (!IsPathInside(m_rPathBasic, strFullPath))
                        {
                            return;
                        }
                        byte[] basicPathBytes = Utils.StringToByte(m_rPathBasic);
                        byte[] fullPathBytes = Utils.StringToByte(strFullPath);
                        Buffer.BlockCopy(basicPathBytes, 0, pCurrentTrans.pSavePath, 0, basicPathBytes.Length);
                        Buffer.BlockCopy(basicPathBytes, 0, pCurrentTrans.pFolderName, 0, basicPathBytes.Length);
                        Buffer.BlockCopy(fullPathBytes, 0, pCurrentTrans.pFullPath, 0, fullPathBytes.Length);
                    }

                    String szFullPath = Utils.ByteToString(pCurrentTrans.pFullPath);

                    // The folder buffer becomes a copy of the save path.
                    pCurrentTrans.pFolderName = new byte[4096];

                    Buffer.BlockCopy(pCurrentTrans.pSavePath, 0, pCurrentTrans.pFolderName, 0, pCurrentTrans.pSavePath.Length);

                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pCurrentTrans);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                    });

                    // An existing file's length becomes the resume offset. Otherwise an empty file
                    // is created along with its directories, and the offset stays 0.
                    if (System.IO.File.Exists(szFullPath))
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(szFullPath);
                        nOpenSize = (ulong)info.Length;
                    }
                    else
                    {
                        // 존재하지 않음 파일을 새로 만들어야함
                        Directory.CreateDirectory(Path.GetDirectoryName(szFullPath));
                        System.IO.FileStream fs = System.IO.File.Create(szFullPath);
                        fs.Close();
                    }

                    // A file already at full size is marked complete, and the tag is set to 1 so
                    // NextDownloadStart moves on instead of stopping.
                    if ((0 < nOpenSize) && (nOpenSize == pCurrentTrans.nFileSizeReal))
                    {
                        pCurrentTrans.nDownState = 5;//"다운로드 완료" 갱신
                        pCurrentTrans.nFileSizeEnd = pCurrentTrans.nFileSizeReal;
                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pCurrentTrans);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            UpdateLoadTable();

                        });
                        this.InvokeOnMainThread(() =>
                        {
                            DownLoadButton.Tag = 1;
                        });
                        

                        NextDownloadStart();
                        ReSetTransInfo(true);
                        return;
                    }

                    // Free space comes from the drive whose name equals the path's root. With no
                    // match it stays 0 and the check below fails.
                    string strDrive = System.IO.Path.GetPathRoot(Utils.ByteToString(pCurrentTrans.pFullPath));
                    ulong nFreeSpace = 0;
                    foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
                    {
                        if (drive.Name == strDrive)
                        {
                            nFreeSpace = (ulong)drive.AvailableFreeSpace;
                            break;
                        }
                    }

                    // The remaining bytes must be less than the free space: a 2,000,000,000 byte
                    // file with 500,000,000 on disk needs more than 1,500,000,000 free. Otherwise
                    // the row is stopped and dialog 18 reports low disk space.
                    if (nFreeSpace <= pCurrentTrans.nFileSizeReal - nOpenSize)
                    {
                        pCurrentTrans.bReDownCheck = false;

                        pCurrentTrans.nDownState = 2;

                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pCurrentTrans);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            UpdateLoadTable();
                            SetTimer(ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE, 10);
                        });
                        // The button is clicked with tag 2, the stop state, and Set_Down_Stop is
                        // also called directly.
                        this.InvokeOnMainThread(() =>
                        {
                            DownLoadButton.Tag = 2;
                            DownLoadButton.PerformClick(Self);
                            Set_Down_Stop();
                        });

                        _callMode = 18;

                        this.InvokeOnMainThread(() =>
                        {
                            AlramViewButton.PerformClick(Self);
                        });
                    }
                    else
                    {
                        // Carries the same identifiers and free flag rule as the pre-download
                        // message.
                        LOADDOWN pMsg = new LOADDOWN();
                        pMsg.nFileType = (uint)pCurrentTrans.nFileType;
                        pMsg.nPurchaseIndex = pCurrentTrans.nPurchaseIndex;
                        pMsg.nBoardIndex = pCurrentTrans.nBoardIndex;
                        pMsg.nFileIdx = pCurrentTrans.nBoardFileIndex;

                        if (pCurrentTrans.nFree == 1)
                        {
                            pMsg.nFree = 1;
                        }
                        else
                        {
                            pMsg.nFree = 0;
                        }

                        pMsg.nDownSpeed = 0;
                        // The resume offset tells the server where to begin. OnResult_DownLoad
                        // copies the returned point into the row's start and end sizes.
                        pMsg.nDownStartPoint = nOpenSize;
                        pMsg.nResult = 0;
                        pMsg.pServerInfo = new byte[50];
                        _netWork.SendData(MESSAGE_TYPE.LOAD_DOWNLOAD, pMsg);
                    }
                }
                else
                {
                    // Error codes 0, 1, 2, 7 and 22 map to dialogs 19, 20, 21, 22 and 2. Other
                    // codes show nothing but still cancel the row.
                    switch (downRes)
                    {
                        case 0:
                            _callMode = 19;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 1:
                            _callMode = 20;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 2:
                            _callMode = 21;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 7:
                            _callMode = 22;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 22:
                            _callMode = 2;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                    }

                    // Cancelled (3) is not a pending state, so the start paths skip this row from
                    // now on.
                    pCurrentTrans.nDownState = 3;

                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pCurrentTrans);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                    });

                    // When a start is in progress, the next file is tried first, and then
                    // everything is stopped.
                    if (m_bDownStart)
                    {
                        NextDownloadStart();
                    }
                    Set_Down_Stop();
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        public void OnResult_DownLoad(LOADDOWN pDownPro)
        {
            try
            {
                PDOWNCONTEXT pCurrentTrans = _dataSource.GetContents(pDownPro.nFileIdx); // 오라클 DB의 인덱스와 일치

                // 이미 작업이 끝났다면 종료
                if (pCurrentTrans.nDownState == 5)
                {
                    return;
                }

                int dcRes = pDownPro.nResult;

                if (dcRes == 4)
                {
                    // A reply that arrives after the user stopped is dropped.
                    if (!m_bDownStart)
                    {
                        return;
                    }

                    // The start and end sizes both begin at the server's start point, so progress
                    // counts from the resumed size.
                    pCurrentTrans.nFileSizeStart = pDownPro.nDownStartPoint;
                    pCurrentTrans.nFileSizeEnd = pDownPro.nDownStartPoint;

                    pCurrentTrans.bCopyRightChecked = true;

                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pCurrentTrans);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        ReLoadTable();
                    });

                    if ((pCurrentTrans.nDownState != 1) || (pCurrentTrans.nDownState != 15) ||
                                                            (pCurrentTrans.nDownState != 16) || (pCurrentTrans.nDownState != 7777))
                    {
                        if (pCurrentTrans.nDownState != 5)
                        {
                            // The info request names the row by board file index and carries
                            // m_pUID.
                            DOWNINFO pMsg = new DOWNINFO();
                            pMsg.nFileIdx = pCurrentTrans.nBoardFileIndex;
                            pMsg.nServiceId = 0;
                            pMsg.nUID = (ulong)m_pUID;
                            pMsg.nDownSpeed = 0;
                            _netWork.SendData(MESSAGE_TYPE.LOAD_DOWNINFO, pMsg);
                        }
                    }
                }
                else
                {
                    // Codes 0, 1, 2, 3, 7 or 21, 10, 11, 12, 13, 14 and 15 map to dialogs 19, 20,
                    // 21, 23, 22, 24, 25, 26, 27, 28 and 29.
                    switch (dcRes)
                    {
                        case 0:
                            _callMode = 19;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 1:
                            _callMode = 20;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 2:
                            _callMode = 21;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 3:
                            _callMode = 23;//같은 이름의 파일이 존재합니다.

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 7:
                        case 21:
                            _callMode = 22;//해당파일의 서버부하로 전송이 불가능합니다.

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 10:
                            _callMode = 24;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 11:
                            _callMode = 25;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 12:
                            _callMode = 26;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 13:
                            _callMode = 27;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 14:
                            _callMode = 28;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                        case 15:
                            _callMode = 29;

                            this.InvokeOnMainThread(() =>
                            {
                                AlramViewButton.PerformClick(Self);
                            });
                            break;
                    }

                    // The row is cancelled whatever the code, even when no dialog matched.
                    pCurrentTrans.nDownState = 3;

                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pCurrentTrans);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        ReLoadTable();
                    });

                    if (m_bDownStart)
                    {
                        NextDownloadStart();
                    }
                    Set_Down_Stop();
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        public void OnResult_DownLoadEnd(byte[] buf)
        {
        }

        /// <summary>
        /// Handles the download-info reply. It stores the server file name and, when the data
        /// source's DownCount is 0, starts a fetch thread. Large files use libmgrid first and plain
        /// HTTP after a native failure; small and subtitle files use plain HTTP.
        /// </summary>
        public void OnResult_DownInfo(DS_LIST dpList)
        {
            PDOWNCONTEXT pCurrentTrans;

            try
            {
                // Blocks the calling thread for one second before reading the row.
                System.Threading.Thread.Sleep(1000);

                // The row is found by the file number stored from the pre-download reply. Complete
                // or downloading rows are skipped.
                pCurrentTrans = _dataSource.GetDownContextBoardByNo(dpList.nFileNo);

                if ((pCurrentTrans.nDownState == 5) || (pCurrentTrans.nDownState == 1))
                {
                    return;
                }

                // The server name is copied into a 256-byte buffer; a longer name throws and is
                // swallowed.
                pCurrentTrans.FileServerInfo.szFilePath = new byte[256];
                Buffer.BlockCopy(dpList.szFileName, 0, pCurrentTrans.FileServerInfo.szFilePath, 0, dpList.szFileName.Length);

                this.InvokeOnMainThread(() =>
                {
                    _dataSource.SetContents(pCurrentTrans);
                    ListCtrl.DataSource = _dataSource;
                    ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                    ReLoadTable();
                });
                
                // With another download counted, no fetch starts here.
                if (_dataSource.DownCount() == 0)
                {
                    bool bSkip = false;

                    string strFullPath = Utils.ByteToString(pCurrentTrans.pFullPath);

                    // Subtitle extensions anywhere in the path, or sizes under 10,000,000 bytes,
                    // skip the native path.
                    if (strFullPath.Contains(".ass") || strFullPath.Contains(".srt") || strFullPath.Contains(".smi") || 
                        pCurrentTrans.nFileSizeReal < 10000000)
                    {
                        bSkip = true;
                    }
                    

                    // 10메가는 안됨
                    if (bSkip == false)
                    {
                        // bGridCheck false means the native path has not failed for this row.
                        if (pCurrentTrans.bGridCheck == false)
                        { 
                            pCurrentTrans.bGridCheck = false;

                            this.InvokeOnMainThread(() =>
                            {
                                _dataSource.SetContents(pCurrentTrans);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                UpdateLoadTable();

                                if ((pCurrentTrans.nDownState != 1) && (pCurrentTrans.nDownState != 5))
                                {
                                    pCurrentTrans.bReDownCheck = true;
                                    this.InvokeOnMainThread(() =>
                                    {
                                        _dataSource.SetContents(pCurrentTrans);
                                        ListCtrl.DataSource = _dataSource;
                                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                        UpdateLoadTable();
                                    });
                                    // The native transfer runs on its own thread because
                                    // StartMGridDownlad blocks while polling.
                                    new Thread(new ParameterizedThreadStart(StartMGridDownlad)).Start(pCurrentTrans);
                                }
                            });
                        }
                        else
                        {
                            // A row whose native attempt failed is fetched over HTTP.
                            pCurrentTrans.bGridCheck = true;

                            this.InvokeOnMainThread(() =>
                            {
                                _dataSource.SetContents(pCurrentTrans);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                UpdateLoadTable();
                            });

                            new Thread(new ParameterizedThreadStart(_downloadProcHigh)).Start(pCurrentTrans.nBoardFileIndex);
                        }
                    }
                    else if ((pCurrentTrans.nDownState != 1) && (pCurrentTrans.nDownState != 5) && (!pCurrentTrans.bReDownCheck))
                    {
                        // Small files go to HTTP unless a native retry is already pending for the
                        // row.
                        pCurrentTrans.bGridCheck = true;

                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pCurrentTrans);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            UpdateLoadTable();
                        });

                        // The thread receives the board file index and looks the row up itself.
                        new Thread(new ParameterizedThreadStart(_downloadProc)).Start(pCurrentTrans.nBoardFileIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Runs one native transfer for a row on a worker thread. It builds the JSON job, calls
        /// startDownload, then polls getDownInfo until the file completes, fails or the row is
        /// stopped. A failure marks the row stopped, and most failures move on to the next file;
        /// completion starts the next file or the summary.
        /// </summary>
        private void StartMGridDownlad(object param)
        {
            Thread.Sleep(1);

            PDOWNCONTEXT pfile = (PDOWNCONTEXT)param;

            // 데이터 조합
            String groupJson = "{\"filesize\":\"{0}\",\"hash\":\"{1}\",\"index\":\"{2}\",\"localfilename\":\"{3}\",\"server\":\"{4}\",\"site\":\"{5}\",\"user_name\":\"{10}\",\"user_params\":\"{22}\",\"user_pwd\":\"{11}\",\"serverfilename\":\"{7}\"}";

            // Fills the JSON template by replacing each numbered placeholder with a value.
            groupJson = groupJson.Replace("{10}", "YOUR_GRID_USER");
            groupJson = groupJson.Replace("{11}", "YOUR_GRID_PASSWORD");
            groupJson = groupJson.Replace("{5}", "melnodor");
            groupJson = groupJson.Replace("{4}", "http://grid.download.example");
            // Backslashes and quotes in paths are escaped so the JSON stays valid: a"b becomes
            // a\"b.
            groupJson = groupJson.Replace("{7}", Utils.ByteToString(pfile.FileServerInfo.szFilePath).Replace("\\", "\\\\").Replace("\"", "\\\""));
            groupJson = groupJson.Replace("{2}", Convert.ToString(pfile.nBoardFileIndex));
            groupJson = groupJson.Replace("{22}", "");

            // The hash field is the server path's text before its first underscore, or the whole
            // path when it has none.
            String[] linkStrArr = Utils.ByteToString(pfile.FileServerInfo.szFilePath).Split('_');
            if (linkStrArr.Length > 0)
            {
                groupJson = groupJson.Replace("{1}", linkStrArr[0]);
            }
            // The size is the full real size, not the remaining part.
            groupJson = groupJson.Replace("{0}", pfile.nFileSizeReal.ToString());
            groupJson = groupJson.Replace("{3}", Utils.ByteToString(pfile.pFullPath).Replace("\\", "\\\\").Replace("\"", "\\\""));

            // Expiry value passed with the signature.
            long exp = Utils.ConvertDatetimeToInt(DateTime.Now.Ticks) + 280800;

            String link = Utils.ByteToString(pfile.FileServerInfo.szFilePath);
            // MD5 of the salt, a slash, the server path and the expiry, Base64-encoded and then
            // made URL-safe below.
            String md5Str = Utils.Base64Encode(Utils.CreateMD5("YOUR_SIGNING_SALT" + "/" + link + exp));
            // '+' becomes '-', '/' becomes '_', and padding '=' is dropped.
            md5Str = md5Str.Replace("+", "-");
            md5Str = md5Str.Replace("/", "_");
            md5Str = md5Str.Replace("=", "");

            String path = Utils.ByteToString(pfile.pFullPath);

            String url = "st=" + md5Str + "&e=" + exp + "&dn=" + path;

            groupJson = groupJson.Replace("{22}", url);

            int nFailCount = 0;

            try
            {
                m_bRunning = true;
                // The job is copied into unmanaged ANSI memory for the native call.
                IntPtr intptr = Marshal.StringToHGlobalAnsi(groupJson);
                int result = (int)startDownload(intptr); 

                if (result < 0)
                {
                    // -2 is retried once with the same job. Other negative results mark the row
                    // for the HTTP path with bGridCheck and move on.
                    if (result == -2)
                    {
                        result = (int)startDownload(intptr);
                    }
                    else
                    {
                        m_bRunning = false;
                        pfile.bGridCheck = true;
                        stopDownload();
                        pfile.nDownState = 2;
                        pfile.nDownSpeedInfo = "0.0 MB/초";

                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pfile);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            ListCtrl.ReloadData();
                        });
                        NextDownloadStart();
                        return;
                    }
                }

                // A second negative result also stops the row and moves on.
                if (result < 0)
                {
                    m_bRunning = false;
                    stopDownload();
                    pfile.nDownState = 2;
                    pfile.nDownSpeedInfo = "0.0 MB/초";

                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pfile);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        ListCtrl.ReloadData();
                    });
                    NextDownloadStart();
                    return;
                }

                // Zero means the native transfer started, so the row becomes downloading.
                if (result == 0)
                {
                    m_bRunning = true;
                    pfile.nDownState = 1;
                    pfile.nDownCurrentSpeed = m_CurrentFileSize;
                    pfile.nFileSizeEnd = m_ReceiveSize;
                    this.InvokeOnMainThread(() =>
                    {
                        _dataSource.SetContents(pfile);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                    });
                }

                // Polls every millisecond; each pass reads the native status into the shared speed
                // and size fields.
                while (m_bRunning)
                {
                    Thread.Sleep(1);
                    int state = ParsingDownInfo();

                    // The row's state is refreshed from the data source during progress, so a user
                    // stop (2) ends the loop here.
                    if (pfile.nDownState == 2)
                    {
                        stopDownload();
                        pfile.nDownSpeedInfo = "0.0 MB/초";
                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pfile);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            ListCtrl.ReloadData();
                        });
                        break;
                    }

                    if (state > 3) //다운로드 경과
                    {
                        // State 4 stops the row and returns without starting another file.
                        if (state == 4)
                        {
                            m_bRunning = false;
                            stopDownload();
                            pfile.nDownState = 2;
                            pfile.nDownSpeedInfo = "0.0 MB/초";

                            this.InvokeOnMainThread(() =>
                            {
                                _dataSource.SetContents(pfile);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                ListCtrl.ReloadData();
                            });
                            return;
                        }

                        // Other states above 3 are counted, and the fourth one stops the row,
                        // marks it for HTTP and moves on.
                        nFailCount++;
                        if (nFailCount == 4)
                        {
                            nFailCount = 0;
                            m_bRunning = false;
                            stopDownload();
                            pfile.bGridCheck = true;
                            pfile.nDownState = 2;
                            pfile.nDownSpeedInfo = "0.0 MB/초";

                            
                            this.InvokeOnMainThread(() =>
                            {
                                _dataSource.SetContents(pfile);
                                ListCtrl.DataSource = _dataSource;
                                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                                ListCtrl.ReloadData();
                            });

                            this.InvokeOnMainThread(() =>
                            {
                                // Tag 1 makes NextDownloadStart take its start branch.
                                DownLoadButton.Tag = 1;
                            });

                            NextDownloadStart();
                            return;
                        }
                    }

                    // State 2 is progress; the received size is counted from the resume point.
                    if (state == 2) //전송중 ..
                    {
                        pfile.nDownCurrentSpeed = m_CurrentFileSize;
                        pfile.nFileSizeEnd = m_ReceiveSize;
                        // Resumed at 500,000,000 with 100,000,000 received gives an end size of
                        // 600,000,000.
                        pfile.nFileSizeEnd = pfile.nFileSizeStart + m_ReceiveSize;

                        this.InvokeOnMainThread(() =>
                        {
                            pfile.nDownState = _dataSource.GetContents(pfile.nBoardFileIndex).nDownState; // 중지 버튼으로 바뀐 상태
                            _dataSource.SetContents(pfile);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        });
                        // Runs on this worker thread; its widget updates marshal themselves.
                        ReSetTransInfo(true);
                    }

                    // State 3 completes the row, then starts the next file if
                    // nextContentsDownCheck reports one, or shows the summary otherwise.
                    if (state == 3) //전송완료
                    {
                        m_bRunning = false;
                        pfile.nDownState = 5;
                        pfile.nFileSizeEnd = pfile.nFileSizeStart + m_ReceiveSize;
                        pfile.nDownSpeedInfo = "0.0 MB/초";

                        this.InvokeOnMainThread(() =>
                        {
                            _dataSource.SetContents(pfile);
                            ListCtrl.DataSource = _dataSource;
                            ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                            ListCtrl.ReloadData();
                        });
                        ReSetTransInfo(true);

                        if (_dataSource.nextContentsDownCheck())
                        {
                            this.InvokeOnMainThread(() =>
                            {
                                DownLoadButton.Tag = 1;
                            });
                            NextDownloadStart();
                        }
                        else
                        {
                            this.InvokeOnMainThread(() =>
                            {
                                DownLoadButton.Tag = 1;
                            });
                            completeFileTrans();
                        }
                    }
                }

                // Any exit from the loop ends the native transfer.
                m_bRunning = false;
                stopDownload();
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Reads the native status JSON and stores speed (multiplied by 1024), current file size
        /// and received size, then returns the state number. A missing key or a bad number throws
        /// to the caller.
        /// </summary>
        private int ParsingDownInfo()
        {
            JObject obj;
            IntPtr ptr;
            int state;

            ptr = getDownInfo();
            // The pointer is read as an ANSI string.
            obj = JObject.Parse(Marshal.PtrToStringAnsi(ptr));

            state = Convert.ToInt32(obj["state"].ToString());
            m_getSpeed = double.Parse(obj["speed"].ToString());
            m_getSpeed = m_getSpeed * 1024;
            m_CurrentFileSize = Convert.ToUInt64(obj["current_file_size"].ToString());
            m_ReceiveSize = Convert.ToUInt64(obj["receive_size"].ToString());

            return state;
        }

        /// <summary>
        /// Entry for the HTTP fetch of rows whose native attempt failed; it runs the same code as
        /// small files.
        /// </summary>
        private void _downloadProcHigh(object param)
        {
            _downloadProc(param);
        }

        // 그리드 없이 파일 서버에서 직접 받음 (작은 파일, 자막, 그리드 실패 후의 큰 파일)
        private void _downloadProc(object param)
        {
            // Fetches a row directly over HTTP on a worker thread, resuming from nFileSizeStart
            // and updating progress about once a second until the file is done or the row is
            // stopped.
            ulong nBoardFileIndex = (ulong)param;
            PDOWNCONTEXT pfile = _dataSource.GetContents(nBoardFileIndex);
            bool bRunning = true;
            // Bytes already on disk; the request and the file write both start here.
            ulong nHeld = pfile.nFileSizeStart;

            // 목록의 행을 갱신, bCheckStop 이면 중지 버튼으로 상태가 바뀌었을 때 갱신하지 않고 false
            bool UpdateRow(bool bCheckStop)
            {
                // Writes the row back on the main thread. With bCheckStop it returns false once
                // the table's row is no longer downloading (1); it then skips writing while this
                // copy still says 1, so the user's stop is not overwritten.
                bool bKeep = true;
                this.InvokeOnMainThread(() =>
                {
                    bKeep = !bCheckStop || _dataSource.GetContents(nBoardFileIndex).nDownState == 1;
                    if (bKeep || pfile.nDownState != 1)
                    {
                        _dataSource.SetContents(pfile);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        ListCtrl.ReloadData();
                    }
                });
                return bKeep;
            }

            // Marks the transfer running and the row downloading before the request.
            m_nDownloading = true;
            m_nFTPDownRecvSize = 0;
            pfile.nDownState = 1;
            pfile.nFTPSizeEnd = nHeld;
            UpdateRow(false);

            try
            {
                // The server path is escaped as a single URL segment.
                string url = "http://grid.download.example/" + Uri.EscapeDataString(Utils.ByteToString(pfile.FileServerInfo.szFilePath));
                // No timeout, so a stalled body read waits until the stream ends or fails.
                using (HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                using (FileStream fs = new FileStream(Utils.ByteToString(pfile.pFullPath), FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // The Range header "bytes=n-" asks for the rest of the file from the resume
                    // offset.
                    request.Headers.Range = new RangeHeaderValue((long)nHeld, null);
                    // OpenOrCreate keeps existing bytes, and the write position moves to the
                    // resume offset.
                    fs.Seek((long)nHeld, SeekOrigin.Begin);

                    // Reading from the headers lets the body stream as it arrives instead of
                    // buffering the whole file.
                    using (HttpResponseMessage response = http.Send(request, HttpCompletionOption.ResponseHeadersRead))
                    using (Stream body = response.Content.ReadAsStream())
                    {
                        // A non-success status throws; the catch logs it, the row ends stopped,
                        // and the next file is tried.
                        response.EnsureSuccessStatusCode();
                        // Reads in 64 KiB chunks.
                        byte[] buf = new byte[65536];
                        Stopwatch watch = Stopwatch.StartNew();
                        int n;
                        while (bRunning && (n = body.Read(buf, 0, buf.Length)) > 0)
                        {
                            fs.Write(buf, 0, n);
                            nHeld += (ulong)n;

                            // Updates once at least a second has passed, or when the file is fully
                            // received.
                            if (watch.ElapsedMilliseconds >= 1000 || nHeld >= pfile.nFileSizeReal)
                            {
                                // 초당 속도, 받은 크기
                                m_nFTPDownRecvSize = (nHeld - pfile.nFileSizeEnd) * 1000 / (ulong)Math.Max(1, watch.ElapsedMilliseconds);
                                // Rate since the last update: 3,145,728 bytes in 1,500 ms gives
                                // 2,097,152 per second.
                                watch.Restart();
                                // The previous end size is kept in nFTPSizeEnd before the new one
                                // is stored.
                                pfile.nFTPSizeEnd = pfile.nFileSizeEnd;
                                pfile.nFileSizeEnd = nHeld;
                                pfile.nDownCurrentSpeed = m_nFTPDownRecvSize;
                                // A stop from the table ends the loop after the current chunk.
                                bRunning = UpdateRow(true);
                                ReSetTransInfo(true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the row index and message; the outcome is then decided by how many bytes
                // arrived.
                LogInfo("_downloadProc " + nBoardFileIndex + " : " + ex.Message);
            }

            // Clears the running flag and records what was received, whatever the outcome.
            m_nDownloading = false;
            pfile.nFileSizeEnd = nHeld;
            pfile.nDownSpeedInfo = "0.0 MB/초";

            // Short of full size means stopped or failed: the row becomes 2, and only an end the
            // user did not ask for (bRunning still true) moves on to the next file.
            if (nHeld < pfile.nFileSizeReal)
            {
                // 중지 또는 실패
                pfile.nDownState = 2;
                UpdateRow(false);
                if (bRunning)
                {
                    NextDownloadStart();
                }
                return;
            }

            // Full size marks the row complete, and then the next file or the summary follows.
            pfile.nDownState = 5;
            UpdateRow(false);
            ReSetTransInfo(true);

            this.InvokeOnMainThread(() =>
            {
                DownLoadButton.Tag = 1;
            });
            if (_dataSource.nextContentsDownCheck())
            {
                NextDownloadStart();
            }
            else
            {
                completeFileTrans();
            }
        }

        /// <summary>
        /// Counts completed rows and failures, refreshes every row, stops when the data source
        /// reports no active downloads, and shows the summary dialog chosen by the exit options.
        /// </summary>
        private void completeFileTrans()
        {
            nCountComplete = 0;
            nCountFailed = 0;
            int filter = 0;
            int nothing = 0;

            // State 5 counts as success; every other state, including filtering (9) and retry (8),
            // counts as a failure.
            int cnt = _dataSource.Contents.Count;
            for (int i = 0; i < cnt; i++)
            {
                PDOWNCONTEXT pdx = _dataSource.Contents[i];
                if (pdx.nDownState == 5) // 다운로드 완료
                {
                    nCountComplete++;
                }
                else if (pdx.nDownState == 9)//free filtering
                {
                    filter++;
                    nCountFailed++;
                }
                else if (pdx.nDownState == 8)//auto retry
                {
                    nothing++;
                    nCountFailed++;
                }
                else
                {
                    nCountFailed++;
                }

                SetTimer(ONTIMER.DEF_TIMER_UPDATE_DATA_FORCE, 10);

                this.InvokeOnMainThread(() =>
                {
                    _dataSource.SetContents(pdx, i);
                    ListCtrl.DataSource = _dataSource;
                    ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                    ReLoadTable();
                });
            }

            // With no active downloads, the button is clicked with tag 2, the stop state.
            if (_dataSource.DownCount() == 0)
            {
                this.InvokeOnMainThread(() =>
                {
                    DownLoadButton.Tag = 2;
                    DownLoadButton.PerformClick(Self);
                });
                m_AutoDownStart = false;
            }

            // Exit-on-complete shows dialog 30 and then terminates; PC exit shows 31; otherwise 32
            // is shown.
            this.InvokeOnMainThread(() =>
            {   //m_rDownExitCheck의 경우 전송완료후 종료의 경우
                //m_rPCExit의 경우 프로그램 종료 체크
                if (m_rDownExitCheck == "1")	//완료시종료
                {
                    _callMode = 30;
                    AlramViewButton.PerformClick(Self);
                    NSApplication.SharedApplication.Terminate(this);
                }
                else
                {
                    //PC 종료
                    if (m_rPCExit == "1")
                    {
                        _callMode = 31;
                        AlramViewButton.PerformClick(Self);
                    }
                    else
                    {
                        _callMode = 32;
                        AlramViewButton.PerformClick(Self);
                    }
                }
            });
        }

        public static string SetItemStatus(int status)
        {
            string strStatusInfo = string.Empty;
            switch (status)
            {
                case 0:
                    {
                        strStatusInfo = "대기";
                        break;
                    }
                case 1:
                    {
                        strStatusInfo = "전송중";
                        break;
                    }
                case 2:
                    {
                        strStatusInfo = "중지";
                        break;
                    }
                case 3:
                    {
                        strStatusInfo = "취소";
                        break;
                    }
                case 4:
                    {
                        strStatusInfo = "에러";
                        break;
                    }
                case 5:
                    {
                        strStatusInfo = "완료";
                        break;
                    }
                case 6:
                    {
                        strStatusInfo = "연결중";
                        break;
                    }
                case 15:
                case 16:
                    {
                        strStatusInfo = "저작권 차단";
                        break;
                    }
                case 20://체크중 , 필터링
                    {
                        strStatusInfo = "필터링";
                        break;
                    }
                case 100:
                    {
                        strStatusInfo = "준비";
                        break;
                    }
                // States 7 to 14, and any unlisted state, give an empty label.
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                    {
                        break;
                    }
            }

            return strStatusInfo;
        }


        /// <summary>
        /// Appends a line to the log file in the app folder. With flag true the file is deleted
        /// first, so the log restarts. The folder must exist, which ViewDidAppear ensures.
        /// </summary>
        public void LogInfo(string str, bool flag = false)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            path += @"/MelnoDor/Logs.txt";

            if (flag)
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }

            // AppendAllText creates the file when it is missing.
            System.IO.File.AppendAllText(path, str + Environment.NewLine);
        }


        /// <summary>
        /// Removes every completed row and subtracts each one from the totals.
        /// </summary>
        partial void CompleteFileDeleteButtonClick(NSObject sender)
        {
            if (_dataSource.Contents.Count > 0)
            {
                List<int> pRemove = new List<int>();
                PDOWNCONTEXT pdxPath;
                for (int i = 0; i < _dataSource.Contents.Count; i++)
                {
                    pdxPath = _dataSource.Contents[i];
                    if (pdxPath.nDownState == 5) // 다운로드 완료
                    {
                        pRemove.Add(i);
                    }
                }

                for (int i = 0; i < pRemove.Count; i++)
                {
                    m_nFileCount--;
                    // Each removal shifts later rows up by one, so the i-th stored index is
                    // reduced by i: completed rows at 1 and 3 are removed at 1 and then at 2.
                    m_nFileSizeTotal -= _dataSource.Contents[pRemove[i] - i].nFileSizeReal;
                    _dataSource.Contents.RemoveAt(pRemove[i] - i);
                }

                ListCtrl.DataSource = _dataSource;
                ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                UpdateLoadTable();
            }
        }

        /// <summary>
        /// Toggle for the download button: tag 1 starts the transfer, any other tag stops it. With
        /// auto transfer "0" the first click only sets m_bFirstDownCheck. The start branch mirrors
        /// NextDownloadStart but runs directly, without marshalling its widget changes.
        /// </summary>
        partial void DownLoadButtonClick(NSObject sender)
        {
            int getTag = Convert.ToInt32(DownLoadButton.Tag);

            if (m_rDownAutoTrans == "0" && m_bFirstDownCheck == false)
            {
                m_bFirstDownCheck = true;

            }
            else
            {


                // Start: switch to the stop image, reset row counters, and look for pending rows.
                if (getTag == 1)
                {
                    this.DownLoadButton.Tag = 2;
                    this.DownLoadButton.Image = NSImage.ImageNamed("btn_stop_1.jpg");

                    m_bDownStart = true;

                    m_AutoDownStart = true;

                    //리스트 초기화해줌 
                    PDOWNCONTEXT pdx;
                    int count = _dataSource.Contents.Count;
                    for (int i = 0; i < count; i++)
                    {
                        pdx = _dataSource.Contents[i];
                        if ((pdx.nDownState != 5) && (pdx.nDownState != 15))
                        {
                            if ((pdx.nDownState != 1) || (pdx.nDownState != 2) || (pdx.nDownState != 20) || (pdx.nDownState != 100) || (pdx.nDownState != 15) || (pdx.nDownState != 16) || (pdx.nDownState != 7777))
                            {
                                pdx.nErrorCount = 0;
                                pdx.nStartTime = 0;
                                _dataSource.SetContents(pdx, i);
                            }
                        }
                    }

                    // 리스트중에 대기중상태인걸 찾아
                    int cnts = 0;
                    // Uses the same pending states as NextDownloadStart; each match clears
                    // m_bDownStart so Set_Down_Start can proceed.
                    for (int i = 0; i < count; i++)
                    {
                        pdx = _dataSource.Contents[i];
                        if ((pdx.nDownState == 0) || (pdx.nDownState == 1) || (pdx.nDownState == 2) || (pdx.nDownState == 7) || (pdx.nDownState == 8) || (pdx.nDownState == 9) || (pdx.nDownState == 21) || (pdx.nDownState == 100) || (pdx.nDownState == 20) || (pdx.nDownState == 6))
                        {
                            cnts++;
                            m_bDownStart = false;
                        } 

                        if (pdx.nDownState == 9) //필터링 체크가 호출이됏음  그래서 nDownState==9일때 8로 바꿔줌
                        {
                            pdx.nDownState = 8;
                            pdx.nConnRetries = 0;
                            _dataSource.SetContents(pdx, i);
                            SetTimer(ONTIMER.DEF_TIMER_DERLAY_FILTERING_STATUS, 10000);
                        }
                    }

                    // Nothing pending: dialog 17 is shown and the button is left on stop.
                    if (cnts == 0)
                    {
                        // 전송할 파일이 없음
                        m_bDownStart = false;
                        this.InvokeOnMainThread(() =>
                        {
                            this.DownLoadButton.Tag = 2;
                            this.DownLoadButton.Image = NSImage.ImageNamed("btn_stop_1.jpg");
                            _callMode = 17;
                            AlramViewButton.PerformClick(Self);
                        });
                        return;
                    }
                    Set_Down_Start();
                }
                else
                {
                    // Stop: restore the start image and halt transfers.
                    this.DownLoadButton.Tag = 1;
                    this.DownLoadButton.Image = NSImage.ImageNamed("btn_start_1.jpg");
                    Set_Down_Stop();
                }
            }
        }

        partial void HelpViewButtonClick(NSObject sender)
        {
        }

        /// <summary>
        /// Shows the selected row's full path in the path label.
        /// </summary>
        partial void ListCtrlClick(NSObject sender)
        {
            if (_dataSource.Contents.Count > 0)
            {
                nint selectedRow = ListCtrl.SelectedRow;
                if (selectedRow != -1)
                {
                    StaticPathLabel.StringValue = Utils.ByteToString(_dataSource.Contents[(int)selectedRow].pFullPath);
                }
            }
        }

        /// <summary>
        /// Moves the selected row to the end when no HTTP fetch is running and the row is filtering
        /// (20), waiting (0) or stopped (2), then selects it.
        /// </summary>
        partial void ListItemEndMoveDown(NSObject sender)
        {
            nint selectedRow = ListCtrl.SelectedRow;
            if (selectedRow != -1)
            {
                PDOWNCONTEXT selectedRowContent = _dataSource.GetContents((int)selectedRow);

                if (!m_nDownloading)
                {
                    if ((selectedRowContent.nDownState == 20) || (selectedRowContent.nDownState == 0) || (selectedRowContent.nDownState == 2))
                    {
                        _dataSource.Contents.Remove(selectedRowContent);
                        // A fresh list is built and assigned back to Contents.
                        List<PDOWNCONTEXT> newContents = new List<PDOWNCONTEXT>();
                        for (int i = 0; i < _dataSource.Contents.Count; i++)
                        {
                            newContents.Add(_dataSource.Contents[i]);
                        }
                        newContents.Add(selectedRowContent);
                        _dataSource.Contents = newContents;
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                        ListCtrl.SelectRow(_dataSource.Contents.Count - 1, false);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected row to the top under the same conditions and selects it.
        /// </summary>
        partial void ListItemFirstMoveUp(NSObject sender)
        {
            nint selectedRow = ListCtrl.SelectedRow;
            
            if (selectedRow != -1)
            {
                PDOWNCONTEXT selectedRowContent = _dataSource.GetContents((int)selectedRow);

                if (!m_nDownloading)
                {
                    if ((selectedRowContent.nDownState == 20) || (selectedRowContent.nDownState == 0) || (selectedRowContent.nDownState == 2))
                    {
                        _dataSource.Contents.Remove(selectedRowContent);
                        List<PDOWNCONTEXT> newContents = new List<PDOWNCONTEXT>();
                        newContents.Add(selectedRowContent);
                        for (int i = 0; i < _dataSource.Contents.Count; i++)
                        {
                            newContents.Add(_dataSource.Contents[i]);
                        }
                        _dataSource.Contents = newContents;
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                        ListCtrl.SelectRow(0, false);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected row down one place under the same conditions; it needs at least two
        /// rows and a selection.
        /// </summary>
        partial void ListItemMoveDown(NSObject sender)
        {

            if (_dataSource.Contents.Count > 1)
            {
                nint selectedRow = ListCtrl.SelectedRow;
                if (selectedRow == -1)
                {
                    return;
                }

                if (selectedRow >= _dataSource.Contents.Count)
                {
                    return;
                }
                
                PDOWNCONTEXT selectedRowContent = _dataSource.GetContents((int)selectedRow);

                if (!m_nDownloading)
                {
                    if ((selectedRowContent.nDownState == 20) || (selectedRowContent.nDownState == 0) || (selectedRowContent.nDownState == 2))
                    {
                        // After removal, the row is inserted before the item at selectedRow + 1 of
                        // the shorter list: [A,B,C,D] with B selected gives [A,C,B,D].
                        _dataSource.Contents.Remove(selectedRowContent);
                        List<PDOWNCONTEXT> newContents = new List<PDOWNCONTEXT>();
                        for (int i = 0; i < _dataSource.Contents.Count; i++)
                        {
                            if(i == (selectedRow+1))
                            {
                            	newContents.Add(selectedRowContent);
                            	newContents.Add(_dataSource.Contents[i]);	
                            }
                            else
                            {
                                newContents.Add(_dataSource.Contents[i]); 		
                            }
                        }

                        // When no item follows the insertion point, as for C in [A,B,C,D], the row
                        // is appended: [A,B,D,C].
                        if ((selectedRow + 1) >= _dataSource.Contents.Count)
                        {
                            newContents.Add(selectedRowContent);
                        }
                        
                        _dataSource.Contents = newContents;
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                        ListCtrl.SelectRow(selectedRow + 1, false);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected row up one place; the first row is left where it is.
        /// </summary>
        partial void ListItemMoveUp(NSObject sender)
        {            
            if (_dataSource.Contents.Count > 1)
            {
                nint selectedRow = ListCtrl.SelectedRow;
                if (selectedRow == -1)
                {
                    return;
                }

                // Row 0 has nothing above it, so the handler returns.
                if ((selectedRow - 1) < 0)
                {
                    return;
                }
                
                PDOWNCONTEXT selectedRowContent = _dataSource.GetContents((int)selectedRow);
            
                if (!m_nDownloading)
                {
                    if ((selectedRowContent.nDownState == 20) || (selectedRowContent.nDownState == 0) || (selectedRowContent.nDownState == 2))
                    {
                        // [A,B,C,D] with C selected: removal gives [A,B,D], and C goes before the
                        // item at index 1, giving [A,C,B,D].
                        _dataSource.Contents.Remove(selectedRowContent);
                        List<PDOWNCONTEXT> newContents = new List<PDOWNCONTEXT>();
                        for (int i = 0; i < _dataSource.Contents.Count; i++)
                        {
                            if (i == (selectedRow - 1))
                            {
                                newContents.Add(selectedRowContent);
                                newContents.Add(_dataSource.Contents[i]);
                            }
                            else
                            {
                                newContents.Add(_dataSource.Contents[i]);
                            }
                        }

                        _dataSource.Contents = newContents;
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                        ListCtrl.SelectRow(selectedRow - 1, false);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the PC-exit option: tag 1 turns it on and stores "1", any other tag turns it off
        /// and stores "0".
        /// </summary>
        partial void PCExitButton(NSObject sender)
        {
            // m_rPCExit  1:기본체크 2:체크
            if (Convert.ToInt32(PCExit.Tag) == 1)
            {
                NSUserDefaults defaults = new NSUserDefaults();
                m_rPCExit = "1";
                defaults.SetString(m_rPCExit, "MelnoDorPCExit");

                
                PCExit.Tag = 2;
                PCExit.Image = NSImage.ImageNamed("check_normal_2.jpg");
            }
            else
            {
                NSUserDefaults defaults = new NSUserDefaults();
                m_rPCExit = "0";
                defaults.SetString(m_rPCExit, "MelnoDorPCExit");
                
                PCExit.Tag = 1;
                PCExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
            }
        }

        /// <summary>
        /// Plays the selected row's file with AVPlayer, opening its full path as a local file URL.
        /// </summary>
        partial void PlayButtonClick(NSObject sender)
        {
            nint selectedRow = ListCtrl.SelectedRow;

            if (selectedRow != -1)
            {
                AVPlayer player = new AVPlayer(new AVPlayerItem(new AVUrlAsset(new NSUrl(Utils.ByteToString(_dataSource.GetContents((int)selectedRow).pFullPath), false))));
                player.Play();
            }
        }

        /// <summary>
        /// Toggles the exit-on-complete option in the same way as PCExitButton.
        /// </summary>
        partial void ProgramExitButton(NSObject sender)
        {
            // m_rDownExitCheck  1:기본체크 2:체크
            if (Convert.ToInt32(ProgramExit.Tag) == 1)
            {
                NSUserDefaults defaults = new NSUserDefaults();
                m_rDownExitCheck = "1";
                defaults.SetString(m_rDownExitCheck, "MelnoDorExitCheck"); //전송완료시터미널종료

                ProgramExit.Tag = 2;
                ProgramExit.Image = NSImage.ImageNamed("check_normal_2.jpg");
            }
            else
            {
                NSUserDefaults defaults = new NSUserDefaults();
                m_rDownExitCheck = "0";
                defaults.SetString(m_rDownExitCheck, "MelnoDorExitCheck"); //전송완료시터미널종료

                ProgramExit.Tag = 1;
                ProgramExit.Image = NSImage.ImageNamed("check_normal_1.jpg");
            }
        }

        /// <summary>
        /// Shows the selected row's file in the Finder.
        /// </summary>
        partial void SaveFolderOpenClick(NSObject sender)
        {
            nint selectedRow = ListCtrl.SelectedRow;
            if (selectedRow != -1)
            {
                using (NSUrl url = new NSUrl(Utils.ByteToString(_dataSource.GetContents((int)selectedRow).pFullPath), false))
                {
                    NSWorkspace.SharedWorkspace.ActivateFileViewer(new NSUrl[] { url });
                }
            }
        }

        /// <summary>
        /// Removes the selected row and its totals when no HTTP fetch is running and the row is
        /// filtering (20), waiting (0) or stopped (2).
        /// </summary>
        partial void SelectFileDeleteButtonClick(NSObject sender)
        {
            nint selectedRow = ListCtrl.SelectedRow;
            if (selectedRow != -1)
            {
                PDOWNCONTEXT selectedRowContent = _dataSource.GetContents((int)selectedRow);

                if (!m_nDownloading)
                {
                    if ((selectedRowContent.nDownState == 20) || (selectedRowContent.nDownState == 0) || (selectedRowContent.nDownState == 2))
                    {
                        m_nFileCount--;
                        m_nFileSizeTotal -= selectedRowContent.nFileSizeReal;
                        _dataSource.Contents.Remove(selectedRowContent);
                        ListCtrl.DataSource = _dataSource;
                        ListCtrl.Delegate = new DownContentsTableDelegate(this, _dataSource);
                        UpdateLoadTable();
                    }
                }
            }
        }

        partial void SettingButtonClick(NSObject sender)
        {

        }
    }
}
