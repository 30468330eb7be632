/*
 * Drives the SysLog singleton the way a host program would and checks what reaches the console,
 * the day log file and the two events. Each test gets its own temporary working directory, has
 * Console output captured in a StringWriter, and has both events recorded into lists. The
 * constructor sets all of this up before InitSysLog. Dispose calls ShowLeaveInfo while capture is
 * still active, then removes the handlers and restores Console and the directory before deleting
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SysLog.Tests {
    // One class, so that no two tests share the singleton or the Console at once.
    public class SysLogTests : IDisposable {
        private readonly SysLog m_log = SysLog.Instance;
        private readonly string m_old_dir = Environment.CurrentDirectory;
        private readonly TextWriter m_old_out = Console.Out;
        /// <summary>
        /// A Guid in the folder name gives each test instance its own folder, so one test's log
        /// files never show up in another.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "syslog-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter m_console = new StringWriter();
        private readonly List<LogMsg> m_sys = new List<LogMsg>();
        private readonly List<string> m_box = new List<string>();

        public SysLogTests() {
            Directory.CreateDirectory(m_dir);
            // The working directory changes before any logging, because DayPath expects the
            // LogFiles folder under m_dir.
            Environment.CurrentDirectory = m_dir;
            Console.SetOut(m_console);
            m_log.EventOnLogPrint_Sys += OnSys;
            m_log.EventOnLogPrint_Box += OnBox;
            m_log.InitSysLog("App", "1.2", "Acme Co.", "Copyright Acme");
            // This runs after InitSysLog, so whatever InitSysLog stored in m_log_date is replaced
            // with zero.
            m_log.m_log_date = 0;
        }

        public void Dispose() {
            // No target bit is set, so this call does not route the exit note to any output.
            m_log.ShowLeaveInfo(0);
            m_log.EventOnLogPrint_Sys -= OnSys;
            m_log.EventOnLogPrint_Box -= OnBox;
            Console.SetOut(m_old_out);
            Environment.CurrentDirectory = m_old_dir;
            Directory.Delete(m_dir, true);
        }

        private void OnSys(LogMsg log_msg) {
            m_sys.Add(log_msg);
        }

        private void OnBox(LogLevel log_level, string log_cate, string log_info) {
            m_box.Add((char)log_level + " " + log_cate + " " + log_info);
        }

        /// <summary>
        /// Builds LogFiles/App_ followed by today's date in yyyy-MM-dd form and ".log"; "App" comes
        /// from the InitSysLog call.
        /// </summary>
        private string DayPath() {
            return Path.Combine(m_dir, "LogFiles", "App_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        private string DayFile() {
            // FileShare.ReadWrite lets the read succeed even if the file is still open elsewhere
            // for writing.
            using (FileStream fs = new FileStream(DayPath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8)) {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void StartInfoGreetsOnConsoleAndWritesBannerToFile() {
            m_log.ShowStartInfo();

            string console = m_console.ToString();
            Assert.Contains("Welcome to App", console);
            Assert.Contains("Version: 1.2", console);
            Assert.DoesNotContain("Acme Co.", console);
            string file = DayFile();
            Assert.Contains("Acme Co.", file);
            Assert.Contains("Copyright Acme", file);
            Assert.Contains("系统：App", file);
            Assert.DoesNotContain("Welcome to", file);
        }

        [Fact]
        public void LogWriteFormatsLineAndAppendsAfterRestart() {
            m_log.LogWrite(LogLevel.c_warn, "DB", "first");
            // Expected form: date, time with four fractional digits, the level letter, the
            // category in angle brackets, then the info.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{4} W <DB> - first$", DayFile().Trim());

            // Calling InitLogFile again acts as a restart. Two lines afterwards means the existing
            // day file was appended to, not truncated.
            m_log.InitLogFile();
            m_log.LogWrite(LogLevel.c_warn, "DB", "second");
            // Splitting on '\n' and trimming each line also copes with \r\n endings.
            string[] lines = DayFile().Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("first", lines[0].Trim());
            Assert.EndsWith("second", lines[1].Trim());
        }

        [Fact]
        public void LogPrintWritesInfoWithoutCategory() {
            m_log.LogPrint(LogLevel.n_error, "CAT", "printed");

            // Only the info text is expected; the level and category are left out.
            Assert.Equal("printed", m_console.ToString().Trim());
        }

        [Fact]
        public void LogGraphRaisesSysOnlyForFlagS() {
            m_log.LogGraph(LogLevel.c_hint, "UI", "shown", "S");
            m_log.LogGraph(LogLevel.c_hint, "UI", "hidden", "");

            // Only the call with flag "S" raises the Sys event, while the empty flag raises
            // nothing.
            LogMsg msg = Assert.Single(m_sys);
            Assert.Equal(LogLevel.c_hint, msg.m_log_level);
            Assert.Equal("UI", msg.m_log_cate);
            Assert.Equal("shown", msg.m_log_info);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{4}$", msg.m_date_time);
        }

        [Fact]
        public void LogMultiRoutesByTargetBits() {
            m_log.LogMulti(LogLevel.c_info, "R", "to file and console", SysLog.LOGOUT_F_C, "S");
            m_log.LogMulti(LogLevel.c_info, "R", "to graphic", SysLog.LOGOUT_GRAPHIC, "S");
            // With no targets given, the message is expected in the file but not on the console.
            // Since m_sys stays single, it raises no Sys event either.
            m_log.LogMulti(LogLevel.c_info, "R", "to default");

            string file = DayFile();
            string console = m_console.ToString();
            Assert.Contains("to file and console", file);
            Assert.Contains("to file and console", console);
            Assert.Equal("to graphic", Assert.Single(m_sys).m_log_info);
            // The graphic target alone reaches neither the file nor the console.
            Assert.DoesNotContain("to graphic", file + console);
            Assert.Contains("to default", file);
            Assert.DoesNotContain("to default", console);
        }

        [Fact]
        public void ShowLeaveInfoWritesExitNoteLast() {
            m_log.LogWrite(LogLevel.c_info, "R", "before");
            m_log.ShowLeaveInfo(SysLog.LOGOUT_LOGFILE);

            // TrimEnd drops the trailing newline, so the exit note must be the last text in the
            // file.
            Assert.EndsWith("系统退出！", DayFile().TrimEnd());
        }

        [Fact]
        public void DemoShowsGreetingAndColourSample() {
            new Test().TestFunc();

            string console = m_console.ToString();
            Assert.Contains("Welcome to SharpX", console);
            Assert.Equal(6, console.Split('\n').Count(line => line.StartsWith("LOG>: ")));
        }

        [Fact]
        public void FolderFailureIsReportedNotThrown() {
            // An empty file named LogFiles occupies the folder's path, so creating the log folder
            // fails.
            File.WriteAllText(Path.Combine(m_dir, "LogFiles"), "");

            m_log.LogWrite(LogLevel.c_info, "DB", "x");

            // The failure arrives through the Box event with level E and category SYS_LOG instead
            // of as an exception.
            Assert.StartsWith("E SYS_LOG 创建日志目录失败！", m_box[0]);

            // With no Box handler the failure is still not thrown.
            m_log.EventOnLogPrint_Box -= OnBox;
            m_log.m_log_date = 0;
            // The test passes only if this write, with no Box handler attached, completes without
            // throwing.
            m_log.LogWrite(LogLevel.c_info, "DB", "y");
        }

        [Fact]
        public void WriteFailureIsReportedOnceAndLoggingRecovers() {
            // A day file that links to /proc/self/oom_score_adj fails every flush, as a full disk
            // does, since that file takes nothing but a number.
            string path = DayPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Process.Start(new ProcessStartInfo("ln", "-s /proc/self/oom_score_adj " + path) { UseShellExecute = false }).WaitForExit();

            m_log.LogWrite(LogLevel.c_info, "DB", "lost");
            // Deleting the link lets the next write create a real day file. A single Box message
            // shows that the later successful write reports nothing.
            File.Delete(path);
            m_log.LogWrite(LogLevel.c_info, "DB", "kept");

            Assert.StartsWith("E SYS_LOG 写入日志信息失败！", Assert.Single(m_box));
            Assert.Contains("kept", DayFile());
        }
    }
}
