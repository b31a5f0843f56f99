/*
 * Reads rows from the Trace table through DBHelper and turns each DataRow into a Trace or
 * TraceExport object. Each public method builds a parameterized query, either by choosing among
 * fixed SQL strings or by assembling a WHERE clause from a list of conditions, runs it, and copies
 * columns into properties, testing nullable columns against DBNull first. Calls share no state.
 * Each method catches any exception, puts its message into errMsg and returns null, or -1 for the
 * count. GetTracesCountForExport uses the same car-or-bedstand and date conditions as
 * GetTracesForExport, but without its lastId cursor or row cap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Model;
using Utility;

namespace DAL
{
    public static class TraceService
    {
        /// <summary>
        /// 获取某个Instance的跟踪
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="count"></param>
        /// <param name="startDate"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IList<Trace> GetTraceByInstance(int instance, int count, DateTime? startDate, out string errMsg)
        {
            // errMsg is cleared before the try, so a successful call leaves it empty. On failure
            // the catch overwrites it and returns null, which keeps a query that found nothing (an
            // empty list) apart from a failed call (null).
            errMsg = "";
            try
            {
                string sql = "";
                SqlParameter[] sqlParams = null;
                // There are two fixed queries. Without startDate it returns the newest @Count
                // finished traces of the instance. With startDate it returns the @Count finished
                // traces that started strictly before that value. For example, with count 10, a
                // first call with no date returns the newest ten; passing the StartDate of the
                // tenth back in returns the next ten older ones, excluding any row whose StartDate
                // equals the value passed.
                if(!startDate.HasValue)
                {
                    // TOP (@Count) takes the row limit as a parameter. A count of 0 returns no
                    // rows, and a negative count makes SQL Server raise an error, which the catch
                    // turns into errMsg and a null result.
                    sqlParams = new SqlParameter[2]{ new SqlParameter("@Instance", instance), new SqlParameter("@Count", count)};
                    sql = "select top (@Count) * from [Trace] where Instance = @Instance and IsFinished = 1 order by StartDate desc";
                }
                else
                {
                    sqlParams = new SqlParameter[3] { new SqlParameter("@Instance", instance), new SqlParameter("@Count", count), new SqlParameter("@StartDate", startDate.Value) };
                    sql = "select top (@Count) * from [Trace] where Instance = @Instance and IsFinished = 1 and StartDate < @StartDate order by StartDate desc";
                }
                // Columns are read from the DataTable by name below. If a column is absent from
                // the result, the DataRow indexer throws, and the whole call then returns null
                // through the catch.
                DataTable table = DBHelper.ExecuteGetDataTable(CommandType.Text, sql, sqlParams);
                IList<Trace> list = new List<Trace>();
                foreach(DataRow row in table.Rows)
                {
                    // Nullable columns are compared with DBNull.Value before casting, because
                    // unboxing DBNull.Value to int, string or DateTime throws
                    // InvalidCastException. A NULL leaves the property at whatever Trace defaults
                    // to. Columns cast directly, such as Step, IsBedstand, Percentage, Color,
                    // Instance, Info, the flags and the audit fields, must be non-NULL, or the
                    // call fails.
                    Trace trace = new Trace();
                    trace.Id = (int)row["Id"];
                    if(!DBNull.Value.Equals(row["PreviousTrace"]))
                    {
                        trace.PreviousTrace = (int)row["PreviousTrace"];
                    }
                    trace.Step = (string)row["Step"];
                    if(!DBNull.Value.Equals(row["User"]))
                    {
                        trace.User = (int)row["User"];
                    }
                    if (!DBNull.Value.Equals(row["Car"]))
                    {
                        trace.Car = (int)row["Car"];
                    }
                    if (!DBNull.Value.Equals(row["Bedstand"]))
                    {
                        trace.Bedstand = (int)row["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(row["RunningState"]))
                    {
                        trace.RunningState = (string)row["RunningState"];
                    }
                    if (!DBNull.Value.Equals(row["StepRunningState"]))
                    {
                        trace.StepRunningState = (string)row["StepRunningState"];
                    }
                    if (!DBNull.Value.Equals(row["Vehicletype"]))
                    {
                        trace.Vehicletype = (int)row["Vehicletype"];
                    }
                    trace.IsBedstand = (bool)row["IsBedstand"];
                    if (!DBNull.Value.Equals(row["Organization"]))
                    {
                        trace.Organization = (int)row["Organization"];
                    }
                    if (!DBNull.Value.Equals(row["YellowDue"]))
                    {
                        trace.YellowDue = (DateTime)row["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(row["RedDue"]))
                    {
                        trace.RedDue = (DateTime)row["RedDue"];
                    }
                    // Convert.ToDecimal accepts any numeric column type, for example int or float,
                    // rather than requiring a stored decimal. A NULL DueDays would still throw
                    // InvalidCastException.
                    trace.DueDays = Convert.ToDecimal(row["DueDays"]);
                    trace.Percentage = (int)row["Percentage"];
                    trace.Color = (string)row["Color"];
                    trace.Instance = (int)row["Instance"];
                    if (!DBNull.Value.Equals(row["Handler"]))
                    {
                        trace.Handler = (int)row["Handler"];
                    }
                    trace.Info = (string)row["Info"];
                    trace.IsFinished = (bool)row["IsFinished"];
                    trace.IsSkipWeekend = (bool)row["IsSkipWeekend"];
                    // StartDate is cast with no DBNull check, while EndDate is checked. A NULL
                    // StartDate therefore throws, because casting DBNull to DateTime? is an
                    // invalid cast.
                    trace.StartDate = (DateTime?)row["StartDate"];
                    if (!DBNull.Value.Equals(row["EndDate"]))
                    {
                        trace.EndDate = (DateTime?)row["EndDate"];
                    }
                    trace.Creater = (int)row["Creater"];
                    trace.CreatedDate = (DateTime)row["CreatedDate"];
                    trace.Modifier = (int)row["Modifier"];
                    trace.ModifiedDate = (DateTime)row["ModifiedDate"];
                    list.Add(trace);
                }
                // The list is empty, not null, when no rows match.
                return list;
            }
            catch(Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取某辆车的跟踪
        /// </summary>
        /// <param name="car"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IList<Trace> GetTraceByCar(int car, DateTime? startDate, DateTime? endDate, out string errMsg)
        {
            errMsg = "";
            try
            {
                string sql = "";
                SqlParameter[] sqlParams = null;
                // Four branches cover the four combinations of optional bounds, and every bound is
                // inclusive. Unlike GetTraceByInstance there is no IsFinished filter and no row
                // cap, so unfinished traces are returned too, newest StartDate first.
                if(!startDate.HasValue && !endDate.HasValue)
                {
                    sqlParams = new SqlParameter[1] { new SqlParameter("@Car", car) };
                    sql = "select * from [Trace] where Car = @Car order by StartDate desc";
                }
                else if (!startDate.HasValue && endDate.HasValue)
                {
                    sqlParams = new SqlParameter[2] { new SqlParameter("@Car", car), new SqlParameter("@EndDate", endDate.Value) };
                    // With only endDate, every trace of the car that started at or before it is
                    // returned.
                    sql = "select * from [Trace] where Car = @Car and StartDate <= @EndDate order by StartDate desc";
                }
                else if (startDate.HasValue && !endDate.HasValue)
                {
                    sqlParams = new SqlParameter[2] { new SqlParameter("@Car", car), new SqlParameter("@StartDate", startDate.Value) };
                    sql = "select * from [Trace] where Car = @Car and StartDate >= @StartDate order by StartDate desc";
                }
                else
                {
                    sqlParams = new SqlParameter[3] { new SqlParameter("@Car", car), new SqlParameter("@StartDate", startDate.Value), new SqlParameter("@EndDate", endDate.Value) };
                    // BETWEEN includes both ends. If startDate is later than endDate, no rows
                    // match. If endDate is a date at midnight, traces that start later that same
                    // day fall outside the range.
                    sql = "select * from [Trace] where Car = @Car and StartDate between @StartDate and @EndDate order by StartDate desc";
                }
                DataTable table = DBHelper.ExecuteGetDataTable(CommandType.Text, sql, sqlParams);
                IList<Trace> list = new List<Trace>();
                foreach(DataRow row in table.Rows)
                {
                    // This mapping does not read RunningState, StepRunningState, Vehicletype or
                    // IsBedstand, so those properties keep their defaults in the objects returned
                    // here.
                    Trace trace = new Trace();
                    trace.Id = (int)row["Id"];
                    if (!DBNull.Value.Equals(row["PreviousTrace"]))
                    {
                        trace.PreviousTrace = (int)row["PreviousTrace"];
                    }
                    trace.Step = (string)row["Step"];
                    if (!DBNull.Value.Equals(row["User"]))
                    {
                        trace.User = (int)row["User"];
                    }
                    // Car is cast without a DBNull check because the WHERE clause Car = @Car only
                    // admits rows with a non-NULL Car.
                    trace.Car = (int)row["Car"];
                    if (!DBNull.Value.Equals(row["Organization"]))
                    {
                        trace.Organization = (int)row["Organization"];
                    }
                    if (!DBNull.Value.Equals(row["Bedstand"]))
                    {
                        trace.Bedstand = (int)row["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(row["YellowDue"]))
                    {
                        trace.YellowDue = (DateTime)row["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(row["RedDue"]))
                    {
                        trace.RedDue = (DateTime)row["RedDue"];
                    }
                    trace.DueDays = Convert.ToDecimal(row["DueDays"]);
                    trace.Percentage = (int)row["Percentage"];
                    trace.Color = (string)row["Color"];
                    trace.Instance = (int)row["Instance"];
                    if (!DBNull.Value.Equals(row["Handler"]))
                    {
                        trace.Handler = (int)row["Handler"];
                    }
                    trace.Info = (string)row["Info"];
                    trace.IsFinished = (bool)row["IsFinished"];
                    trace.IsSkipWeekend = (bool)row["IsSkipWeekend"];
                    trace.StartDate = (DateTime?)row["StartDate"];
                    if (!DBNull.Value.Equals(row["EndDate"]))
                    {
                        trace.EndDate = (DateTime?)row["EndDate"];
                    }
                    trace.Creater = (int)row["Creater"];
                    trace.CreatedDate = (DateTime)row["CreatedDate"];
                    trace.Modifier = (int)row["Modifier"];
                    trace.ModifiedDate = (DateTime)row["ModifiedDate"];
                    list.Add(trace);
                }
                return list;
            }
            catch(Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取某个车位的跟踪
        /// </summary>
        /// <param name="bedstand"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IList<Trace> GetTraceByBedstand(int bedstand, DateTime? startDate, DateTime? endDate, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Both optional bounds are always sent as parameters, with DBNull.Value standing
                // for a missing one. The (object) cast is needed because ?? needs a common type
                // for DateTime? and DBNull, and boxing a DateTime? that has a value yields the
                // plain DateTime.
                SqlParameter[] sqlParams = new SqlParameter[3] { new SqlParameter("@Bedstand", bedstand), new SqlParameter("@StartDate", (object)startDate ?? DBNull.Value), new SqlParameter("@EndDate", (object)endDate ?? DBNull.Value) };
                // The pattern "@X is null or ..." turns a NULL bound into a condition that is
                // always true. One query thus covers the same four cases that GetTraceByCar spells
                // out separately. For example, with startDate set and endDate null, the second
                // group is true for every row, leaving Bedstand = @Bedstand and StartDate >=
                // @StartDate.
                string sql = "select * from [Trace] where Bedstand = @Bedstand and (@StartDate is null or StartDate >= @StartDate) and (@EndDate is null or StartDate <= @EndDate) order by StartDate desc";
                DataTable table = DBHelper.ExecuteGetDataTable(CommandType.Text, sql, sqlParams);
                IList<Trace> list = new List<Trace>();
                foreach (DataRow row in table.Rows)
                {
                    // RunningState, StepRunningState and IsBedstand are not read here and stay at
                    // their defaults, while Vehicletype is read, unlike in GetTraceByCar.
                    Trace trace = new Trace();
                    trace.Id = (int)row["Id"];
                    if (!DBNull.Value.Equals(row["PreviousTrace"]))
                    {
                        trace.PreviousTrace = (int)row["PreviousTrace"];
                    }
                    trace.Step = (string)row["Step"];
                    if (!DBNull.Value.Equals(row["User"]))
                    {
                        trace.User = (int)row["User"];
                    }
                    if (!DBNull.Value.Equals(row["Car"]))
                    {
                        trace.Car = (int)row["Car"];
                    }
                    if (!DBNull.Value.Equals(row["Organization"]))
                    {
                        trace.Organization = (int)row["Organization"];
                    }
                    if (!DBNull.Value.Equals(row["Bedstand"]))
                    {
                        trace.Bedstand = (int)row["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(row["Vehicletype"]))
                    {
                        trace.Vehicletype = (int)row["Vehicletype"];
                    }
                    if (!DBNull.Value.Equals(row["YellowDue"]))
                    {
                        trace.YellowDue = (DateTime)row["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(row["RedDue"]))
                    {
                        trace.RedDue = (DateTime)row["RedDue"];
                    }
                    trace.DueDays = Convert.ToDecimal(row["DueDays"]);
                    trace.Percentage = (int)row["Percentage"];
                    trace.Color = (string)row["Color"];
                    trace.Instance = (int)row["Instance"];
                    if (!DBNull.Value.Equals(row["Handler"]))
                    {
                        trace.Handler = (int)row["Handler"];
                    }
                    trace.Info = (string)row["Info"];
                    trace.IsFinished = (bool)row["IsFinished"];
                    trace.IsSkipWeekend = (bool)row["IsSkipWeekend"];
                    trace.StartDate = (DateTime?)row["StartDate"];
                    if (!DBNull.Value.Equals(row["EndDate"]))
                    {
                        trace.EndDate = (DateTime?)row["EndDate"];
                    }
                    trace.Creater = (int)row["Creater"];
                    trace.CreatedDate = (DateTime)row["CreatedDate"];
                    trace.Modifier = (int)row["Modifier"];
                    trace.ModifiedDate = (DateTime)row["ModifiedDate"];
                    list.Add(trace);
                }
                return list;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取最近几条上一步记录
        /// </summary>
        /// <param name="count"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IList<Trace> GetTopPreviousTrace(int count, out string errMsg)
        {
            errMsg = "";
            try
            {
                SqlParameter[] sqlParams = new SqlParameter[1] { new SqlParameter("@Count", count) };
                // ROW_NUMBER restarts at 1 for each Instance and numbers its finished traces from
                // the highest Id down. The outer filter rowNum <= @Count therefore caps rows per
                // instance, not in total. For example, with count 2 and an instance whose finished
                // traces have Ids 11, 14 and 20, the numbers are 20→1, 14→2 and 11→3, so 20 and
                // then 14 come back. Results are grouped by Instance ascending, with Id descending
                // inside each group. "Latest" here means highest Id, not latest StartDate.
                string sql = "select * from (select *, ROW_NUMBER() over(partition by Instance order by Id desc) as rowNum from [Trace] where IsFinished = 1) t where t.rowNum <= @Count order by t.Instance, t.Id desc";
                // The extra rowNum column in the result is ignored by the mapping below. A count
                // of 0 or less yields an empty list.
                DataTable table = DBHelper.ExecuteGetDataTable(CommandType.Text, sql, sqlParams);
                IList<Trace> list = new List<Trace>();
                foreach (DataRow row in table.Rows)
                {
                    // This is the same full mapping as GetTraceByInstance, including RunningState,
                    // StepRunningState, Vehicletype and IsBedstand.
                    Trace trace = new Trace();
                    trace.Id = (int)row["Id"];
                    if (!DBNull.Value.Equals(row["PreviousTrace"]))
                    {
                        trace.PreviousTrace = (int)row["PreviousTrace"];
                    }
                    trace.Step = (string)row["Step"];
                    if (!DBNull.Value.Equals(row["User"]))
                    {
                        trace.User = (int)row["User"];
                    }
                    if (!DBNull.Value.Equals(row["Car"]))
                    {
                        trace.Car = (int)row["Car"];
                    }
                    if (!DBNull.Value.Equals(row["Bedstand"]))
                    {
                        trace.Bedstand = (int)row["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(row["RunningState"]))
                    {
                        trace.RunningState = (string)row["RunningState"];
                    }
                    if (!DBNull.Value.Equals(row["StepRunningState"]))
                    {
                        trace.StepRunningState = (string)row["StepRunningState"];
                    }
                    if (!DBNull.Value.Equals(row["Vehicletype"]))
                    {
                        trace.Vehicletype = (int)row["Vehicletype"];
                    }
                    trace.IsBedstand = (bool)row["IsBedstand"];
                    if (!DBNull.Value.Equals(row["Organization"]))
                    {
                        trace.Organization = (int)row["Organization"];
                    }
                    if (!DBNull.Value.Equals(row["YellowDue"]))
                    {
                        trace.YellowDue = (DateTime)row["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(row["RedDue"]))
                    {
                        trace.RedDue = (DateTime)row["RedDue"];
                    }
                    trace.DueDays = Convert.ToDecimal(row["DueDays"]);
                    trace.Percentage = (int)row["Percentage"];
                    trace.Color = (string)row["Color"];
                    trace.Instance = (int)row["Instance"];
                    if (!DBNull.Value.Equals(row["Handler"]))
                    {
                        trace.Handler = (int)row["Handler"];
                    }
                    trace.Info = (string)row["Info"];
                    trace.IsFinished = (bool)row["IsFinished"];
                    trace.IsSkipWeekend = (bool)row["IsSkipWeekend"];
                    trace.StartDate = (DateTime?)row["StartDate"];
                    if (!DBNull.Value.Equals(row["EndDate"]))
                    {
                        trace.EndDate = (DateTime?)row["EndDate"];
                    }
                    trace.Creater = (int)row["Creater"];
                    trace.CreatedDate = (DateTime)row["CreatedDate"];
                    trace.Modifier = (int)row["Modifier"];
                    trace.ModifiedDate = (DateTime)row["ModifiedDate"];
                    list.Add(trace);
                }
                return list;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取要导出的Trace
        /// </summary>
        /// <param name="count"></param>
        /// <param name="id"></param>
        /// <param name="isBedstand"></param>
        /// <param name="lastId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IList<TraceExport> GetTracesForExport(int? count, int id, bool isBedstand, int lastId, DateTime? startDate, DateTime? endDate, out string errMsg)
        {
            errMsg = "";
            try
            {
                string sql = "";
                SqlParameter[] sqlParams = null;
                List<SqlParameter> paramList = new List<SqlParameter>();
                // A null count defaults to 2000 rows per call. An explicit value, including 0, is
                // passed through unchanged.
                if(!count.HasValue)
                {
                    count = 2000;
                }
                paramList.Add(new SqlParameter("@Count", count));

                string strWhere = "";
                IList<string> whereCon = new List<string>();
                // A lastId greater than 0 adds a cursor condition, Id > @LastId. Combined with
                // ORDER BY Id ascending, this lets each call continue after the last Id of the
                // previous batch. For example, with count 2000, a first call with lastId 0 returns
                // the lowest 2000 matching Ids; if the last of them is 4180, a call with lastId
                // 4180 returns the next 2000 above it. A lastId of 0 or less starts from the
                // lowest Id.
                if(lastId > 0)
                {
                    paramList.Add(new SqlParameter("@LastId", lastId));
                    whereCon.Add("Id > @LastId");
                }
                
                // id is read as a bedstand id or a car id depending on isBedstand. Exactly one of
                // these conditions is always added, so whereCon is never empty when the WHERE
                // clause is built.
                if(isBedstand)
                {
                    paramList.Add(new SqlParameter("@Bedstand", id));
                    whereCon.Add("Bedstand = @Bedstand");
                }
                else
                {
                    paramList.Add(new SqlParameter("@Car", id));
                    whereCon.Add("Car = @Car");
                }
                // The date cases match GetTraceByCar: BETWEEN inclusive when both bounds are
                // given, otherwise a single inclusive bound. A parameter is added only when its
                // value is present, so the boxed nullable always carries a DateTime.
                if(startDate.HasValue && endDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@StartDate", startDate));
                    paramList.Add(new SqlParameter("@EndDate", endDate));
                    whereCon.Add("StartDate between @StartDate and @EndDate");
                }
                else if(startDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@StartDate", startDate));
                    whereCon.Add("StartDate >= @StartDate");
                }
                else if(endDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@EndDate", endDate));
                    whereCon.Add("StartDate <= @EndDate");
                }
                // Only fixed condition strings go into the SQL text; every caller-supplied value
                // travels as a SqlParameter.
                sqlParams = paramList.ToArray();

                // The conditions are joined with " and " after a single "where ", for example
                // "where Id > @LastId and Car = @Car and StartDate >= @StartDate".
                if(whereCon.Count > 0)
                {
                    strWhere += "where ";
                    strWhere += string.Join(" and ", whereCon.ToArray());
                }

                // The extra name column depends on the mode. A bedstand export adds
                // VehicletypeName, and a car export adds BedstandName. The trailing comma and
                // space are required because {1} sits in the select list just before the
                // HandlerName subquery.
                string extended = "";
                if(isBedstand)
                {
                    extended = "(select [Name] from [Vehicletype] where Id = Trace.Vehicletype) as VehicletypeName, ";
                }
                else
                {
                    extended = "(select [Name] from Bedstand where Id = Trace.Bedstand) as BedstandName, ";
                }
                // {0} receives the WHERE clause and {1} the extra column. Each name comes from a
                // correlated subquery, which yields NULL when the referenced row does not exist,
                // and the mapping checks for that. Only the listed columns are selected, so
                // reading any other Trace column, such as Car or Creater, from these rows would
                // throw.
                sql = string.Format(@"select top (@Count) Id,Instance,Step,Organization,Bedstand,Handler,
		StartDate,EndDate,IsFinished,IsSkipWeekend,YellowDue,DueDays,Percentage,Color,Info,
		(select [Name] from [Organization] where Id = Trace.Organization) as OrganizationName,
        {1} 
		(select [Name] from [User] where Id = Trace.Handler) as HandlerName
		from [Trace] {0} order by Id asc", strWhere, extended);
                DataTable table = DBHelper.ExecuteGetDataTable(CommandType.Text, sql, sqlParams);
                IList<TraceExport> list = new List<TraceExport>();
                foreach (DataRow row in table.Rows)
                {
                    // TraceExport gets only the columns the export query selects, plus the
                    // resolved names.
                    TraceExport trace = new TraceExport();
                    trace.Id = (int)row["Id"];
                    trace.Step = (string)row["Step"];
                    if (!DBNull.Value.Equals(row["Organization"]))
                    {
                        trace.Organization = (int)row["Organization"];
                    }
                    if (!DBNull.Value.Equals(row["OrganizationName"]))
                    {
                        trace.OrganizationName = (string)row["OrganizationName"];
                    }
                    // isBedstand is tested first so that && short-circuits. The VehicletypeName
                    // column exists only in bedstand mode, and reading it from a car-mode row
                    // would throw. The BedstandName check below relies on the same ordering.
                    if (isBedstand && !DBNull.Value.Equals(row["VehicletypeName"]))
                    {
                        trace.VehicletypeName = (string)row["VehicletypeName"];
                    }
                    if (!isBedstand && !DBNull.Value.Equals(row["BedstandName"]))
                    {
                        trace.BedstandName = (string)row["BedstandName"];
                    }
                    if (!DBNull.Value.Equals(row["HandlerName"]))
                    {
                        trace.HandlerName = (string)row["HandlerName"];
                    }
                    if (!DBNull.Value.Equals(row["Bedstand"]))
                    {
                        trace.Bedstand = (int)row["Bedstand"];
                    }
                    
                    if (!DBNull.Value.Equals(row["YellowDue"]))
                    {
                        trace.YellowDue = (DateTime)row["YellowDue"];
                    }
                    
                    // DueDays, Percentage, Color, Instance, Info and the two flags are cast
                    // directly and must be non-NULL in exported rows.
                    trace.DueDays = Convert.ToDecimal(row["DueDays"]);
                    trace.Percentage = (int)row["Percentage"];
                    trace.Color = (string)row["Color"];
                    trace.Instance = (int)row["Instance"];
                    if (!DBNull.Value.Equals(row["Handler"]))
                    {
                        trace.Handler = (int)row["Handler"];
                    }
                    trace.Info = (string)row["Info"];
                    trace.IsFinished = (bool)row["IsFinished"];
                    trace.IsSkipWeekend = (bool)row["IsSkipWeekend"];
                    trace.StartDate = (DateTime?)row["StartDate"];
                    if (!DBNull.Value.Equals(row["EndDate"]))
                    {
                        trace.EndDate = (DateTime?)row["EndDate"];
                    }
                    
                    list.Add(trace);
                }
                // An empty list means no rows beyond lastId matched. A list shorter than count
                // means the last batch has been reached.
                return list;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Counts the rows matching the same car-or-bedstand and date conditions that
        /// GetTracesForExport uses, without the lastId cursor or the row cap. On failure it returns
        /// -1 with errMsg set, so 0 always means a successful query with no matches.
        /// </summary>
        public static int GetTracesCountForExport(int id, bool isBedstand, DateTime? startDate, DateTime? endDate, out string errMsg)
        {
            errMsg = "";
            try
            {
                string sql = "";
                SqlParameter[] sqlParams = null;
                List<SqlParameter> paramList = new List<SqlParameter>();

                string strWhere = "";
                IList<string> whereCon = new List<string>();

                // This condition-building must stay in step with GetTracesForExport, or the count
                // will not match the rows that the export pages through.
                if (isBedstand)
                {
                    paramList.Add(new SqlParameter("@Bedstand", id));
                    whereCon.Add("Bedstand = @Bedstand");
                }
                else
                {
                    paramList.Add(new SqlParameter("@Car", id));
                    whereCon.Add("Car = @Car");
                }
                if (startDate.HasValue && endDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@StartDate", startDate));
                    paramList.Add(new SqlParameter("@EndDate", endDate));
                    whereCon.Add("StartDate between @StartDate and @EndDate");
                }
                else if (startDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@StartDate", startDate));
                    whereCon.Add("StartDate >= @StartDate");
                }
                else if (endDate.HasValue)
                {
                    paramList.Add(new SqlParameter("@EndDate", endDate));
                    whereCon.Add("StartDate <= @EndDate");
                }
                sqlParams = paramList.ToArray();

                // The car-or-bedstand condition is always added, so this branch always runs and
                // the query is never unfiltered.
                if (whereCon.Count > 0)
                {
                    strWhere += "where ";
                    strWhere += string.Join(" and ", whereCon.ToArray());
                }
                
                sql = string.Format(@"select count(*) from [Trace] {0}", strWhere);
                object count = DBHelper.ExecuteScalar(CommandType.Text, sql, sqlParams);
                // count(*) is typed int by SQL Server, so unboxing the scalar to int matches. A
                // bigint result here would make the cast throw and the method return -1.
                return (int)count;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                // -1 cannot be a real count, so it marks failure for callers that check the return
                // value instead of errMsg.
                return -1;
            }
        }
    }
}
