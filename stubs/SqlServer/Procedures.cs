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
    }
}
