// Stands in for Microsoft SQL Server: the stored procedures that the DAL calls, carried out in C#
// over the SQLite tables (shared/procedures.md says what each one does).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServer
{
    public static class Procedures
    {
        public delegate int Procedure(Call call);

        public static readonly Dictionary<string, Procedure> ByName = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        static Procedures()
        {
            foreach (string table in new[] { "Car", "Organization", "Testtype", "Vehicletype" })
            {
                ByName["proc_" + table + "Insert"] = call => Insert(call, table);
            }
            foreach (string table in new[] { "Bedstand", "Car", "Console", "Flow", "Organization", "Testtype", "Vehicletype", "Workshop" })
            {
                ByName["proc_" + table + "ByIdUpdate"] = call => UpdateById(call, table);
            }
            ByName["proc_ModelByIdsDelete"] = ModelByIdsDelete;
            ByName["proc_OrganizationByIdDelete"] = OrganizationByIdDelete;
            ByName["proc_BedstandInsert"] = BedstandInsert;
            ByName["proc_BedstandSort"] = BedstandSort;
            foreach (string table in new[] { "Bedstand", "Car" })
            {
                ByName["proc_" + table + "Retire"] = call => Retire(call, table);
                ByName["proc_" + table + "Restore"] = call => Restore(call, table);
            }
            ByName["proc_FlowversionByIdUpdate"] = FlowversionByIdUpdate;
            ByName["proc_StartupSelect"] = call => Select(call, "");
            ByName["proc_ChangesetSelect"] = call => Select(call, " where ModifiedDate > @SyncToken");
            ByName["proc_InstanceInsert"] = InstanceInsert;
            ByName["proc_InstanceSend"] = InstanceSend;
            ByName["proc_ChipSend"] = ChipSend;
            ByName["proc_InstanceAbort"] = InstanceAbort;
            ByName["proc_InstanceUpgrade"] = InstanceUpgrade;
        }

        static readonly string[] Synced = { "User", "Role", "Organization", "Bedstand", "Testtype", "Vehicletype", "Car", "Flow", "Flowversion", "Instance", "Trace" };

        static int Count(Call call, string sql)
        {
            return Convert.ToInt32(call.Scalar(sql));
        }

        /// <summary>Inserts a row with a column for each parameter; returns the new Id.</summary>
        static int Insert(Call call, string table)
        {
            string[] columns = call.Args.Keys.Select(name => name.Substring(1)).ToArray();
            call.Reply.Rows = call.Exec("insert into [" + table + "] (" + string.Join(",", columns.Select(c => "[" + c + "]"))
                + ") values (" + string.Join(",", call.Args.Keys) + ")");
            return call.LastId();
        }

        /// <summary>Sets the column of each parameter but @Id where Id = @Id.</summary>
        static int UpdateById(Call call, string table)
        {
            IEnumerable<string> columns = call.Args.Keys.Where(name => name != "@Id").Select(name => "[" + name.Substring(1) + "] = " + name);
            call.Reply.Rows = call.Exec("update [" + table + "] set " + string.Join(",", columns) + " where Id = @Id");
            return 0;
        }

        /// <summary>
        /// The id list is split with SQLite's json_each function, which SQL Server does not have
        /// (SQL Server offers OPENJSON for this). These statements therefore run only against the
        /// SQLite tables behind this stub.
        /// </summary>
        const string IdsIn = " in (select value from json_each('[' || @ids || ']'))";

        static int ModelByIdsDelete(Call call)
        {
            string table = (string)call["@model"];
            string usedBy;
            switch (table)
            {
                case "Bedstand": usedBy = "select count(*) from Instance where Bedstand" + IdsIn; break;
                case "Car": usedBy = "select count(*) from Instance where Car" + IdsIn; break;
                case "Testtype": usedBy = "select count(*) from Car where Testtype" + IdsIn; break;
                case "Vehicletype": usedBy = "select count(*) from Car where Vehicletype" + IdsIn; break;
                default: return -2;
            }
            return DeleteUnlessUsed(call, usedBy, "delete from [" + table + "] where Id" + IdsIn, "insert into Deleted (Model, TargetIds, CreatedDate) values (@model, @ids, @Now)");
        }

        static int OrganizationByIdDelete(Call call)
        {
            string usedBy = @"select (select count(*) from Bedstand where Organization = @Id)
                + (select count(*) from Car where Owner = @Id)
                + (select count(*) from Testtype where Organization = @Id)
                + (select count(*) from Console where Organization = @Id)
                + (select count(*) from Workshop where Organization = @Id)
                + (select count(*) from [User] where ',' || Organizations || ',' like '%,' || @Id || ',%')";
            return DeleteUnlessUsed(call, usedBy, "delete from Organization where Id = @Id", "insert into Deleted (Model, TargetIds, CreatedDate) values ('Organization', @Id, @Now)");
        }

        /// <summary>Returns 0 when a row is still used; else deletes, logs one Deleted row and returns 1; -1 on an exception.</summary>
        static int DeleteUnlessUsed(Call call, string usedBy, string delete, string log)
        {
            try
            {
                if (Count(call, usedBy) > 0)
                {
                    return 0;
                }
                call.Reply.Rows = call.Exec(delete);
                call.Exec(log);
                return 1;
            }
            catch (Exception)
            {
                throw new Refusal(0, -1);
            }
        }

        static int BedstandInsert(Call call)
        {
            call.Must(@"insert into Bedstand (Name, Nickname, Organization, Tag, Description, Status, RunningState, Creater, CreatedDate, Modifier, ModifiedDate)
                values (@Name, @Nickname, @Organization, @Tag, @Description, 'idle', '待样', @Creater, @CreatedDate, @Modifier, @ModifiedDate)", -1);
            call.Args["@Id"] = call.LastId();
            call.Must("update Bedstand set Sort = Id where Id = @Id", -2);
            return (int)call["@Id"];
        }

        /// <summary>Swaps Sort with the bench of the next smaller Sort (IsReverse: the next larger).</summary>
        static int BedstandSort(Call call)
        {
            call.Args["@Sort"] = call.Scalar("select Sort from Bedstand where Id = @BedstandId");
            if (call["@Sort"] == null)
            {
                throw new Refusal(-1);
            }
            // The neighbour is picked with "limit 1", which is SQLite syntax. SQL Server has no
            // LIMIT clause and uses TOP (1) or OFFSET/FETCH instead.
            ResultSet neighbour = call.Query((bool)call["@IsReverse"]
                ? "select Id, Sort from Bedstand where Sort > @Sort order by Sort limit 1"
                : "select Id, Sort from Bedstand where Sort < @Sort order by Sort desc limit 1");
            if (neighbour.Rows.Count == 0)
            {
                throw new Refusal(-2);
            }
            call.Args["@NeighbourId"] = neighbour.Rows[0][0];
            call.Args["@NeighbourSort"] = neighbour.Rows[0][1];
            call.Must("update Bedstand set Sort = @NeighbourSort, ModifiedDate = @Now where Id = @BedstandId", -1);
            call.Must("update Bedstand set Sort = @Sort, ModifiedDate = @Now where Id = @NeighbourId", -2);
            return (int)call["@BedstandId"];
        }

        static int Retire(Call call, string table)
        {
            call.Args["@Id"] = call["@" + table];
            if (Count(call, "select count(*) from Instance where " + table + " = @Id and IsFinished = 0") > 0)
            {
                throw new Refusal(-200);
            }
            if ((string)call.Scalar("select Status from [" + table + "] where Id = @Id") != "idle")
            {
                throw new Refusal(-100);
            }
            call.Must("update [" + table + "] set Status = 'retired', Modifier = @Creater, ModifiedDate = @CreatedDate where Id = @Id", -1);
            return (int)call["@Id"];
        }

        static int Restore(Call call, string table)
        {
            call.Args["@Id"] = call["@" + table];
            if ((string)call.Scalar("select Status from [" + table + "] where Id = @Id") != "retired")
            {
                throw new Refusal(-100);
            }
            call.Must("update [" + table + "] set Status = 'idle', Modifier = @Creater, ModifiedDate = @CreatedDate where Id = @Id", -1);
            return (int)call["@Id"];
        }

        /// <summary>Updates a version in place while no work order uses it, else adds the next version.</summary>
        static int FlowversionByIdUpdate(Call call)
        {
            if (Count(call, "select count(*) from Flowversion where Id = @Id and IsCurrent = 1") == 0)
            {
                throw new Refusal(-100);
            }
            if (Count(call, "select count(*) from Instance where Flowversion = @Id") == 0)
            {
                call.Must("update Flowversion set Steps = @Steps, Modifier = @Modifier, ModifiedDate = @ModifiedDate where Id = @Id", -4);
                call.Must("update Flow set Modifier = @Modifier, ModifiedDate = @ModifiedDate where Id = @Flow", -5);
                return (int)call["@Id"];
            }
            call.Must(@"insert into Flowversion (Flow, Version, Steps, IsCurrent, Creater, CreatedDate, Modifier, ModifiedDate)
                values (@Flow, @Version + 1, @Steps, 1, @Modifier, @ModifiedDate, @Modifier, @ModifiedDate)", -1);
            int id = call.LastId();
            call.Must("update Flowversion set IsCurrent = 0, Modifier = @Modifier, ModifiedDate = @ModifiedDate where Id = @Id", -2);
            call.Must("update Flow set Modifier = @Modifier, ModifiedDate = @ModifiedDate where Id = @Flow", -3);
            return id;
        }

        /// <summary>One result set per synced table, rows filtered by the condition, then Deleted when filtered.</summary>
        static int Select(Call call, string condition)
        {
            foreach (string table in Synced)
            {
                call.Reply.Sets.Add(call.Query("select * from [" + table + "]" + condition));
            }
            if (condition != "")
            {
                call.Reply.Sets.Add(call.Query("select * from Deleted where CreatedDate > @SyncToken"));
            }
            return 0;
        }
    
        const string Touched = ", Modifier = @Creater, ModifiedDate = @CreatedDate";
        const string Audit = ", @Creater, @CreatedDate, @Creater, @CreatedDate";
        const string NextColumns = ", Organization, [User], YellowDue, RedDue, DueDays, StepRunningState";
        const string NextValues = ", @NextOrganization, @NextUser, @NextYellowDue, @NextRedDue, @NextDueDays, @NextBedstandRunningState";

        static string Status(Call call, string table, object id)
        {
            call.Args["@StatusOf"] = id;
            return (string)call.Scalar("select Status from [" + table + "] where Id = @StatusOf");
        }

        /// <summary>A car flow may not ask for repair; a state other than 待样 needs the bench at 待样.</summary>
        static void CheckRunningState(Call call, object bench, int carFlowCode, int benchCode)
        {
            string asked = (string)call["@NextBedstandRunningState"];
            if (string.IsNullOrEmpty(asked))
            {
                return;
            }
            if (!(bool)call["@IsBedstand"] && asked == "检修")
            {
                throw new Refusal(carFlowCode);
            }
            call.Args["@RunningBench"] = bench;
            if (asked != "待样" && bench != null && (string)call.Scalar("select RunningState from Bedstand where Id = @RunningBench") != "待样")
            {
                throw new Refusal(benchCode);
            }
        }

        /// <summary>Adds a trace of work order @Instance (its car, bench and vehicle type) from @CreatedDate, finished or open.</summary>
        static void AddTrace(Call call, string step, string color, string info, bool finished, int code, string columns = "", string values = "")
        {
            call.Must(@"insert into Trace (Instance, Car, Bedstand, Vehicletype, IsBedstand, PreviousTrace, Step, Color, Info, IsFinished, Percentage, StartDate, EndDate, Creater, CreatedDate, Modifier, ModifiedDate" + columns + @")
                select Id, Car, Bedstand, Vehicletype, IsBedstand, @PreviousTrace, " + step + ", " + color + ", " + info + ", "
                + (finished ? "1, 100, @CreatedDate, @CreatedDate" : "0, 0, @CreatedDate, null") + Audit + values + " from Instance where Id = @Instance", code);
        }

        /// <summary>Sets the car (and the bench, back to 待样) of work order @Instance to the status.</summary>
        static void Release(Call call, string status, int carCode, int benchCode, int runningStateCode)
        {
            call.Args["@Car"] = call.Scalar("select Car from Instance where Id = @Instance");
            call.Args["@Bedstand"] = call.Scalar("select Bedstand from Instance where Id = @Instance");
            call.Args["@Status"] = status;
            if (call["@Car"] != null)
            {
                call.Must("update Car set Status = @Status" + Touched + " where Id = @Car", carCode);
            }
            if (call["@Bedstand"] != null)
            {
                call.Must("update Bedstand set Status = @Status" + Touched + " where Id = @Bedstand", benchCode);
                call.Must("update Bedstand set RunningState = '待样' where Id = @Bedstand", runningStateCode);
            }
        }

        static int InstanceInsert(Call call)
        {
            if ((bool)call["@IsBedstand"] ? Status(call, "Bedstand", call["@Bedstand"]) != "idle" : Status(call, "Car", call["@Car"]) != "idle")
            {
                throw new Refusal((bool)call["@IsBedstand"] ? -200 : -100);
            }
            CheckRunningState(call, call["@Bedstand"], -300, -400);
            call.Must(@"insert into Instance (Flow, Flowversion, Car, Bedstand, Vehicletype, IsBedstand, Description, InboxOrganization, InboxUser, IsStarted, Creater, CreatedDate, Modifier, ModifiedDate)
                values (@Flow, @Flowversion, @Car, @Bedstand, @Vehicletype, @IsBedstand, @Description, @NextOrganization, @NextUser, 1" + Audit + ")", -1);
            call.Args["@Instance"] = call.LastId();
            call.Args["@PreviousTrace"] = null;
            AddTrace(call, "@NextStep", "@NextColor", "''", false, -2, NextColumns, NextValues);
            if (call["@Car"] != null)
            {
                call.Must("update Car set Status = 'busy'" + Touched + " where Id = @Car", -3);
            }
            if (call["@Bedstand"] != null)
            {
                call.Must("update Bedstand set Status = 'busy'" + Touched + " where Id = @Bedstand", -4);
                if (!string.IsNullOrEmpty((string)call["@NextBedstandRunningState"]))
                {
                    call.Must("update Bedstand set RunningState = @NextBedstandRunningState where Id = @Bedstand", -5);
                }
            }
            return (int)call["@Instance"];
        }

        static int InstanceSend(Call call)
        {
            if (Count(call, "select count(*) from Trace where Id = @Trace and IsFinished = 0") == 0)
            {
                throw new Refusal(-100);
            }
            object bench = call["@Bedstand"] ?? call.Scalar("select Bedstand from Instance where Id = @Instance");
            CheckRunningState(call, bench, -400, -500);
            call.Must("update Trace set IsFinished = 1, EndDate = @CreatedDate, Handler = @CurrentHandler, Info = @CurrentInfo, Percentage = 100" + Touched + " where Id = @Trace", -1);
            call.Args["@PreviousTrace"] = call["@Trace"];
            if ((string)call["@NextStepType"] == "end")
            {
                AddTrace(call, "@NextStep", "@NextColor", "''", true, -4);
                call.Must("update Instance set IsFinished = 1, OutboxUsers = @OutboxUsers" + Touched + " where Id = @Instance", -3);
                Release(call, "idle", -5, -6, -6);
                return (int)call["@Instance"];
            }
            call.Must(@"update Instance set Bedstand = coalesce(@Bedstand, Bedstand), Vehicletype = coalesce(@Vehicletype, Vehicletype), Description = @Description,
                InboxOrganization = @NextOrganization, InboxUser = @NextUser, OutboxUsers = @OutboxUsers,
                PreviousTraceStep = (select Step from Trace where Id = @Trace), PreviousTraceInfo = @CurrentInfo" + Touched + " where Id = @Instance", -3);
            AddTrace(call, "@NextStep", "@NextColor", "''", false, -2, NextColumns + ", IsSkipWeekend", NextValues + ", @NextIsSkipWeekend");
            string asked = (string)call["@NextBedstandRunningState"];
            if (!string.IsNullOrEmpty(asked) && bench != null)
            {
                call.Args["@RunningBench"] = bench;
                call.Must("update Bedstand set RunningState = @NextBedstandRunningState" + Touched + " where Id = @RunningBench", asked == "待样" ? -7 : -8);
            }
            return (int)call["@Instance"];
        }

        static int ChipSend(Call call)
        {
            ResultSet chip = call.Query(@"select c.IsFinished, c.Console, c.State, o.Organization, o.OnYellowTimeout, o.OnRedTimeout, o.OnColor, o.OffYellowTimeout, o.OffRedTimeout, o.OffColor
                from Chip c left join Console o on o.Id = c.Console where c.Id = @Chip");
            if (chip.Rows.Count == 0 || (bool)chip.Rows[0][0])
            {
                throw new Refusal(-200);
            }
            object[] row = chip.Rows[0];
            string organizations = (string)call.Scalar("select Organizations from [User] where Id = @Creater") ?? "";
            if (row[3] == null || !organizations.Split(',').Contains(row[3].ToString()))
            {
                throw new Refusal(-100);
            }
            bool on = (string)row[2] != "on";
            DateTime start = (DateTime)call["@CreatedDate"];
            call.Args["@State"] = on ? "on" : "off";
            call.Args["@YellowDue"] = start.AddMinutes((int)row[on ? 4 : 7]);
            call.Args["@RedDue"] = start.AddMinutes((int)row[on ? 5 : 8]);
            call.Args["@Color"] = row[on ? 6 : 9];
            call.Must("update Chip set IsFinished = 1, EndDate = @CreatedDate, Handler = @Creater" + Touched + " where Id = @Chip", -1);
            call.Must(@"insert into Chip (PreviousChip, Instance, Console, Trace, StartDate, YellowDue, RedDue, Color, State, IsFinished, Creater, CreatedDate, Modifier, ModifiedDate)
                select Id, Instance, Console, Trace, @CreatedDate, @YellowDue, @RedDue, @Color, @State, 0" + Audit + " from Chip where Id = @Chip", -2);
            int id = call.LastId();
            call.Must("update Trace set Modifier = @Creater, ModifiedDate = @CreatedDate where Id = (select Trace from Chip where Id = @Chip)", -3);
            call.Must("update Instance set Modifier = @Creater, ModifiedDate = @CreatedDate where Id = (select Instance from Chip where Id = @Chip)", -4);
            return id;
        }

        static int InstanceAbort(Call call)
        {
            if (Count(call, "select count(*) from Instance where Id = @Instance and IsFinished = 0") == 0)
            {
                throw new Refusal(-100);
            }
            call.Must("update Instance set IsFinished = 1, IsAbort = 1, OutboxUsers = @OutboxUsers" + Touched + " where Id = @Instance", -1);
            call.Args["@PreviousTrace"] = call.Scalar("select max(Id) from Trace where Instance = @Instance");
            call.Must("update Trace set IsFinished = 1, EndDate = @CreatedDate" + Touched + " where Instance = @Instance and IsFinished = 0", -2);
            AddTrace(call, "@AbortStep", "@AbortStepColor", "@AbortStepInfo", true, -3);
            Release(call, "idle", -4, -6, -7);
            return (int)call["@Instance"];
        }

        static int InstanceUpgrade(Call call)
        {
            if (Count(call, "select count(*) from Trace where Id = @Trace and IsFinished = 0") == 0)
            {
                throw new Refusal(-100);
            }
            call.Must("update Trace set IsFinished = 1, EndDate = @CreatedDate, Percentage = 100" + Touched + " where Id = @Trace", -1);
            call.Args["@PreviousTrace"] = call["@Trace"];
            AddTrace(call, "@UpgradeStep", "@UpgradeStepColor", "@UpgradeStepInfo", true, -2);
            call.Must("update Instance set IsFinished = 1, OutboxUsers = @OutboxUsers" + Touched + " where Id = @Instance", -3);
            call.Must(@"insert into Instance (Flow, Flowversion, Car, Bedstand, Vehicletype, IsBedstand, Description, InboxOrganization, InboxUser, OutboxUsers, IsStarted, Creater, CreatedDate, Modifier, ModifiedDate)
                values (@Flow, @NewFlowversion, @Car, @Bedstand, @Vehicletype, @IsBedstand, @Description, @NewOrganization, @NewUser, @NewOutboxUsers, 1" + Audit + ")", -4);
            call.Args["@Instance"] = call.LastId();
            call.Args["@PreviousTrace"] = null;
            AddTrace(call, "@RecoveStep", "@RecoveStepColor", "@RecoveStepInfo", true, -5);
            DateTime start = (DateTime)call["@CreatedDate"];
            call.Args["@PreviousTrace"] = call.LastId();
            call.Args["@NewYellowDue"] = call["@NewYellowTimeout"] == null ? null : (object)start.AddMinutes((int)call["@NewYellowTimeout"]);
            call.Args["@NewRedDue"] = call["@NewRedTimeout"] == null ? null : (object)start.AddMinutes((int)call["@NewRedTimeout"]);
            AddTrace(call, "@NewStep", "@NewColor", "''", false, -6, ", Organization, [User], YellowDue, RedDue, StepRunningState",
                ", @NewOrganization, @NewUser, @NewYellowDue, @NewRedDue, @NextBedstandRunningState");
            return (int)call["@Instance"];
        }
    }
}
