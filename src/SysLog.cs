/*
 * A single shared logger sends each message to a daily log file, the coloured console or event
 * subscribers, chosen by a bit mask. InitSysLog stores the application identity used for the file
 * name and the start banner. LogWrite opens the file lazily, the first time it runs and again
 * whenever the calendar day changes. File and folder failures are not thrown but reported through
 * the message-box event. ShowLeaveInfo writes the exit line and releases the file writer.
 */
using System;
using System.Text;
using System.IO;

namespace SysLog {
    /// <summary>
    /// Receives a whole LogMsg; raised only by LogGraph when the flag is "S".
    /// </summary>
    public delegate void OnLogPrint_Sys(LogMsg log_msg);
    /// <summary>
    /// Receives loose fields; raised by LogMsgBox, which the file routines use to report their own
    /// failures.
    /// </summary>
    public delegate void OnLogPrint_Box(LogLevel log_level, string log_cate, string log_info);
    public interface IF_SysLog {
        event OnLogPrint_Sys EventOnLogPrint_Sys;
        event OnLogPrint_Box EventOnLogPrint_Box;
    }

    public sealed class SysLog : IF_SysLog {
        /// <summary>
        /// Output bits combined with | into the target mask of LogMulti, which acts only on the
        /// file, console and graphic bits.
        /// </summary>
        public const byte LOGOUT_LOGFILE = 0x01;
        public const byte LOGOUT_CONSOLE = 0x02;
        public const byte LOGOUT_GRAPHIC = 0x04;
        public const byte LOGOUT_MEMORY = 0x08;
        public const byte LOGOUT_SYSTEM = 0x10;
        public const byte LOGOUT_REMOTE = 0x20;
        /// <summary>
        /// The file and console bits together give 0x03; the file and graphic bits together give
        /// 0x05.
        /// </summary>
        public const byte LOGOUT_F_C = LOGOUT_LOGFILE | LOGOUT_CONSOLE;
        public const byte LOGOUT_F_G = LOGOUT_LOGFILE | LOGOUT_GRAPHIC;

        /// <summary>
        /// Built once by the type initializer; the private constructor stops other instances being
        /// made.
        /// </summary>
        private static readonly SysLog m_instance = new SysLog();
        public string m_log_file = "";
        public string m_log_folder = "";
        /// <summary>
        /// Day of the open file as yyyymmdd; 0 makes the next LogWrite reopen the file.
        /// </summary>
        public int m_log_date = 0;
        public string m_app_name = "";
        public string m_app_version = "";
        public string m_app_company = "";
        public string m_app_copyright = "";
        /// <summary>
        /// Replaced by InitLogFile and released by ShowLeaveInfo or after a failed write; while
        /// null, file output is skipped.
        /// </summary>
        private StreamWriter m_stream_writer = null;

        private SysLog() {

        }

        public static SysLog Instance {
            get {
                return m_instance;
            }
        }

        public event OnLogPrint_Sys EventOnLogPrint_Sys;
        public event OnLogPrint_Box EventOnLogPrint_Box;

        /// <summary>
        /// Only stores values; call it before the first file write, since the file name embeds
        /// m_app_name.
        /// </summary>
        public void InitSysLog(string app_name, string app_version, string app_company, string app_copyright) {
            m_app_name = app_name;
            m_app_version = app_version;
            m_app_company = app_company;
            m_app_copyright = app_copyright;
        }

