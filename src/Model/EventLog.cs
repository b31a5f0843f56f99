/*
 * Holds the three strings that EventLogService.AddEventLog writes, one column each.
 */
namespace Model
{
    /// <summary>
    /// 事件日志
    /// </summary>
    public class EventLog
    {
        public string TargetIds { get; set; }
        public string CodeTag { get; set; }
        public string LogName { get; set; }
    }
}
