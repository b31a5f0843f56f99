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
            try
            {
                if (Convert.ToInt32(call.Scalar(usedBy)) > 0)
                {
                    return 0;
                }
                call.Reply.Rows = call.Exec("delete from [" + table + "] where Id" + IdsIn);
                call.Exec("insert into Deleted (Model, TargetIds, CreatedDate) values (@model, @ids, @Now)");
                return 1;
            }
            catch (Exception)
            {
                throw new Refusal(0, -1);
            }
        }

        static int OrganizationByIdDelete(Call call)
        {
            string usedBy = @"select (select count(*) from Bedstand where Organization = @Id)
                + (select count(*) from Car where Owner = @Id)
                + (select count(*) from Testtype where Organization = @Id)
                + (select count(*) from Console where Organization = @Id)
                + (select count(*) from Workshop where Organization = @Id)
                + (select count(*) from [User] where ',' || Organizations || ',' like '%,' || @Id || ',%')";
            try
            {
                if (Convert.ToInt32(call.Scalar(usedBy)) > 0)
                {
                    return 0;
                }
                call.Reply.Rows = call.Exec("delete from Organization where Id = @Id");
                call.Exec("insert into Deleted (Model, TargetIds, CreatedDate) values ('Organization', @Id, @Now)");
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
            ResultSet neighbour = call.Query((bool)call["@IsReverse"]
                ? "select Id, Sort from Bedstand where Sort > @Sort order by Sort limit 1"
                : "select Id, Sort from Bedstand where Sort < @Sort order by Sort desc limit 1");
            if (call["@Sort"] == null)
            {
                throw new Refusal(-1);
            }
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
    }
}
