/*
 * Reads the Chip rows whose Trace column equals the given id and maps each row by hand into a Chip
 * object. A failure is reported as a null result with the reason in errMsg, while a trace with no
 * rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Model;
using Utility;

namespace DAL
{
    /// <summary>
    /// 流转步骤履历处理类
    /// </summary>
    public static class ChipService
    {
        #region 根据追溯品信息获取流转步骤履历
        /// <summary>
        /// 根据追溯品信息获取流转步骤履历
        /// </summary>
        /// <param name="trace">追溯品Id</param>
        /// <param name="errMsg">获取错误信息</param>
        /// <returns>流转步骤履历列表</returns>
        public static IList<Chip> GetChipsByTrace(int trace, out string errMsg)
        {
            errMsg = "";
            try
            {
                // With select * the mapping below goes by column name, not position, so every
                // column read by name must exist in the result or the DataRow indexer throws.
                string sqlText = "select * from Chip where Trace = @Trace";
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@Trace", trace) };
                DataTable dataTable = DBHelper.ExecuteGetDataTable(CommandType.Text, sqlText, parameters);
                IList<Chip> chips = new List<Chip>();
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    Chip chip = new Chip();
                    chip.Id = (int)dataRow["Id"];
                    // Only PreviousChip, Console, EndDate, YellowDue, RedDue and Handler are
                    // checked for DBNull. When one of them is NULL, the property is not assigned
                    // and keeps the value a new Chip gives it. Every other column is cast
                    // directly, so a NULL there throws InvalidCastException.
                    if (!DBNull.Value.Equals(dataRow["PreviousChip"]))
                    {
                        chip.PreviousChip = (int)dataRow["PreviousChip"];
                    }
                    chip.Instance = (int)dataRow["Instance"];
                    if (!DBNull.Value.Equals(dataRow["Console"]))
                    {
                        chip.Console = (int)dataRow["Console"];
                    }
                    chip.Trace = (int)dataRow["Trace"];
                    chip.StartDate = (DateTime)dataRow["StartDate"];
                    if (!DBNull.Value.Equals(dataRow["EndDate"]))
                    {
                        chip.EndDate = (DateTime)dataRow["EndDate"];
                    }
                    if (!DBNull.Value.Equals(dataRow["YellowDue"]))
                    {
                        chip.YellowDue = (DateTime)dataRow["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(dataRow["RedDue"]))
                    {
                        chip.RedDue = (DateTime)dataRow["RedDue"];
                    }
                    chip.Color = (string)dataRow["Color"];
                    if (!DBNull.Value.Equals(dataRow["Handler"]))
                    {
                        chip.Handler = (int)dataRow["Handler"];
                    }
                    chip.State = (string)dataRow["State"];
                    chip.IsFinished = (bool)dataRow["IsFinished"];
                    chip.Creater = (int)dataRow["Creater"];
                    chip.CreatedDate = (DateTime)dataRow["CreatedDate"];
                    chip.Modifier = (int)dataRow["Modifier"];
                    chip.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                    chips.Add(chip);
                }
                return chips;
            }
            catch (Exception ex)
            {
                // Any exception, including a bad cast in one row, discards the rows already
                // mapped. A null return together with errMsg is the only failure signal, which
                // lets callers tell a failure apart from an empty list.
                errMsg = ex.Message;
                return null;
            }
        }
        #endregion
    }
}
