/*****************************************************
* 功能说明：控制台数据库级别操作集合
******************************************************/
using System.Data;
using System.Data.SqlClient;

using Model;
using Utility;


namespace DAL
{
   /// <summary>
   /// Updates a console record in the database and checks whether another record already uses its
   /// name, with both methods going through DBHelper. ModifyConsoleById passes the model's fields
   /// to the update stored procedure. It writes an audit entry when a row changed and an error-log
   /// entry when anything throws. CheckRepeat runs a parameterized name query that excludes the
   /// record's own Id. Both methods log failures and return bool rather than rethrowing.
   /// </summary>
   public static class ConsoleService
    {
       /// <summary>
       /// Returns true only when the procedure reports at least one affected row; errMsg stays
       /// empty on success and carries a message on both failure paths.
       /// </summary>
       public static bool ModifyConsoleById(ref Console model, out string errMsg)
       {
           errMsg = "";

           try
           {
               //填充参数化形参的实参
               SqlParameter[] paras = { new SqlParameter("@Id", model.Id),
                                   new SqlParameter("@Name", model.Name),
                                    new SqlParameter("@Organization", model.Organization),
                                     new SqlParameter("@Description", model.Description),
                                      new SqlParameter("@HelpText", model.HelpText),
                                      new SqlParameter("@OnYellowTimeout", model.OnYellowTimeout),
                                        new SqlParameter("@OnRedTimeout", model.OnRedTimeout),
                                          new SqlParameter("@OnColor", model.OnColor),
                                            new SqlParameter("@OffYellowTimeout", model.OffYellowTimeout),
                                              new SqlParameter("@OffRedTimeout", model.OffRedTimeout),
                                                 new SqlParameter("@OffColor", model.OffColor),

                             new SqlParameter("@Modifier", model.Modifier),
                              new SqlParameter("@ModifiedDate", model.ModifiedDate)  };//注：一定要与存储过程中声明的参数保持一致

               int exeRows = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_ConsoleByIdUpdate", paras);

               // Zero affected rows is treated as the record no longer existing rather than as an
               // exception, so the message is set here and no error log is written.
               if (exeRows > 0)
               {
                   //插入审计日志
                   Model.EventLog eventLog = new Model.EventLog();
                   eventLog.TargetIds = model.Id.ToString();
                   eventLog.CodeTag = "ModifyConsoleById";
                   eventLog.LogName = "修改控制台";

                   // If this audit call throws, control goes to the catch block and the method
                   // returns false even though the update call has already returned.
                   EventLogService.AddEventLog<Console>(eventLog, model);

                   return true;
               }
               else
               {
                   errMsg = "该记录已被其他用户删除，不能修改！";
                   return false;
               }
           }
           catch (System.Exception ex)
           {
               //插入错误日志
               errMsg = ex.Message;
               // The error entry reuses the same CodeTag and LogName as the audit entry, so
               // entries from both logs can be matched to this operation.
               Model.ErrorLog errorLog = new Model.ErrorLog();
               errorLog.TargetIds = model.Id.ToString();
               errorLog.CodeTag = "ModifyConsoleById";
               errorLog.LogName = "修改控制台";
               errorLog.ErrorMsg = ex.Message.ToString();
               ErrorLogService.AddErrorLog<Console>(errorLog, model);

               return false;
           }
       }

        public static bool CheckRepeat(Console model)
        {
            try
            {
                // Excluding the record's own Id lets an unchanged name pass when editing: editing
                // Id 5 named "A" finds nothing unless another row, say Id 9, is also named "A",
                // which returns one row and so true.
                string str = "select * from Console where Name = @Name and Id <> @Id";

                SqlParameter[] paras ={new SqlParameter("@Name",model.Name),
                                       new SqlParameter("@Id",model.Id)};

                DataTable dt = DBHelper.ExecuteGetDataTable(CommandType.Text, str, paras);

                if (dt.Rows.Count > 0)
                {
                  return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                Model.ErrorLog errorLog = new Model.ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "CheckRepeat";
                errorLog.LogName = "检查是否重复-ForConsole";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Console>(errorLog, model);

                // A query failure is logged and reported as a duplicate, so a caller that blocks
                // on true refuses the save instead of proceeding unchecked.
                return true;
            }
        }
       
    }
}