        /// <summary>
        /// Each step reports its failure through LogMsgBox and carries on; if opening fails the
        /// writer stays null, so LogWrite writes nothing.
        /// </summary>
        public void InitLogFile() {
            // init log file path info
            m_log_folder = Environment.CurrentDirectory + "\\LogFiles";
            if (!Directory.Exists(m_log_folder)) {
                try {
                    Directory.CreateDirectory(m_log_folder);
                } catch (Exception ex) {
                    LogMsgBox(LogLevel.c_error, "SYS_LOG", "创建日志目录失败！" + ex);
                }
            }

            // For app SharpX this gives LogFiles\SharpX_yyyy-MM-dd.log, with the backslash
            // hard-coded as the separator.
            m_log_file = string.Format("{0}\\{1}_{2}.log", m_log_folder, m_app_name, DateTime.Now.ToString("yyyy-MM-dd"));

            // create log file
            if (!File.Exists(m_log_file)) {
                try {
                    FileStream fs = File.Create(m_log_file);
                    fs.Dispose();
                    fs.Close();
                } catch (Exception ex) {
                    LogMsgBox(LogLevel.c_error, "SYS_LOG", "创建日志文件失败！" + ex);
                }
            }

            //可追加的写入
            if (m_stream_writer != null) {
                m_stream_writer.Dispose();
                m_stream_writer.Close();
                m_stream_writer = null;
            }
            try {
                // Append mode keeps earlier entries when the program restarts on the same day.
                m_stream_writer = new StreamWriter(m_log_file, true, Encoding.UTF8);
            } catch (Exception ex) {
                LogMsgBox(LogLevel.c_error, "SYS_LOG", "打开日志文件失败！" + ex);
            }
        }

        public void ShowStartInfo() {
            LogMulti(LogLevel.c_info, "SYSTEM_START", "\r\nWelcome to " + m_app_name, LOGOUT_CONSOLE);
            LogMulti(LogLevel.c_info, "SYSTEM_START", "Version: " + m_app_version + "\r\n", LOGOUT_CONSOLE);
            LogMulti(LogLevel.c_info, "SYSTEM_START", "System started on: " + DateTime.Now.ToString("yyyy-MM-dd ddd HH:mm:ss"), LOGOUT_CONSOLE);
            LogMulti(LogLevel.c_info, "SYSTEM_START", "Computer name: " + Environment.MachineName + "  Account name: " + Environment.UserName + "\r\n", LOGOUT_CONSOLE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "***********************************************************************************", LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "                           " + m_app_company, LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "                  " + m_app_copyright, LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "***********************************************************************************\r\n", LOGOUT_LOGFILE);

            LogMulti(LogLevel.c_warn, "SYSTEM_START", "系统：" + m_app_name, LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "版本：" + m_app_version, LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "启动时间：" + DateTime.Now.ToString("yyyy-MM-dd ddd HH:mm:ss"), LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "电脑名称：" + Environment.MachineName, LOGOUT_LOGFILE);
            LogMulti(LogLevel.c_warn, "SYSTEM_START", "用户名称：" + Environment.UserName + "\r\n", LOGOUT_LOGFILE);
        }

        /// <summary>
        /// After the writer is closed, m_log_date still holds today, so later file writes are
        /// skipped until the day changes.
        /// </summary>
        public void ShowLeaveInfo(int target, string log_flag = "") {
            LogMulti(LogLevel.c_warn, "SYSTEM_LEAVE", "系统退出！\r\n\r\n\r\n", target, log_flag);

            if (m_stream_writer != null) {
                m_stream_writer.Dispose();
                m_stream_writer.Close();
                m_stream_writer = null;
            }
        }

        /// <summary>
        /// With no subscribers the message is dropped.
        /// </summary>
        public void LogMsgBox(LogLevel log_level, string log_cate, string log_info) {
            if (EventOnLogPrint_Box != null) {
                EventOnLogPrint_Box(log_level, log_cate, log_info);
            }
        }

        /// <summary>
        /// Each n_ and c_ pair shares a colour, and unknown values print white. Only log_info is
        /// shown. The colour is not restored, so later console output keeps it.
        /// </summary>
        public void LogPrint(LogLevel log_level, string log_cate, string log_info) {
            switch (log_level) {
                case LogLevel.n_debug: Console.ForegroundColor = ConsoleColor.Gray; break;
                case LogLevel.n_info: Console.ForegroundColor = ConsoleColor.White; break;
                case LogLevel.n_hint: Console.ForegroundColor = ConsoleColor.Cyan; break;
                case LogLevel.n_warn: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case LogLevel.n_error: Console.ForegroundColor = ConsoleColor.Red; break;
                case LogLevel.n_fatal: Console.ForegroundColor = ConsoleColor.Magenta; break;
                case LogLevel.c_debug: Console.ForegroundColor = ConsoleColor.Gray; break;
                case LogLevel.c_info: Console.ForegroundColor = ConsoleColor.White; break;
                case LogLevel.c_hint: Console.ForegroundColor = ConsoleColor.Cyan; break;
                case LogLevel.c_warn: Console.ForegroundColor = ConsoleColor.Yellow; break;
                case LogLevel.c_error: Console.ForegroundColor = ConsoleColor.Red; break;
                case LogLevel.c_fatal: Console.ForegroundColor = ConsoleColor.Magenta; break;
                default: Console.ForegroundColor = ConsoleColor.White; break;
            }
            Console.WriteLine(log_info);
        }

