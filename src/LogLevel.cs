/*
 * Log severities whose values are character codes, digits or letters, so a cast to char gives each
 * line's level mark.
 */
namespace SysLog {
    public enum LogLevel : int {
        n_debug = '0',
        n_info = '1',
        n_hint = '2',
        n_warn = '3',
        n_error = '4',
        n_fatal = '5',
        c_debug = 'D',
        c_info = 'I',
        c_hint = 'H',
        c_warn = 'W',
        c_error = 'E',
        c_fatal = 'F',
    }
}
