/*
 * Holds one log entry, stamped with local time when built, which LogGraph passes to the structured
 * event's subscribers.
 */
using System;

namespace SysLog {
    public class LogMsg {
        public string m_date_time;
        public LogLevel m_log_level;
        public string m_log_cate;
        public string m_log_info;

        private LogMsg() {

        }

        public LogMsg(LogLevel log_level, string log_cate, string log_info) {
            // Same timestamp format that LogWrite puts at the start of each file line.
            m_date_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
            m_log_level = log_level;
            m_log_cate = log_cate;
            m_log_info = log_info;
        }
    }
}
