/*
 * Data-access operations for the Car table: insert, update by Id, batch delete, a duplicate-Number
 * check, paged listing of retired cars, lookup by a list of Ids, and the retire and restore status
 * changes. Writes go through stored procedures via DBHelper.ExecuteNonQuery, and reads go through
 * parameterized text queries via DBHelper.ExecuteGetDataTable. Every method catches its own
 * exceptions. Write methods then return false, the two list methods return null, and CheckRepeat
 * returns true, with errMsg set wherever the method has one. Successful writes are recorded
 * through EventLogService. Exceptions in write methods and CheckRepeat, plus rejected retire and
 * restore outcomes, are recorded through ErrorLogService, tagged with the method name.
 */
using System;
using System.Collections.Generic;
using Utility;
using Model;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    /// <summary>
    /// Car服务类
    /// </summary>
    public static class CarService
    {
        /// <summary>
        /// 添加Car记录
        /// </summary>
        /// <param name="model">添加要求：所有非空字段都要有值；无停用字段；</param>
        /// <returns>添加成功：true；添加失败：false</returns>
        public static bool AddCar(ref Car model, out string errMsg)
        {
            // errMsg is cleared first so it is assigned on every path; it stays empty when the
            // insert succeeds.
            errMsg = "";
            try 
            {
                // Parameter order matters because the last slot, index 10, is read back after the
                // call; adding a field means changing the array size and that index together.
                SqlParameter[] paramArray = new SqlParameter[11] 
                { 
                new SqlParameter("@Number",model.Number),
                new SqlParameter("@Owner",model.Owner),
                new SqlParameter("@Testtype",model.Testtype),
                new SqlParameter("@Vehicletype",model.Vehicletype),
                new SqlParameter("@Status",model.Status),
                new SqlParameter("@Description",model.Description),
                new SqlParameter("@Creater",model.Creater),
                new SqlParameter("@CreatedDate",model.CreatedDate),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate),
                    new SqlParameter("@return",SqlDbType.Int)
                };
                // Marking @return as ReturnValue makes its Value hold the stored procedure's
                // return value after execution, which is then used as the new row's Id.
                paramArray[10].Direction = ParameterDirection.ReturnValue;
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_CarInsert", paramArray);
                // Only a positive count from DBHelper.ExecuteNonQuery counts as a successful
                // insert; zero falls to the else branch, which sets errMsg but writes no error
                // log.
                if (count > 0)
                {
                    // The Id is written back into the caller's model through the ref parameter, so
                    // after a true result the caller holds the new key; a return value of 57 sets
                    // model.Id to 57.
                    model.Id = int.Parse(paramArray[10].Value.ToString());
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = paramArray[10].Value.ToString();
                    eventLog.CodeTag = "AddCar";
                    eventLog.LogName = "添加车辆";
                    EventLogService.AddEventLog<Car>(eventLog, model);
                    return true;
                }
                else
                {
                    errMsg = "添加记录失败，受影响行数为0";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try, including one from int.Parse on the return value,
                // becomes false with the exception message; TargetIds is fixed at "0" here.
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "AddCar";
                errorLog.LogName = "添加车辆";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Car>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 通过Car的ID修改记录
        /// </summary>
        /// <param name="model">修改要求：所有非空字段都要有值，停用状态对应修改</param>
        /// <returns>修改成功：true；修改失败：false</returns>
        public static bool ModifyCarById(ref Car model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Creater and CreatedDate are not sent; only the nine values listed here reach the
                // update procedure, and the array size must match the initializer count or the
                // code will not compile.
                SqlParameter[] paramArray = new SqlParameter[9] 
                { 
                new SqlParameter("@Id",model.Id),
                new SqlParameter("@Number",model.Number),
                new SqlParameter("@Owner",model.Owner),
                new SqlParameter("@Testtype",model.Testtype),
                new SqlParameter("@Vehicletype",model.Vehicletype),
                new SqlParameter("@Status",model.Status),
                new SqlParameter("@Description",model.Description),
                new SqlParameter("@Modifier",model.Modifier),
                new SqlParameter("@ModifiedDate",model.ModifiedDate)
                };
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_CarByIdUpdate", paramArray);
                // A zero count is read as the row no longer existing, and the message tells the
                // user another user deleted it; no error log is written for this case.
                if (count > 0)
                {
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = model.Id.ToString();
                    eventLog.CodeTag = "ModifyCarById";
                    eventLog.LogName = "修改车辆";
                    EventLogService.AddEventLog<Car>(eventLog, model);
                    return true;
                }
                else
                {
                    errMsg = "该记录已被其他用户删除，不能修改！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                // Unlike the insert, TargetIds here is the model's own Id, since the row being
                // updated is known.
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "ModifyCarById";
                errorLog.LogName = "修改车辆";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Car>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 根据Id批量删除Car的记录
        /// </summary>
        /// <param name="ids">Car模型的Id集合，用，隔开</param>
        /// <returns>删除成功返回true，否则返回false</returns>
        public static bool DeleteCarByIds(string ids, out string errMsg)
        {
            errMsg = "";
            try
            {
                // ids goes as a single string and @model is the literal "Car"; splitting the list
                // is left to proc_ModelByIdsDelete.
                SqlParameter[] paramArray = new SqlParameter[3]
                {
                    new SqlParameter("@model","Car"),
                    new SqlParameter("@ids",ids),
                    new SqlParameter("@return",SqlDbType.Bit)
                };
                paramArray[2].Direction = ParameterDirection.ReturnValue;
                // Both the affected-row count and the return code are needed: the return code
                // chooses the branch, and the count only matters once that code is positive.
                int count = DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, "proc_ModelByIdsDelete", paramArray);
                int systemcode = (int)paramArray[2].Value;
                // Outcome table: a code above 0 with count above 0 succeeds; a code above 0 with
                // count 0 means the rows were already gone; 0 means related data blocks the
                // delete; -1 is reported as busy; any other code is unknown. Only the first case
                // logs an event.
                if (systemcode > 0)
                {
                    if (count > 0)
                    {
                        EventLog eventLog = new EventLog();
                        eventLog.TargetIds = ids.ToString();
                        eventLog.CodeTag = "DeleteCarByIds";
                        eventLog.LogName = "删除车辆";
                        // No model is attached to the delete event; only the ids string identifies
                        // what was removed.
                        EventLogService.AddEventLog<Car>(eventLog, null);
                        return true;
                    }
                    else
                    {
                        errMsg = "该记录已被其他用户删除！";
                        return false;
                    }
                }
                else if (systemcode == 0)
                {
                    errMsg = "选中记录中有关联数据不能删除！";
                    return false;
                }
                else if (systemcode == -1)
                {
                    errMsg = "网络繁忙，请稍后再试！";
                    return false;
                }
                else
                {
                    errMsg = "未知异常！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = ids.ToString();
                errorLog.CodeTag = "DeleteCarByIds";
                errorLog.LogName = "删除车辆";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Car>(errorLog, null);
                return false;
            }
        }

        /// <summary>
        /// 检查是否已经存在相同的Car信息
        /// </summary>
        /// <param name="model">
        /// Car模型对象，仅作为参数使用
        /// model.Id： 大于等于0
        /// model.Number：车辆编号（不能为纯数字 如：000）
        /// </param>
        /// <returns>
        /// 有重复信息则返回 true
        /// 无重复信息则返回 false
        /// </returns>
        public static bool CheckRepeat(Car model)
        {
            string sqlStr;
            SqlParameter[] paramArray;
            DataTable dataTable;
            try
            {
                // The Id <> @Id clause excludes the record itself, so the same check serves edits:
                // for Id 12 with Number A1, row 12 is skipped and only a different row with Number
                // A1 counts as a duplicate.
                sqlStr = "select * from Car where Number = @Number and Id <> @Id";
                paramArray = new SqlParameter[2] 
                { 
                    new SqlParameter("@Number",model.Number),
                    new SqlParameter("@Id", model.Id)
                };
                dataTable = DBHelper.ExecuteGetDataTable(CommandType.Text, sqlStr, paramArray);
                if (dataTable.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // On any exception the check logs the error and returns true, so to the caller a
                // failed check reads the same as a real duplicate.
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = model.Id.ToString();
                errorLog.CodeTag = "CheckRepeat";
                errorLog.LogName = "检查是否重复-ForCar";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<Car>(errorLog, model);
                return true;
            }
        }

        /// <summary>
        /// 返回指定笔数的退役机动车记录，并按ModifiedDate由大到小排列
        /// </summary>
        public static IList<Car> GetRetiredCars(int count, string searchKey, Nullable<DateTime> modifiedDate, out string errMsg)
        {
            // Keyset paging: with no modifiedDate the newest count retired cars are returned.
            // Passing the ModifiedDate of the last row already shown returns up to count rows
            // strictly older than it; with count 20 and the 20th row's ModifiedDate, the next 20
            // come back. Rows that share that exact timestamp are excluded by the strict <
            // comparison.
            errMsg = "";
            try
            {
                string sqlStr = "";
                SqlParameter[] paramArray = null;
                if (!modifiedDate.HasValue)
                {
                    // searchKey must not be null, because its Length is read directly; a null
                    // throws into the catch and the method returns null. A non-empty key is
                    // wrapped in % so it matches anywhere in the car Number or the joined Testtype
                    // Name.
                    if (searchKey.Length > 0)
                    {
                        paramArray = new SqlParameter[2] 
                        { 
                            new SqlParameter("@Count",count),
                            new SqlParameter("@SearchKey","%"+searchKey+"%")
                        };
                        // The search variants left join Testtype so that its Name can be matched;
                        // the extra Name column in the result is not mapped into Car.
                        sqlStr = @"select top (@Count) c.*,t.Name as Name from [Car] c left join [Testtype] t 
                                on c.Testtype = t.Id where Status = 'retired' and 
                                (Number like @SearchKey or Name  like @SearchKey) order by ModifiedDate desc";
                    }
                    else
                    {
                        paramArray = new SqlParameter[1] 
                        { 
                            new SqlParameter("@Count",count)
                        };
                        sqlStr = @"select top (@Count) * from [Car] where Status = 'retired' order by ModifiedDate desc";
                    }
                }
                else
                {
                    if (searchKey.Length > 0)
                    {
                        paramArray = new SqlParameter[3] 
                        { 
                            new SqlParameter("@Count",count),
                            new SqlParameter("@SearchKey","%"+searchKey+"%"),
                            new SqlParameter("@ModifiedDate",modifiedDate.Value)
                        };
                        sqlStr = @"select top (@Count) c.*,t.Name as Name from [Car] c left join [Testtype] t 
                                on c.Testtype = t.Id where c.ModifiedDate < @ModifiedDate and Status = 'retired' and 
                                (Number like @SearchKey or Name  like @SearchKey) order by ModifiedDate desc";
                    }
                    else
                    {
                        paramArray = new SqlParameter[2] 
                        { 
                            new SqlParameter("@Count",count),
                            new SqlParameter("@ModifiedDate",modifiedDate.Value)
                        };
                        sqlStr = @"select top (@Count) * from [Car] where ModifiedDate < @ModifiedDate and Status = 'retired' order by ModifiedDate desc";
                    }
                }
                // ********************** 读取数据表 **************************
                DataTable dataTable = DBHelper.ExecuteGetDataTable(CommandType.Text, sqlStr, paramArray);
                // ********************** 创建返回列表 ***********************
                IList<Car> itemList = new List<Car>();
                // ****************** 赋值 *****************************
                foreach (DataRow item in dataTable.Rows)
                {
                    // Each row maps to a new Car through direct casts, so every listed column must
                    // be non-null and of the cast type; a DBNull throws, and the whole call
                    // returns null rather than a partial list.
                    Car model = new Car();
                    model.Id = (int)item["Id"];
                    model.Number = (string)item["Number"];
                    model.Description = (string)item["Description"];
                    model.Owner = (int)item["Owner"];
                    model.Testtype = (int)item["Testtype"];
                    model.Vehicletype = (int)item["Vehicletype"];
                    model.Status = (string)item["Status"];
                    model.Creater = (int)item["Creater"];
                    model.CreatedDate = (DateTime)item["CreatedDate"];
                    model.Modifier = (int)item["Modifier"];
                    model.ModifiedDate = (DateTime)item["ModifiedDate"];
                    itemList.Add(model);
                }
                return itemList;
            }
            catch (Exception ex)
            {
                // Errors here are not written to the error log; the caller gets null plus the
                // message, while a query with no matches gives an empty list, not null.
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 根据id组返回车辆信息
        /// </summary>
        public static IList<Car> GetCarsByIds(string ids, out string errMsg)
        {
            errMsg = "";
            try
            {
                // ids is split on commas and each piece is trimmed and parsed, so "3, 7" is
                // accepted; an empty string or a non-numeric piece makes int.Parse throw, and the
                // method returns null.
                string[] idArray = ids.Split(',');
                string[] paramNames = new string[idArray.Length];
                SqlParameter[] paramArray = new SqlParameter[idArray.Length];
                for (int i = 0; i < idArray.Length; i++)
                {
                    // One named parameter per Id keeps the values out of the SQL text: "3,7"
                    // becomes @Id0=3 and @Id1=7, and the query ends with in (@Id0,@Id1).
                    paramNames[i] = "@Id" + i;
                    paramArray[i] = new SqlParameter(paramNames[i], int.Parse(idArray[i].Trim()));
                }
                // There is no ORDER BY, so rows need not come back in the order of ids; Ids with
                // no matching row are simply absent, and a repeated Id still yields one row.
                string sqlStr = "select * from Car where Id in (" + string.Join(",", paramNames) + ")";

                // ********************** 读取数据表 **************************
                DataTable dataTable = DBHelper.ExecuteGetDataTable(CommandType.Text, sqlStr, paramArray);
                // ********************** 创建返回列表 ***********************
                IList<Car> itemList = new List<Car>();
                // ****************** 赋值 *****************************
                foreach (DataRow item in dataTable.Rows)
                {
                    // This column mapping is the same as in GetRetiredCars, so a change to the Car
                    // columns must be made in both loops.
                    Car model = new Car();
                    model.Id = (int)item["Id"];
                    model.Number = (string)item["Number"];
                    model.Description = (string)item["Description"];
                    model.Owner = (int)item["Owner"];
                    model.Testtype = (int)item["Testtype"];
                    model.Vehicletype = (int)item["Vehicletype"];
                    model.Status = (string)item["Status"];
                    model.Creater = (int)item["Creater"];
                    model.CreatedDate = (DateTime)item["CreatedDate"];
                    model.Modifier = (int)item["Modifier"];
                    model.ModifiedDate = (DateTime)item["ModifiedDate"];
                    itemList.Add(model);
                }
                return itemList;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 将闲置状态的车辆设立为退役状态
        /// </summary>
        /// <param name="model">
        /// 必须：车辆ID
        /// </param>
        public static bool RetireCar(ref CarRetire model, out string errMsg) 
        {
            errMsg = "";
            try
            {
                // @Car carries the car Id. @OutState is an output value that explains a refusal,
                // and @return is the procedure's return code.
                SqlParameter[] paramArray = new SqlParameter[5] 
                { 
                    new SqlParameter("@Car",model.Car),
                    new SqlParameter("@Creater",model.Creater),
                    new SqlParameter("@CreatedDate",model.CreatedDate),
                    new SqlParameter("@OutState",SqlDbType.Int),
                    new SqlParameter("@return",SqlDbType.Int)
                };
                // Indices 3 and 4 must match the positions read back after the call.
                paramArray[3].Direction = ParameterDirection.Output;
                paramArray[4].Direction = ParameterDirection.ReturnValue;
                // ************ 执行数据操作 *************
                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, 
                    "proc_CarRetire", paramArray);
                // *********** 接受结果 **************
                int outState = int.Parse(paramArray[3].Value.ToString());
                int systemcode = int.Parse(paramArray[4].Value.ToString());
                // ****************** 判断结果 ******************
                if (systemcode > 0)
                {
                    // Success depends only on a positive return code, and the event's TargetIds is
                    // that return code, not model.Car.
                    EventLog eventLog = new EventLog();
                    eventLog.TargetIds = systemcode.ToString();
                    eventLog.CodeTag = "RetireCar";
                    eventLog.LogName = "退役车辆";
                    EventLogService.AddEventLog<CarRetire>(eventLog, model);
                    return true;
                }
                else
                {
                    // On failure the output state selects the message through the RESULT enum: an
                    // unfinished work order, a car that is not idle, or a failed status update;
                    // any other value gives the generic error. These refusals are written to the
                    // error log too, with the chosen message as ErrorMsg.
                    switch ((RESULT)outState)
                    {
                        case RESULT.STILLWORKETWORKEVENT:
                            errMsg = "检测到当前车辆有工作单未结束，不能执行退役操作";
                            break;
                        case RESULT.NOTIDLE: 
                            errMsg = "检测到当前车辆不是闲置状态，不能执行退役操作";
                            break;
                        case RESULT.UPDATEFAIL:
                            errMsg = "修改车辆流转状态失败";
                            break;
                        default:
                            errMsg = "异常错误";
                            break;
                    }
                    ErrorLog errorLog = new ErrorLog();
                    errorLog.TargetIds = "0";
                    errorLog.CodeTag = "RetireCar";
                    errorLog.LogName = "退役车辆";
                    errorLog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<CarRetire>(errorLog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "RetireCar";
                errorLog.LogName = "退役车辆";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<CarRetire>(errorLog, model);
                return false;
            }
        }

        /// <summary>
        /// 将退役状态的车辆设立为闲置状态
        /// </summary>
        /// <param name="model">
        /// 必须：车辆ID
        /// </param>
        public static bool RestoreCar(ref CarRestore model, out string errMsg)
        {
            errMsg = "";
            try
            {
                // This follows RetireCar, but with proc_CarRestore: the same five parameters in
                // the same positions, and success again depends only on a positive return code.
                SqlParameter[] paramArray = new SqlParameter[5] 
                { 
                    new SqlParameter("@Car",model.Car),
                    new SqlParameter("@Creater",model.Creater),
                    new SqlParameter("@CreatedDate",model.CreatedDate),
                    new SqlParameter("@OutState",SqlDbType.Int),
                    new SqlParameter("@return",SqlDbType.Int)
                };
                paramArray[3].Direction = ParameterDirection.Output;
                paramArray[4].Direction = ParameterDirection.ReturnValue;
                // ************ 执行数据操作 *************
                DBHelper.ExecuteNonQuery(CommandType.StoredProcedure, 
                    "proc_CarRestore", paramArray);
                // *********** 接受结果 **************
                int outState = int.Parse(paramArray[3].Value.ToString());
                int systemcode = int.Parse(paramArray[4].Value.ToString());
                // ****************** 判断结果 ******************
                if (systemcode > 0)
                {
                    EventLog eventLog = new EventLog();
                    // As in RetireCar, TargetIds records the return code rather than the car Id.
                    eventLog.TargetIds = systemcode.ToString();
                    eventLog.CodeTag = "RestoreCar";
                    eventLog.LogName = "还原车辆";
                    EventLogService.AddEventLog<CarRestore>(eventLog, model);
                    return true;
                }
                else
                {
                    // Restore has fewer refusal cases, a car that is not retired or a failed
                    // status update; any other state gives the generic error.
                    switch ((RESULT)outState)
                    {
                        case RESULT.NOTRETIRE:
                            errMsg = "检测到当前车辆不是退役状态，不能执行还原操作";
                            break;
                        case RESULT.UPDATEFAIL:
                            errMsg = "修改车辆流转状态失败";
                            break;
                        default:
                            errMsg = "异常错误";
                            break;
                    }
                    ErrorLog errorLog = new ErrorLog();
                    errorLog.TargetIds = "0";
                    errorLog.CodeTag = "RestoreCar";
                    errorLog.LogName = "还原车辆";
                    errorLog.ErrorMsg = errMsg;
                    ErrorLogService.AddErrorLog<CarRestore>(errorLog, model);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ErrorLog errorLog = new ErrorLog();
                errorLog.TargetIds = "0";
                errorLog.CodeTag = "RestoreCar";
                errorLog.LogName = "还原车辆";
                errorLog.ErrorMsg = ex.Message.ToString();
                ErrorLogService.AddErrorLog<CarRestore>(errorLog, model);
                return false;
            }
        }
    }
}
