/*
 * Declares a callback signature that receives one log message string.
 */
namespace log4net
{
    public delegate void OnLogHandler(string msg);
}
