/*
 * Loads a full startup snapshot with one stored-procedure call and turns its result tables into
 * typed lists of users, roles, organizations, bedstands, test types, vehicle types, cars, flows,
 * flow versions, instances and traces. Each table is read row by row into new objects kept in
 * local lists, and the caller's Startup object receives those lists only after every table has
 * been read. Columns checked against DBNull are optional; every other column is cast directly, so
 * a NULL there throws and fails the whole load. Any exception is caught and reported through
 * errMsg with a false return, so callers must check the bool before trusting the model.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

using Utility;

using Model;

namespace DAL
{
    /// <summary>
    /// Holds no fields, so nothing is cached between calls and each call queries the database
    /// again.
    /// </summary>
    public static class StartupService
    {
        /// <summary>
        /// Only model's properties are set, never the reference itself, so the caller must pass a
        /// non-null Startup; a null one throws at the first assignment near the end, which is
        /// caught and returns false. On false, model keeps whatever lists it already had, because
        /// the new lists are attached only after all eleven tables parse without error.
        /// </summary>
        public static bool GetStartup(ref Startup model, out string errMsg)
        {
            // The lists are built locally rather than on model so that a failure partway through
            // never leaves model half filled.
            var users = new List<User>();
            var roles = new List<Role>();
            var organizations = new List<Organization>();
            var bedstands = new List<Bedstand>();
            var testtypes = new List<Testtype>();
            var vehicletypes = new List<Vehicletype>();
            var cars = new List<Car>();
            var flows = new List<Flow>();
            var flowversions = new List<Flowversion>();
            var instances = new List<Instance>();
            var traces = new List<Trace>();

            // Set first so that a successful call returns an empty string and the out parameter is
            // assigned on every path.
            errMsg = "";
            try
            {
                // The comma-separated argument lists the table names that the lookups below rely
                // on. If a name used below is absent from the DataSet, the Tables indexer returns
                // null and the following Rows access throws, ending in the catch. No parameters
                // are passed, so the procedure returns everything it selects.
                DataSet ds = DBHelper.ExecuteGetDataSet(CommandType.StoredProcedure, "proc_StartupSelect", "User,Role,Organization,Bedstand,Testtype,Vehicletype,Car,Flow,Flowversion,Instance,Trace", null);

                DataTable dt = ds.Tables["User"];
                // An empty table just yields an empty list, not an error.
                foreach (DataRow r in dt.Rows)
                {
                    var m = new User();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    //获取出的是以逗号分隔的字符串,转为string[]
                    string tmpOrg = (DBNull.Value.Equals(r["Organizations"]) ? "" : (string)r["Organizations"]);
                    // Example: "1,3" becomes ["1","3"]. The empty-string test matters because
                    // "".Split(',') would give one empty element instead of an empty array. No
                    // trimming is done, so "1, 3" keeps the leading space in " 3".
                    m.Organizations = (tmpOrg != "" ? tmpOrg.Split(',') : new string[0]);
                    // Role is the one nullable integer on User: NULL becomes null instead of
                    // throwing, while Phone and Password below are cast directly and must be
                    // non-NULL.
                    m.Role = (DBNull.Value.Equals(r["Role"]) ? null : (int?)r["Role"]);
                    m.Phone = (string)r["Phone"];
                    // Email and Signature fall back to an empty string rather than null, so
                    // callers see "" for missing values.
                    m.Email = (DBNull.Value.Equals(r["Email"]) ? "" : (string)r["Email"]);
                    m.Password = (string)r["Password"];
                    m.Signature = (DBNull.Value.Equals(r["Signature"]) ? "" : (string)r["Signature"]);
                    m.IsDeveloper = (bool)r["IsDeveloper"];

                    // Every table carries these four audit columns, all cast directly, so each
                    // must be non-NULL in every row.
                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    users.Add(m);
                }

                dt = ds.Tables["Role"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Role();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    // Power and Description are the only optional Role columns; both become ""
                    // when NULL.
                    m.Power = (DBNull.Value.Equals(r["Power"]) ? "" : (string)r["Power"]);
                    m.Description = (DBNull.Value.Equals(r["Description"]) ? "" : (string)r["Description"]);

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    roles.Add(m);
                }

                dt = ds.Tables["Organization"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Organization();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    m.IsCarOwners = (bool)r["IsCarOwners"];
                    m.IsBedstandOwners = (bool)r["IsBedstandOwners"];
                    // Unlike Role, Organization's Description has no DBNull check, so a NULL
                    // description here aborts the entire load.
                    m.Description = (string)r["Description"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    organizations.Add(m);
                }

                dt = ds.Tables["Bedstand"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Bedstand();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    m.Nickname = (string)r["Nickname"];
                    // Only the owning organization's id is kept; it is not resolved against the
                    // Organizations list here.
                    m.Organization = (int)r["Organization"];
                    m.Status = (string)r["Status"];
                    m.RunningState = (string)r["RunningState"];
                    m.Tag = (string)r["Tag"];
                    m.Sort = (int)r["Sort"];
                    m.RunningCount = (int)r["RunningCount"];
                    m.RepairingCount = (int)r["RepairingCount"];
                    m.RunningTotal = (int)r["RunningTotal"];
                    m.RepairingTotal = (int)r["RepairingTotal"];
                    m.Description = (string)r["Description"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    bedstands.Add(m);
                }

                dt = ds.Tables["Testtype"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Testtype();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    m.Nickname = (string)r["Nickname"];
                    m.IsListable = (bool)r["IsListable"];
                    m.Organization = (int)r["Organization"];
                    m.Description = (string)r["Description"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    testtypes.Add(m);
                }

                dt = ds.Tables["Vehicletype"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Vehicletype();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    m.IsEnabled = (bool)r["IsEnabled"];
                    m.InstanceCount = (int)r["InstanceCount"];
                    m.RunningTotal = (int)r["RunningTotal"];
                    m.Description = (string)r["Description"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    vehicletypes.Add(m);
                }

                dt = ds.Tables["Car"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Car();
                    m.Id = (int)r["Id"];
                    m.Number = (string)r["Number"];
                    m.Description = (string)r["Description"];
                    m.Owner = (int)r["Owner"];
                    // Owner, Testtype and Vehicletype are stored as raw ids and are all required;
                    // no check is made that they match rows loaded above.
                    m.Testtype = (int)r["Testtype"];
                    m.Vehicletype = (int)r["Vehicletype"];
                    m.Status = (string)r["Status"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    cars.Add(m);
                }

                dt = ds.Tables["Flow"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Flow();
                    m.Id = (int)r["Id"];
                    m.Name = (string)r["Name"];
                    m.Type = (string)r["Type"];
                    m.IsBedstand = (bool)r["IsBedstand"];
                    m.IsEnabled = (bool)r["IsEnabled"];
                    m.IsValid = (bool)r["IsValid"];
                    m.HelpText = (string)r["HelpText"];
                    m.HintText = (string)r["HintText"];
                    m.Description = (string)r["Description"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    flows.Add(m);
                }

                dt = ds.Tables["Flowversion"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Flowversion();
                    m.Id = (int)r["Id"];
                    m.Flow = (int)r["Flow"];
                    m.Version = (int)r["Version"];
                    // The Steps column holds JSON text that JSONHelper turns into the step
                    // collection; a NULL column fails the string cast first, and any parse error
                    // also lands in the catch.
                    m.Steps = JSONHelper.Deserializes<Step>((string)r["Steps"]);
                    m.IsCurrent = (bool)r["IsCurrent"];

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    flowversions.Add(m);
                }

                dt = ds.Tables["Instance"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Instance();
                    m.Id = (int)r["Id"];

                    // These optional ids are assigned only when present; a NULL leaves the
                    // property as the new Instance object set it.
                    if (!DBNull.Value.Equals(r["Car"])) { m.Car = (int)r["Car"]; };
                    if (!DBNull.Value.Equals(r["Bedstand"])) { m.Bedstand = (int)r["Bedstand"]; };
                    if (!DBNull.Value.Equals(r["Vehicletype"])) { m.Vehicletype = (int)r["Vehicletype"]; };

                    m.IsBedstand = (bool)r["IsBedstand"];

                    // PreviousTraceStep and PreviousTraceInfo are likewise left unset when NULL,
                    // while Description, Flow and Flowversion that follow are required.
                    if (!DBNull.Value.Equals(r["PreviousTraceStep"])) { m.PreviousTraceStep = (string)r["PreviousTraceStep"]; };

                    if (!DBNull.Value.Equals(r["PreviousTraceInfo"])) { m.PreviousTraceInfo = (string)r["PreviousTraceInfo"]; };
                    m.Description = (string)r["Description"];
                    m.Flow = (int)r["Flow"];
                    m.Flowversion = (int)r["Flowversion"];

                    if (!DBNull.Value.Equals(r["InboxOrganization"])) { m.InboxOrganization = (int)r["InboxOrganization"]; };
                    if (!DBNull.Value.Equals(r["InboxUser"])) { m.InboxUser = (int)r["InboxUser"]; };
                    // OutboxUsers is kept as the raw string, unlike User.Organizations, which is
                    // split into an array above.
                    if (!DBNull.Value.Equals(r["OutboxUsers"])) { m.OutboxUsers = (string)r["OutboxUsers"]; };

                    m.IsFinished = (bool)r["IsFinished"];
                    m.IsStarted = (bool)r["IsStarted"];
                    m.IsAbort = (bool)r["IsAbort"];
                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    instances.Add(m);
                }

                dt = ds.Tables["Trace"];
                foreach (DataRow r in dt.Rows)
                {
                    var m = new Trace();
                    m.Id = (int)r["Id"];
                    // PreviousTrace is optional; Step right after it is required text.
                    if (!DBNull.Value.Equals(r["PreviousTrace"])) { m.PreviousTrace = (int)r["PreviousTrace"]; };
                    m.Step = (string)r["Step"];

                    if (!DBNull.Value.Equals(r["User"])) { m.User = (int)r["User"]; };
                    if (!DBNull.Value.Equals(r["Car"])) { m.Car = (int)r["Car"]; };
                    if (!DBNull.Value.Equals(r["Bedstand"])) { m.Bedstand = (int)r["Bedstand"]; };
                    if (!DBNull.Value.Equals(r["RunningState"])) { m.RunningState = (string)r["RunningState"]; };
                    if (!DBNull.Value.Equals(r["StepRunningState"])) { m.StepRunningState = (string)r["StepRunningState"]; };
                    if (!DBNull.Value.Equals(r["Vehicletype"])) { m.Vehicletype = (int)r["Vehicletype"]; };

                    m.IsBedstand = (bool)r["IsBedstand"];

                    if (!DBNull.Value.Equals(r["Organization"])) { m.Organization = (int)r["Organization"]; };

                    // YellowDue and RedDue are optional dates, set only when the column holds a
                    // value.
                    if (!DBNull.Value.Equals(r["YellowDue"])) { m.YellowDue = (DateTime)r["YellowDue"]; }
                    if (!DBNull.Value.Equals(r["RedDue"])) { m.RedDue = (DateTime)r["RedDue"]; }

                    // Convert.ToDecimal accepts any numeric column type rather than requiring an
                    // exact decimal box, but still throws on a NULL DueDays.
                    m.DueDays = Convert.ToDecimal(r["DueDays"]);
                    // Percentage, Color, Instance, Info and StartDate are required, while Handler
                    // and EndDate are optional.
                    m.Percentage = (int)r["Percentage"];
                    m.Color = (string)r["Color"];
                    m.Instance = (int)r["Instance"];
                    if (!DBNull.Value.Equals(r["Handler"])) { m.Handler = (int)r["Handler"]; }
                    m.Info = (string)r["Info"];
                    m.IsFinished = (bool)r["IsFinished"];
                    m.IsSkipWeekend = (bool)r["IsSkipWeekend"];
                    m.StartDate = (DateTime)r["StartDate"];
                    if (!DBNull.Value.Equals(r["EndDate"])) { m.EndDate = (DateTime)r["EndDate"]; }

                    m.Creater = (int)r["Creater"];
                    m.CreatedDate = (DateTime)r["CreatedDate"];
                    m.Modifier = (int)r["Modifier"];
                    m.ModifiedDate = (DateTime)r["ModifiedDate"];
                    traces.Add(m);
                }

                // Reached only when every table parsed, so the caller's model switches to the
                // complete set of new lists at once.
                model.Users = users;
                model.Roles = roles;
                model.Organizations = organizations;
                model.Bedstands = bedstands;
                model.Testtypes = testtypes;
                model.Vehicletypes = vehicletypes;
                model.Cars = cars;
                model.Flows = flows;
                model.Flowversions = flowversions;
                model.Instances = instances;
                model.Traces = traces;

                // True means every table was read; any table may still have been empty.
                return true;
            }
            catch (Exception e)
            {
                // Only the message is kept; the stack trace and exception type are discarded, so a
                // missing table, a NULL in a required column and a JSON error all look alike to
                // the caller.
                errMsg = e.Message;
                return false;
            }
        }
    }
}
