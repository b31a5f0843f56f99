/*
 * Writes one EventLog row in the same way as ErrorLogService.AddErrorLog, but without an error
 * message: the three fields of the log, the entity as JSON and the local time. A failed write is
 * swallowed and leaves the caller unaffected.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Model;
using Newtonsoft.Json;
using Utility;

namespace DAL
{
    /// <summary>
    /// 事件日志服务类
    /// </summary>
    public static class EventLogService
    {
        /// <summary>
        /// 写事件日志-EventLog表；写入失败不抛出异常
        /// </summary>
        /// <param name="eventLog">日志目标、标识和名称</param>
        /// <param name="model">操作的实体，以JSON保存</param>
        public static void AddEventLog<T>(EventLog eventLog, T model)
        {
            try
            {
                // CreatedDate comes from DateTime.Now on the application machine.
                string sqlStr = @"insert into EventLog (TargetIds, CodeTag, LogName, Content, CreatedDate)
                                values (@TargetIds, @CodeTag, @LogName, @Content, @CreatedDate)";
                SqlParameter[] paramArray = new SqlParameter[5]
                {
                    new SqlParameter("@TargetIds", eventLog.TargetIds),
                    new SqlParameter("@CodeTag", eventLog.CodeTag),
                    new SqlParameter("@LogName", eventLog.LogName),
                    new SqlParameter("@Content", JsonConvert.SerializeObject(model)),
                    new SqlParameter("@CreatedDate", DateTime.Now)
                };
                // The insert runs on its own new connection, outside any transaction the caller
                // may have open.
                DBHelper.ExecuteNonQuery(CommandType.Text, sqlStr, paramArray);
            }
            catch (Exception)
            {
                // 日志写入失败不影响业务操作的结果
            }
        }
    }
}