        public void LogWrite(LogLevel log_level, string log_cate, string log_info) {

            // Year*10000 + Month*100 + Day gives one value per day; month 12 and day 31 add 1231.
            // It is never 0, so the initial 0 always forces an open.
            int today = (DateTime.Now.Year * 10000) + (DateTime.Now.Month * 100) + DateTime.Now.Day;
            // The date is stored even when opening failed, so the open is not retried before the
            // next day.
            if (m_log_date != today) {
                InitLogFile();
                m_log_date = today;
            }

            if (m_stream_writer != null) {
                try {
                    // A c_warn entry produces "<timestamp> W <SYSTEM_START> - text", where the
                    // char cast turns the level into its letter.
                    m_stream_writer.WriteLine(string.Format("{0} {1} <{2}> - {3}", 
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), (char)log_level, log_cate, log_info));
                    // Flushing every line puts it on disk without closing the writer.
                    m_stream_writer.Flush();
                } catch (Exception ex) {
                    // Disposing flushes the failed line again and may throw once more; the handle
                    // is released either way. Dropping the writer and the date reopens the file on
                    // the next write.
                    try {
                        m_stream_writer.Dispose();
                        m_stream_writer.Close();
                    } catch (Exception) {
                    }
                    m_stream_writer = null;
                    m_log_date = 0;
                    // Reported only after cleanup, so a subscriber that logs again finds the
                    // writer reset.
                    LogMsgBox(LogLevel.c_error, "SYS_LOG", "写入日志信息失败！" + ex);
                }
            }
        }

        /// <summary>
        /// Any flag other than "S", including the default empty string, raises nothing.
        /// </summary>
        public void LogGraph(LogLevel log_level, string log_cate, string log_info, string log_flag = "") {
            if ("S" == log_flag && EventOnLogPrint_Sys != null) {
                EventOnLogPrint_Sys(new LogMsg(log_level, log_cate, log_info));
            }
        }

        /// <summary>
        /// A bit is set when OR-ing it leaves target unchanged. For target 0x03: 3|1=3 writes the
        /// file, 3|2=3 prints, 3|4=7 skips the graphic path. Outputs run in file, console, graphic
        /// order.
        /// </summary>
        public void LogMulti(LogLevel log_level, string log_cate, string log_info, int target = LOGOUT_LOGFILE, string log_flag = "") {
            if (target == (target | SysLog.LOGOUT_LOGFILE)) {
                LogWrite(log_level, log_cate, log_info);
            }
            if (target == (target | SysLog.LOGOUT_CONSOLE)) {
                LogPrint(log_level, log_cate, log_info);
            }
            if (target == (target | SysLog.LOGOUT_GRAPHIC)) {
                LogGraph(log_level, log_cate, log_info, log_flag);
            }
        }

        /// <summary>
        /// Prints one sample line for each c_ level to the console only, to show the colour
        /// mapping.
        /// </summary>
        public void TestColorInfo() {

            LogPrint(LogLevel.c_debug, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
            LogPrint(LogLevel.c_info, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
            LogPrint(LogLevel.c_hint, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
            LogPrint(LogLevel.c_warn, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
            LogPrint(LogLevel.c_error, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
            LogPrint(LogLevel.c_fatal, "SYSTEM_COLOR", "LOG>: 啦啦啦啦啦DHSDI&^$&**8787r8w");
        }
    }
}
