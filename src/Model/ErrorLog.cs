/*
 * Holds the four strings that ErrorLogService.AddErrorLog writes, one column each.
 */
namespace Model
{
    /// <summary>
    /// 错误日志
    /// </summary>
    public class ErrorLog
    {
        public string TargetIds { get; set; }
        public string CodeTag { get; set; }
        public string LogName { get; set; }
        public string ErrorMsg { get; set; }
    }
}
