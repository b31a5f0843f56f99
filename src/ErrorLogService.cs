/*
 * Writes one ErrorLog row holding the four fields of the log, the entity as JSON and the local
 * time, through a single DBHelper insert. Any exception, from serializing or from the database, is
 * swallowed, so a caller never learns whether the log was written.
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
    /// 错误日志服务类
    /// </summary>
    public static class ErrorLogService
    {
        /// <summary>
        /// 写错误日志-ErrorLog表；写入失败不抛出异常
        /// </summary>
        /// <param name="errorLog">日志目标、标识、名称和错误信息</param>
        /// <param name="model">操作的实体，以JSON保存</param>
        public static void AddErrorLog<T>(ErrorLog errorLog, T model)
        {
            try
            {
                // CreatedDate is taken from the application's clock, not the database server's.
                string sqlStr = @"insert into ErrorLog (TargetIds, CodeTag, LogName, ErrorMsg, Content, CreatedDate)
                                values (@TargetIds, @CodeTag, @LogName, @ErrorMsg, @Content, @CreatedDate)";
                SqlParameter[] paramArray = new SqlParameter[6]
                {
                    new SqlParameter("@TargetIds", errorLog.TargetIds),
                    new SqlParameter("@CodeTag", errorLog.CodeTag),
                    new SqlParameter("@LogName", errorLog.LogName),
                    new SqlParameter("@ErrorMsg", errorLog.ErrorMsg),
                    new SqlParameter("@Content", JsonConvert.SerializeObject(model)),
                    new SqlParameter("@CreatedDate", DateTime.Now)
                };
                // DBHelper opens a new connection for this insert, so the log row is not part of
                // any SqlTransaction the caller holds on its own connection.
                DBHelper.ExecuteNonQuery(CommandType.Text, sqlStr, paramArray);
            }
            catch (Exception)
            {
                // 日志写入失败不能让原操作的结果改变，也不能从catch块中抛出
            }
        }
    }
}
