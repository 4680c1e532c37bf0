/*
 * Runs the program through App against a StandInServer, one fresh home folder per test instance,
 * and checks the printed window, sheets and the files written to disk. A test's first Start
 * creates the server with that call's rate, and later starts in the same test reuse it. Dispose
 * kills every server and app the test started, then deletes the home folder. Link builds the
 * download link text; Rows and Names read the table rows out of the dictionary that Show returns.
 * Parallel test runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoDor.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoDor.Tests
{
    // Each test runs the program as a user does (console host, storyboard, links, typed commands)
    // against the stand-in server, in a home folder of its own.
    public sealed class JobTests : IDisposable
    {
        const string Movie = "10 5001 7001";
        const string Drama = "10 5002 7002";
        /// <summary>
        /// The GUID in "N" format gives each test instance a folder of its own under the temp path.
        /// </summary>
        readonly string _home = Path.Combine(Path.GetTempPath(), "melnodor-tests", Guid.NewGuid().ToString("N"));
        readonly List<IDisposable> _running = new List<IDisposable>();
        StandInServer _server;

        public JobTests()
        {
            Directory.CreateDirectory(_home);
        }

        public void Dispose()
        {
            // Disposal happens first, so the apps and the server are stopped before their home
            // folder is deleted.
            _running.ForEach(x => x.Dispose());
            Directory.Delete(_home, true);
        }

        string SaveFolder => Path.Combine(_home, "MelnoDor");

        App Start(int rateKBps, params string[] links)
        {
            // The rateKBps of any later Start in the same test is ignored, because the server
            // already exists.
            if (_server == null)
            {
                _server = new StandInServer(Path.Combine(AppContext.BaseDirectory, "data.txt"), 0, rateKBps);
                _running.Add(_server);
            }
            App app = new App(_home, _server.HttpPort, links);
            _running.Add(app);
            // Host prints "[window]" once the initial window has appeared, so no command is sent
            // before it exists.
            app.WaitFor("[window]");
            return app;
        }

        static string Link(string user, string products, string free = "0")
        {
            // For example, Link("melno melno123", Movie) encodes "melno melno123 10 5001 7001 0
            // 1&0": the user string, the products, the free field and a fixed "1&0", joined by
            // spaces.
            return App.Link(user + " " + products + " " + free + " 1&0");
        }

        static void AssertServed(string path, ulong number, long size)
        {
            byte[] local = File.ReadAllBytes(path);
            Assert.Equal(size, local.Length);
            // The file must match the served bytes from offset 0 over its whole length. The cast
            // to int holds for the sizes used here, up to 12000000.
            Assert.True(StandInServer.FileBytes(number, 0, (int)size).AsSpan().SequenceEqual(local), path + " differs from the served file");
        }

        static string[] Rows(Dictionary<string, string> shown)
        {
            // The number after "row " is sorted as an integer, so "row 10" comes after "row 9".
            return shown.Where(x => x.Key.StartsWith("row ")).OrderBy(x => int.Parse(x.Key.Substring(4))).Select(x => x.Value).ToArray();
        }

        static string[] Names(Dictionary<string, string> shown)
        {
            // The first column is the part before the first " | ".
            return Rows(shown).Select(x => x.Split(" | ")[0]).ToArray();
        }

        // turns auto start off in the settings sheet
        static void AutoStartOff(App app)
        {
            // The three lines run in order on the program's main thread, each against the front
            // controller at that moment. So the second and third clicks reach the settings sheet
            // that the first click opened.
            app.Send("click SavePathChange");
            app.Send("click AutoDownLoadCheck");
            app.Send("click OkButtonClick");
        }

        // auto start off, then the folder product's three rows listed and waiting
        App StartWithDramaListed()
        {
            App app = Start(0);
            AutoStartOff(app);
            app.Send("open " + Link("melno melno123", Drama));
            // An empty answer cancels the panel, so the files stay listed but not transferred,
            // since auto start is off.
            app.AnswerPanel();
            app.ShowUntil(x => Rows(x).Length == 3);
            return app;
        }

        [Fact]
        public void Start_ShowsSaveFolderAndTheSavedCheckButtons_AndStartWithNothingListedGivesAlarm17()
        {
            App app = Start(0);
            Dictionary<string, string> shown = app.Show();
            Assert.Equal(SaveFolder, shown["StaticPathLabel"]);
            Assert.True(Directory.Exists(SaveFolder));
            Assert.Contains("image=check_normal_1.jpg tag=1", shown["PCExit"]);
            Assert.Contains("image=check_normal_1.jpg tag=1", shown["ProgramExit"]);
            Assert.Equal("rows=0 selected=-1", shown["ListCtrl"]);

            // Each click changes the saved check from tag 1 to tag 2, which the restart below must
            // still show.
            app.Send("click PCExitButton");
            app.Send("click ProgramExitButton");
            app.Send("quit");
            Assert.True(app.WaitExit());

            // The restart reuses the same home folder and server, so the settings come from the
            // first run.
            app = Start(0);
            shown = app.Show();
            Assert.Contains("image=check_normal_2.jpg tag=2", shown["PCExit"]);
            Assert.Contains("image=check_normal_2.jpg tag=2", shown["ProgramExit"]);

            app.Send("click DownLoadButtonClick");
            // With no rows listed, the download button gives this alarm instead of starting.
            app.WaitFor("전송 가능한 파일이 존재하지 않습니다!");
        }

        [Fact]
        public void LinkWithBadFreeField_ShowsAlarm16()
        {
            App app = Start(0, Link("melno melno123", Movie, "7"));
            int sheet = app.WaitFor("[sheet] 알려드립니다");
            // Empty text matches any line, so this reads the first line after the sheet title, the
            // sheet's first text field line.
            Assert.Contains("잘못된 값이 인지되, 프로그램을 종료하겠습니다.", app.Line("", sheet + 1));
        }

        [Theory]
        [InlineData("melno wrong", "비밀번호가 틀립니다.")]
        [InlineData("nobody x", "존재하지 않는 아이디 입니다.")]
        [InlineData("halted halted123", "회원님은 현재 정지 상태입니다.")]
        public void RefusedLogin_ShowsItsAlarm(string user, string text)
        {
            App app = Start(0, Link(user, Movie));
            app.WaitFor(text);
        }

        [Fact]
        public void SecondLoginOfTheSameUser_YesTakesOver_AndTheFirstLosesItsConnection()
        {
            App first = StartWithDramaListed();

            App second = Start(0, Link("melno melno123", Drama));
            second.WaitFor("[sheet] 중복접속 처리");
            second.Send("click YesButtonClick");
            second.AnswerPanel();
            first.WaitFor("[sheet] 서버와의 연결이 종료되었습니다.");
            second.ShowUntil(x => Rows(x).Length == 3);
        }

        [Fact]
        public void TwoProducts_DownloadThroughGridAndDirect_ThenAlarm32_AndTheSameLinkAgainAddsNothing()
        {
            string link = Link("melno melno123", "10 5001,5002 7001,7002");
            App app = Start(0, link);
            app.AnswerPanel();
            int sheet = app.WaitFor("[sheet] 알려드립니다.");
            // Two lines after the title: the sheet's second printed line.
            Assert.Contains("전송성공 : 4 전송실패 : 0", app.Line("", sheet + 2));
            app.Send("click NoButtonClick");

            AssertServed(Path.Combine(SaveFolder, "movie.mp4"), 3001, 12000000);
            AssertServed(Path.Combine(SaveFolder, "Drama", "ep1.mp4"), 3002, 400000);
            AssertServed(Path.Combine(SaveFolder, "Drama", "ep2.mp4"), 3003, 300000);
            AssertServed(Path.Combine(SaveFolder, "Drama", "ep1.srt"), 3004, 2000);
            Assert.All(Rows(app.Show()), row => Assert.Matches(@" \| 완료 \| 100% .*\(100%\)", row));
            Assert.Contains("MESSAGE_TYPE.CHK_AUTH Send", File.ReadAllText(Path.Combine(SaveFolder, "Logs.txt")));

            // Over 3 s the server must count 2 to 4 new pings while the app stays connected.
            int pings = _server.Pings;
            Thread.Sleep(3000);
            Assert.InRange(_server.Pings - pings, 2, 4);

            // Only output after this point counts, so the earlier panel and alarm cannot satisfy
            // the waits below.
            int from = app.Count;
            app.Send("open " + link);
            app.Send("open " + Link("melno melno123", "10 5003 7003"));
            app.AnswerPanel("", from);
            app.WaitFor("해당파일의 서버부하로 전송이 불가능합니다", from);
            app.Send("click NoButtonClick");
            // The repeated link adds no rows; only the new product's busy.mp4 is appended.
            Assert.Equal(new[] { "movie.mp4", "ep1.mp4", "ep2.mp4", "ep1.srt", "busy.mp4" }, Names(app.Show()));
        }

        [Fact]
        public void ChosenFolder_TakesTheFolderProduct_AndNothingLeftGivesAlarm17()
        {
            string chosen = Path.Combine(_home, "chosen");
            Directory.CreateDirectory(chosen);
            App app = Start(0, Link("melno melno123", Drama));
            app.AnswerPanel(chosen);
            app.WaitFor("전송성공 : 3 전송실패 : 0");
            AssertServed(Path.Combine(chosen, "Drama", "ep2.mp4"), 3003, 300000);

            app.Send("click NoButtonClick");
            app.Send("click DownLoadButtonClick");
            app.WaitFor("전송 가능한 파일이 존재하지 않습니다!");
        }

        [Theory]
        [InlineData(Movie, "movie.mp4", 3001, 12000000)]
        [InlineData("10 5006 7006", "nogrid.mp4", 3008, 11000000)]
        public void StopButton_StopsTheTransfer_AndStartResumesFromThePartialFile(string product, string name, ulong number, long size)
        {
            App app = Start(1500, Link("melno melno123", product));
            app.AnswerPanel();
            // The transfer must be running past 0% with a speed shown, so the stop below leaves a
            // partial file.
            Dictionary<string, string> shown = app.ShowUntil(x => Rows(x)[0].Contains(" | 전송중 | ") && !Rows(x)[0].Contains("(0%)") && x["StaticPercent"] != "");
            Assert.Matches(@"^\d+\.\d (KB|MB)/초$", shown["StaticPercent"]);
            Assert.Matches(@"^\d\d:\d\d:\d\d$", shown["StaticTimeOver"]);

            // The same button stops a running transfer and later starts it again.
            app.Send("click DownLoadButtonClick");
            app.ShowUntil(x => Rows(x)[0].Contains(" | 중지 | "));
            string path = Path.Combine(SaveFolder, name);
            long partial = new FileInfo(path).Length;
            // The partial file must be neither empty nor complete, so the finished file proves the
            // transfer resumed from it.
            Assert.InRange(partial, 1, size - 1);

            app.Send("click DownLoadButtonClick");
            app.WaitFor("전송성공 : 1 전송실패 : 0");
            AssertServed(path, number, size);
        }

        [Theory]
        [InlineData("10 5003 7003", "해당파일의 서버부하로 전송이 불가능합니다")]
        [InlineData("10 5004 7004", "해당 컨텐츠는 구매기간이 만료 되었습니다.")]
        [InlineData("10 5005 7005", "로컬디스크의 용량이 부족합니다!")]
        public void RefusedOrTooLargeFile_ShowsItsAlarm(string product, string text)
        {
            App app = Start(0, Link("melno melno123", product));
            app.AnswerPanel();
            app.WaitFor(text);
            app.Send("click NoButtonClick");
            // The refused or too large file must not end up marked 완료 in the first row.
            Assert.DoesNotContain(" | 완료 | ", Rows(app.Show())[0]);
        }

        [Fact]
        public void ExitWhenDone_EndsTheProgramAfterTheLastFile()
        {
            App app = Start(0);
            app.Send("click ProgramExitButton");
            app.Send("open " + Link("melno melno123", Drama));
            app.AnswerPanel();
            app.WaitFor("컴퓨터를 종료합니다.");
            Assert.True(app.WaitExit());
        }

        [Fact]
        public void Settings_AutoStartOffIsKept_AndANewSaveFolderTakesTheListedFiles()
        {
            App app = StartWithDramaListed();
            // With auto start off, every listed row is in the 필터링 state.
            Assert.All(Rows(app.Show()), row => Assert.Contains(" | 필터링 | ", row));

            string other = Path.Combine(_home, "other");
            Directory.CreateDirectory(other);
            int from = app.Count;
            app.Send("click SavePathChange");
            app.WaitFor("[sheet] 환경설정", from);
            app.Send("click PathChangeButtonClick");
            // The "from" keeps the panel answered at start-up from matching this wait.
            app.AnswerPanel(other, from);
            app.Send("click OkButtonClick");
            app.Send("click DownLoadButtonClick");
            app.WaitFor("전송성공 : 3 전송실패 : 0");
            AssertServed(Path.Combine(other, "ep1.srt"), 3004, 2000);
            app.Send("quit");
            Assert.True(app.WaitExit());

            app = Start(0);
            from = app.Count;
            app.Send("click SavePathChange");
            app.WaitFor("[sheet] 환경설정", from);
            app.Send("show");
            // The settings sheet is now the front controller, so "show" prints its outlets, and
            // the auto start check is still off (tag 1) after the restart.
            Assert.Contains("image=check_normal_1.jpg tag=1", app.Line("AutoDownLoadCheck:", from));
        }

        [Fact]
        public void Rows_MoveUpDownFirstLast_OnlyWithinTheList()
        {
            App app = StartWithDramaListed();

            // Row 2 moves up to 1 and the selection follows it. Later moves past the top or bottom
            // leave the order unchanged.
            app.Send("select 2");
            app.Send("click ListItemMoveUp");
            Dictionary<string, string> shown = app.Show();
            Assert.Equal(new[] { "ep1.mp4", "ep1.srt", "ep2.mp4" }, Names(shown));
            Assert.Equal("rows=3 selected=1", shown["ListCtrl"]);

            app.Send("click ListItemFirstMoveUp");
            Assert.Equal(new[] { "ep1.srt", "ep1.mp4", "ep2.mp4" }, Names(app.Show()));
            app.Send("click ListItemMoveUp");
            Assert.Equal(new[] { "ep1.srt", "ep1.mp4", "ep2.mp4" }, Names(app.Show()));
            app.Send("click ListItemEndMoveDown");
            Assert.Equal(new[] { "ep1.mp4", "ep2.mp4", "ep1.srt" }, Names(app.Show()));
            app.Send("click ListItemMoveDown");
            shown = app.Show();
            Assert.Equal(new[] { "ep1.mp4", "ep2.mp4", "ep1.srt" }, Names(shown));
            Assert.Equal("rows=3 selected=2", shown["ListCtrl"]);
        }

        [Fact]
        public void RowClickDeletePlayAndShowInFolder_WorkOnTheSelectedRow()
        {
            App app = StartWithDramaListed();

            app.Send("select 1");
            // Selecting a row shows its file's path. Path.GetFullPath makes both sides comparable.
            Assert.Equal(Path.Combine(SaveFolder, "Drama", "ep2.mp4"), Path.GetFullPath(app.Show()["StaticPathLabel"]));
            app.Send("select 2");
            app.Send("click SelectFileDeleteButtonClick");
            Assert.Equal(new[] { "ep1.mp4", "ep2.mp4" }, Names(app.Show()));

            app.Send("click DownLoadButtonClick");
            app.WaitFor("전송성공 : 2 전송실패 : 0");
            app.Send("click NoButtonClick");
            Dictionary<string, string> totals = app.Show();
            Assert.Equal("2 / 2", totals["StaticFileCount"]);
            Assert.Equal("100%", totals["StaticAllPercent"]);
            app.Send("select 0");
            // Row 0 is the completed ep1.mp4. After moving it down, deleting the selected row
            // still removes nothing: both rows stay.
            app.Send("click ListItemMoveDown");
            app.Send("click SelectFileDeleteButtonClick");
            Assert.Equal(new[] { "ep1.mp4", "ep2.mp4" }, Names(app.Show()));

            int from = app.Count;
            app.Send("click PlayButtonClick");
            app.Send("click SaveFolderOpenClick");
            string ep1 = Path.Combine(SaveFolder, "Drama", "ep1.mp4");
            // 17 and 30 are the lengths of the "[AVPlayer] play: " and "[NSWorkspace] show in
            // folder: " prefixes. Both apply to the selected ep1.mp4.
            Assert.Equal(ep1, Path.GetFullPath(app.Line("[AVPlayer] play: ", from).Substring(17)));
            Assert.Equal(ep1, Path.GetFullPath(app.Line("[NSWorkspace] show in folder: ", from).Substring(30)));
        }

        [Fact]
        public void OneRow_ClickShowsItsPath_AndDeleteCompletedRemovesIt()
        {
            App app = Start(0, Link("melno melno123", Movie));
            app.AnswerPanel();
            app.WaitFor("전송성공 : 1 전송실패 : 0");
            app.Send("click NoButtonClick");
            app.Send("select 0");
            Assert.Equal(Path.Combine(SaveFolder, "movie.mp4"), Path.GetFullPath(app.Show()["StaticPathLabel"]));
            app.Send("click CompleteFileDeleteButtonClick");
            Assert.Empty(Rows(app.Show()));
        }

        [Fact]
        public void DeleteCompleted_RemovesOnlyTheCompletedRows()
        {
            App app = Start(0, Link("melno melno123", "10 5002,5003 7002,7003"));
            app.AnswerPanel();
            app.WaitFor("해당파일의 서버부하로 전송이 불가능합니다");
            app.Send("click NoButtonClick");
            app.ShowUntil(x => Rows(x).Count(row => row.Contains(" | 완료 | ")) == 3);

            app.Send("click CompleteFileDeleteButtonClick");
            Assert.Equal(new[] { "busy.mp4" }, Names(app.Show()));
            // Host prints "[exception]" for any exception it catches while running a command.
            Assert.DoesNotContain("[exception]", app.Output);
        }
    }
}
