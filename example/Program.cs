/*
 * Hooks console printers onto both SysLog events, runs the Test demo, sends one hint message to
 * the file, console and graphic outputs with flag "S", then calls ShowLeaveInfo with LOGOUT_F_C.
 */
using System;

namespace SysLog.Example {
    public class Program {
        public static void Main(string[] args) {
            SysLog log = SysLog.Instance;
            // The level is cast to char so it prints as a single letter, as the tests' handlers
            // also do.
            log.EventOnLogPrint_Box += (log_level, log_cate, log_info) =>
                Console.WriteLine("Box: {0} <{1}> - {2}", (char)log_level, log_cate, log_info);
            log.EventOnLogPrint_Sys += log_msg =>
                Console.WriteLine("Sys: {0} {1} <{2}> - {3}", log_msg.m_date_time, (char)log_msg.m_log_level,
                    log_msg.m_log_cate, log_msg.m_log_info);

            new Test().TestFunc();
            log.LogMulti(LogLevel.c_hint, "EXAMPLE", "Hello from the example.",
                SysLog.LOGOUT_LOGFILE | SysLog.LOGOUT_CONSOLE | SysLog.LOGOUT_GRAPHIC, "S");
            log.ShowLeaveInfo(SysLog.LOGOUT_F_C);
        }
    }
}
