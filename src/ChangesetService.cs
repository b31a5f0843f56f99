/*
 * Runs one stored procedure with the client's sync token, then turns each of the twelve named
 * tables it returns into a typed list, in a fixed order from users down to deletions. Each loop
 * reads its own table by name, so the comma-separated name string passed to DBHelper must list
 * every table the loops look up, spelled the same way. Nullable columns are handled in one of two
 * ways: some become empty strings, while others are skipped and keep whatever default the freshly
 * constructed model object has. The lists are copied onto the caller's changeset only after every
 * table has been read, so a failure partway through never leaves the model partly filled. Any
 * exception, whether from the query, a cast or JSON parsing, becomes a false return with its
 * message.
 */
namespace DAL
{
    using Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Utility;

    /// <summary>
    /// Holds no fields, so calls share no state beyond what DBHelper itself keeps.
    /// </summary>
    public static class ChangesetService {
        /// <summary>
        /// Returns true with model filled, or false with errMsg set to the exception message.
        /// errMsg is always reset to an empty string first, so it is empty on success. The model is
        /// passed by ref, but only its properties are set and the reference itself is never
        /// replaced. If the caller passes null, the first property assignment throws, which is
        /// caught and reported as a failure like any other.
        /// </summary>
        public static bool GetChangeset(DateTime syncToken, ref Changeset model, out string errMsg) {
            errMsg = "";
            try {
                // The token is the only input. Which rows count as changed since that point is
                // decided entirely inside proc_ChangesetSelect.
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@SyncToken", syncToken) };
                // A missing table name makes its ds.Tables lookup below return null. The Rows
                // access then throws, and the whole call fails.
                var ds = DBHelper.ExecuteGetDataSet(CommandType.StoredProcedure, "proc_ChangesetSelect", "User,Role,Organization,Bedstand,Testtype,Vehicletype,Car,Flow,Flowversion,Instance,Trace,Deleted", parameters);

                var Users = new List<User>();
                // Only Organizations, Role, Email and Signature are checked for DBNull. Every other
                // column is cast directly, so a null in any of them throws InvalidCastException and
                // fails the entire changeset, not just this user.
                foreach (DataRow dr in ds.Tables["User"].Rows) {
                    User user = new User();
                    user.Id = (int)dr["Id"];
                    user.Name = (string)dr["Name"];
                    var organizationsText = DBNull.Value.Equals(dr["Organizations"]) ? "" : (string)dr["Organizations"];
                    // The organization list is stored as one comma-separated string and split with
                    // no trimming or filtering. For example "3,7,12" gives ["3","7","12"], while
                    // "3, 7" gives ["3"," 7"]. A NULL or empty column gives an empty array, as in
                    // StartupService.
                    user.Organizations = organizationsText != "" ? organizationsText.Split(new Char[] { ',' }) : new string[0];
                    user.Role = DBNull.Value.Equals(dr["Role"]) ? null : (int?)dr["Role"];
                    user.Phone = (string)dr["Phone"];
                    user.Email = DBNull.Value.Equals(dr["Email"]) ? "" : (string)dr["Email"];
                    user.Password = (string)dr["Password"];
                    user.Signature = DBNull.Value.Equals(dr["Signature"]) ? "" : (string)dr["Signature"];
                    user.IsDeveloper = (bool)dr["IsDeveloper"];
                    user.Creater = (int)dr["Creater"];
                    user.CreatedDate = (DateTime)dr["CreatedDate"];
                    user.Modifier = (int)dr["Modifier"];
                    user.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Users.Add(user);
                }
                var Roles = new List<Role>();
                foreach (DataRow dr in ds.Tables["Role"].Rows) {
                    Role role = new Role();
                    role.Id = (int)dr["Id"];
                    role.Name = (string)dr["Name"];
                    // Power and Description may be null in the database and are normalized to
                    // empty strings, so consumers never see null for these two fields.
                    role.Power = DBNull.Value.Equals(dr["Power"]) ? "" : (string)dr["Power"];
                    role.Description = DBNull.Value.Equals(dr["Description"]) ? "" : (string)dr["Description"];
                    role.Creater = (int)dr["Creater"];
                    role.CreatedDate = (DateTime)dr["CreatedDate"];
                    role.Modifier = (int)dr["Modifier"];
                    role.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Roles.Add(role);
                }
                var Organizations = new List<Organization>();
                // Unlike Role, Description is cast directly here. A null Description on an
                // organization row therefore throws and fails the whole call.
                foreach (DataRow dr in ds.Tables["Organization"].Rows) {
                    Organization organization = new Organization();
                    organization.Id = (int)dr["Id"];
                    organization.Name = (string)dr["Name"];
                    organization.IsCarOwners = (bool)dr["IsCarOwners"];
                    organization.IsBedstandOwners = (bool)dr["IsBedstandOwners"];
                    organization.Description = (string)dr["Description"];
                    organization.Creater = (int)dr["Creater"];
                    organization.CreatedDate = (DateTime)dr["CreatedDate"];
                    organization.Modifier = (int)dr["Modifier"];
                    organization.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Organizations.Add(organization);
                }
                var Bedstands = new List<Bedstand>();
                // All seventeen columns are read without null checks, including the four counters
                // and totals. Each must be a non-null int or string in every returned row.
                foreach (DataRow dr in ds.Tables["Bedstand"].Rows) {
                    Bedstand bedstand = new Bedstand();
                    bedstand.Id = (int)dr["Id"];
                    bedstand.Name = (string)dr["Name"];
                    bedstand.Nickname = (string)dr["Nickname"];
                    bedstand.Organization = (int)dr["Organization"];
                    bedstand.Status = (string)dr["Status"];
                    bedstand.RunningState = (string)dr["RunningState"];
                    bedstand.Tag = (string)dr["Tag"];
                    bedstand.Sort = (int)dr["Sort"];
                    bedstand.RunningCount = (int)dr["RunningCount"];
                    bedstand.RepairingCount = (int)dr["RepairingCount"];
                    bedstand.RunningTotal = (int)dr["RunningTotal"];
                    bedstand.RepairingTotal = (int)dr["RepairingTotal"];
                    bedstand.Description = (string)dr["Description"];
                    bedstand.Creater = (int)dr["Creater"];
                    bedstand.CreatedDate = (DateTime)dr["CreatedDate"];
                    bedstand.Modifier = (int)dr["Modifier"];
                    bedstand.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Bedstands.Add(bedstand);
                }
                var Testtypes = new List<Testtype>();
                // IsListable and the other flags are read as bool, so the column must be a bit
                // type. An integer column would fail the cast.
                foreach (DataRow dr in ds.Tables["Testtype"].Rows) {
                    Testtype testtype = new Testtype();
                    testtype.Id = (int)dr["Id"];
                    testtype.Name = (string)dr["Name"];
                    testtype.Nickname = (string)dr["Nickname"];
                    testtype.IsListable = (bool)dr["IsListable"];
                    testtype.Organization = (int)dr["Organization"];
                    testtype.Description = (string)dr["Description"];
                    testtype.Creater = (int)dr["Creater"];
                    testtype.CreatedDate = (DateTime)dr["CreatedDate"];
                    testtype.Modifier = (int)dr["Modifier"];
                    testtype.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Testtypes.Add(testtype);
                }
                var Vehicletypes = new List<Vehicletype>();
                // InstanceCount and RunningTotal are copied as stored. They are not recomputed
                // from the Instance rows loaded below.
                foreach (DataRow dr in ds.Tables["Vehicletype"].Rows) {
                    Vehicletype vehicletype = new Vehicletype();
                    vehicletype.Id = (int)dr["Id"];
                    vehicletype.Name = (string)dr["Name"];
                    vehicletype.IsEnabled = (bool)dr["IsEnabled"];
                    vehicletype.InstanceCount = (int)dr["InstanceCount"];
                    vehicletype.RunningTotal = (int)dr["RunningTotal"];
                    vehicletype.Description = (string)dr["Description"];
                    vehicletype.Creater = (int)dr["Creater"];
                    vehicletype.CreatedDate = (DateTime)dr["CreatedDate"];
                    vehicletype.Modifier = (int)dr["Modifier"];
                    vehicletype.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Vehicletypes.Add(vehicletype);
                }
                var Cars = new List<Car>();
                // Owner, Testtype and Vehicletype are plain int identifiers, cast directly. The
                // referenced rows appear in this package only if they also changed since the
                // token.
                foreach (DataRow dr in ds.Tables["Car"].Rows) {
                    Car car = new Car();
                    car.Id = (int)dr["Id"];
                    car.Number = (string)dr["Number"];
                    car.Description = (string)dr["Description"];
                    car.Owner = (int)dr["Owner"];
                    car.Testtype = (int)dr["Testtype"];
                    car.Vehicletype = (int)dr["Vehicletype"];
                    car.Status = (string)dr["Status"];
                    car.Creater = (int)dr["Creater"];
                    car.CreatedDate = (DateTime)dr["CreatedDate"];
                    car.Modifier = (int)dr["Modifier"];
                    car.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Cars.Add(car);
                }
                var Flows = new List<Flow>();
                // HelpText, HintText and Description are all required non-null strings. A null in
                // any one throws.
                foreach (DataRow dr in ds.Tables["Flow"].Rows) {
                    Flow flow = new Flow();
                    flow.Id = (int)dr["Id"];
                    flow.Name = (string)dr["Name"];
                    flow.Type = (string)dr["Type"];
                    flow.IsBedstand = (bool)dr["IsBedstand"];
                    flow.IsEnabled = (bool)dr["IsEnabled"];
                    flow.IsValid = (bool)dr["IsValid"];
                    flow.HelpText = (string)dr["HelpText"];
                    flow.HintText = (string)dr["HintText"];
                    flow.Description = (string)dr["Description"];
                    flow.Creater = (int)dr["Creater"];
                    flow.CreatedDate = (DateTime)dr["CreatedDate"];
                    flow.Modifier = (int)dr["Modifier"];
                    flow.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Flows.Add(flow);
                }
                var Flowversions = new List<Flowversion>();
                // Each version's steps are stored as a JSON text column and rebuilt into Step
                // objects here.
                foreach (DataRow dr in ds.Tables["Flowversion"].Rows) {
                    Flowversion flowversion = new Flowversion();
                    flowversion.Id = (int)dr["Id"];
                    flowversion.Flow = (int)dr["Flow"];
                    flowversion.Version = (int)dr["Version"];
                    // A null Steps column fails the string cast. If JSONHelper throws on malformed
                    // text, the whole changeset fails too, since nothing inside the loop catches
                    // it.
                    flowversion.Steps = JSONHelper.Deserializes<Step>((string)dr["Steps"]);
                    flowversion.IsCurrent = (bool)dr["IsCurrent"];
                    flowversion.Creater = (int)dr["Creater"];
                    flowversion.CreatedDate = (DateTime)dr["CreatedDate"];
                    flowversion.Modifier = (int)dr["Modifier"];
                    flowversion.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Flowversions.Add(flowversion);
                }
                var Instances = new List<Instance>();
                // Eight columns here are optional. Each is assigned only when it is not DBNull, so
                // a skipped property keeps the default from new Instance(). Consumers must treat
                // that default as absent rather than as a real id or text.
                foreach (DataRow dr in ds.Tables["Instance"].Rows) {
                    Instance instance = new Instance();
                    instance.Id = (int)dr["Id"];
                    if (!DBNull.Value.Equals(dr["Car"])) {
                        instance.Car = (int)dr["Car"];
                    }
                    if (!DBNull.Value.Equals(dr["Bedstand"])) {
                        instance.Bedstand = (int)dr["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(dr["Vehicletype"])) {
                        instance.Vehicletype = (int)dr["Vehicletype"];
                    }
                    // IsBedstand, the three state flags, Flow and Flowversion are always present
                    // and are cast directly.
                    instance.IsBedstand = (bool)dr["IsBedstand"];
                    if (!DBNull.Value.Equals(dr["PreviousTraceStep"])) {
                        instance.PreviousTraceStep = (string)dr["PreviousTraceStep"];
                    }
                    if (!DBNull.Value.Equals(dr["PreviousTraceInfo"])) {
                        instance.PreviousTraceInfo = (string)dr["PreviousTraceInfo"];
                    }
                    instance.Description = (string)dr["Description"];
                    instance.Flow = (int)dr["Flow"];
                    instance.Flowversion = (int)dr["Flowversion"];
                    if (!DBNull.Value.Equals(dr["InboxOrganization"])) {
                        instance.InboxOrganization = (int)dr["InboxOrganization"];
                    }
                    if (!DBNull.Value.Equals(dr["InboxUser"])) {
                        instance.InboxUser = (int)dr["InboxUser"];
                    }
                    if (!DBNull.Value.Equals(dr["OutboxUsers"])) {
                        // OutboxUsers stays a raw string here. Unlike User.Organizations, it is
                        // not split.
                        instance.OutboxUsers = (string)dr["OutboxUsers"];
                    }
                    instance.IsFinished = (bool)dr["IsFinished"];
                    instance.IsStarted = (bool)dr["IsStarted"];
                    instance.IsAbort = (bool)dr["IsAbort"];
                    instance.Creater = (int)dr["Creater"];
                    instance.CreatedDate = (DateTime)dr["CreatedDate"];
                    instance.Modifier = (int)dr["Modifier"];
                    instance.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Instances.Add(instance);
                }
                var Traces = new List<Trace>();
                // Follows the same rule as instances. Optional references, running states and due
                // dates are assigned only when present, while Step, IsBedstand, Instance, Info and
                // the flags are required.
                foreach (DataRow dr in ds.Tables["Trace"].Rows) {
                    Trace trace = new Trace();
                    trace.Id = (int)dr["Id"];
                    // PreviousTrace links this trace to an earlier one. A DBNull value leaves it
                    // at its default, which is how a row with no predecessor comes through.
                    if (!DBNull.Value.Equals(dr["PreviousTrace"])) {
                        trace.PreviousTrace = (int)dr["PreviousTrace"];
                    }
                    trace.Step = (string)dr["Step"];
                    if (!DBNull.Value.Equals(dr["User"])) {
                        trace.User = (int)dr["User"];
                    }
                    if (!DBNull.Value.Equals(dr["Car"])) {
                        trace.Car = (int)dr["Car"];
                    }
                    if (!DBNull.Value.Equals(dr["Bedstand"])) {
                        trace.Bedstand = (int)dr["Bedstand"];
                    }
                    if (!DBNull.Value.Equals(dr["RunningState"])) {
                        trace.RunningState = (string)dr["RunningState"];
                    }
                    if (!DBNull.Value.Equals(dr["StepRunningState"])) {
                        trace.StepRunningState = (string)dr["StepRunningState"];
                    }
                    if (!DBNull.Value.Equals(dr["Vehicletype"])) {
                        trace.Vehicletype = (int)dr["Vehicletype"];
                    }
                    trace.IsBedstand = (bool)dr["IsBedstand"];
                    if (!DBNull.Value.Equals(dr["Organization"])) {
                        trace.Organization = (int)dr["Organization"];
                    }
                    if (!DBNull.Value.Equals(dr["YellowDue"])) {
                        trace.YellowDue = (DateTime)dr["YellowDue"];
                    }
                    if (!DBNull.Value.Equals(dr["RedDue"])) {
                        trace.RedDue = (DateTime)dr["RedDue"];
                    }
                    // Convert.ToDecimal accepts any numeric column type, such as int, float or
                    // decimal, unlike the direct casts elsewhere. A DBNull here still throws
                    // InvalidCastException.
                    trace.DueDays = Convert.ToDecimal(dr["DueDays"]);
                    // Percentage and Color are required and copied as stored. No due-date
                    // arithmetic happens in this method.
                    trace.Percentage = (int)dr["Percentage"];
                    trace.Color = (string)dr["Color"];
                    trace.Instance = (int)dr["Instance"];
                    if (!DBNull.Value.Equals(dr["Handler"])) {
                        trace.Handler = (int)dr["Handler"];
                    }
                    trace.Info = (string)dr["Info"];
                    trace.IsFinished = (bool)dr["IsFinished"];
                    trace.IsSkipWeekend = (bool)dr["IsSkipWeekend"];
                    // StartDate is required, while EndDate is optional and stays at its default
                    // when the column is null.
                    trace.StartDate = (DateTime)dr["StartDate"];
                    if (!DBNull.Value.Equals(dr["EndDate"])) {
                        trace.EndDate = (DateTime)dr["EndDate"];
                    }
                    trace.Creater = (int)dr["Creater"];
                    trace.CreatedDate = (DateTime)dr["CreatedDate"];
                    trace.Modifier = (int)dr["Modifier"];
                    trace.ModifiedDate = (DateTime)dr["ModifiedDate"];
                    Traces.Add(trace);
                }
                var Deleteds = new List<Deleted>();
                // Deletion records keep Model and TargetIds as raw strings, with no splitting or
                // parsing. Acting on them is left to whatever consumes the changeset.
                foreach (DataRow dr in ds.Tables["Deleted"].Rows) {
                    Deleted deleted = new Deleted();
                    deleted.Id = (int)dr["Id"];
                    deleted.Model = (string)dr["Model"];
                    deleted.TargetIds = (string)dr["TargetIds"];
                    deleted.CreatedDate = (DateTime)dr["CreatedDate"];
                    Deleteds.Add(deleted);
                }

                // Assigned only after all twelve tables have been read. Any earlier throw skips
                // this block, so the caller's model keeps its previous contents.
                model.Users = Users;
                model.Roles = Roles;
                model.Organizations = Organizations;
                model.Bedstands = Bedstands;
                model.Testtypes = Testtypes;
                model.Vehicletypes = Vehicletypes;
                model.Cars = Cars;
                model.Flows = Flows;
                model.Flowversions = Flowversions;
                model.Instances = Instances;
                model.Traces = Traces;
                model.Deleteds = Deleteds;
                // Success is reported even when every table was empty, which yields a changeset of
                // twelve empty lists.
                return true;
            } catch (Exception ex) {
                // Only the message is kept. The exception type, stack trace and inner exception
                // are dropped, and the caller sees false.
                errMsg = ex.Message;
                return false;
            }
        }
    }
}
