/*
 * Tests editing a flow version and the two bulk reads used by clients. A version is changed in
 * place while no work order uses it. Once a work order uses it, the edit turns into a new current
 * version and the old one is locked. `GetStartup` is checked to return every kind of row.
 * `GetChangeset` is checked to return only rows changed after a time token, and to read them the
 * same way `GetStartup` does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using Model;
using Xunit;

namespace Backend.Tests
{
    public class FlowversionSyncTests : StandIn
    {
        /// <summary>
        /// Inserts version 1 of the flow with an empty step list. It returns a model of that row
        /// with one step, so saving the model visibly changes the stored `Steps`.
        /// </summary>
        static Flowversion SeedVersion(int flow)
        {
            int id = Seed("Flowversion", new { Flow = flow, Version = 1, Steps = "[]", IsCurrent = true });
            return new Flowversion { Id = id, Flow = flow, Version = 1, IsCurrent = true, Steps = new List<Step> { new Step { Id = "s1", Name = "送样" } }, Modifier = 2, ModifiedDate = Day };
        }

        [Fact]
        public void Flowversion_ModifyInPlaceWhileUnused()
        {
            Flowversion model = SeedVersion(SeedFlow("版本流程甲", false));
            // No `Instance` refers to this version yet, so it is updated in place and stays
            // current.
            Assert.True(FlowversionService.ModifyFlowversionById(ref model, out string errMsg), errMsg);
            Assert.True(model.IsCurrent);
            Assert.Contains("送样", (string)Value("select Steps from Flowversion where Id = @Id", new { model.Id }));
        }

        [Fact]
        public void Flowversion_UsedOneGetsNewVersion_OldOneRefused()
        {
            int flow = SeedFlow("版本流程乙", false);
            Flowversion model = SeedVersion(flow);
            // This work order refers to the version, which marks the version as used.
            Seed("Instance", new { Description = "", Flow = flow, Flowversion = model.Id });

            Assert.True(FlowversionService.ModifyFlowversionById(ref model, out string errMsg), errMsg);
            // A used version is left as it was. The model comes back as no longer current, and a
            // second row for the same flow now holds version 2 as the current one.
            Assert.False(model.IsCurrent);
            var row = Rows("select Version, IsCurrent from Flowversion where Flow = @flow and Id <> @Id", new { flow, model.Id }).Rows[0];
            Assert.Equal((2, true), ((int)row[0], (bool)row[1]));

            // Saving the old, superseded version again is refused.
            Assert.False(FlowversionService.ModifyFlowversionById(ref model, out errMsg));
            Assert.Equal("当前版本已升级，不能再修改", errMsg);
        }

        [Fact]
        public void Startup_FillsEveryList()
        {
            int flow = SeedFlow("启动流程", false);
            int instance = Seed("Instance", new { Description = "", Flow = flow, Flowversion = SeedVersion(flow).Id });
            // The order of these `Id`s matches the order of the lists below, so `ids[i]` must show
            // up in `lists[i]`. The `Flowversion` entry reads back the highest `Id`, which is the
            // version seeded just above as long as `Id`s grow with each insert.
            int[] ids =
            {
                Seed("User", new { Name = "启动用户", Organizations = "901,902", Role = 1, Phone = "", Password = "" }),
                Seed("Role", new { Name = "启动角色" }),
                Seed("Organization", new { Name = "启动组织", Description = "" }),
                SeedBedstand("启动台架"),
                Seed("Testtype", new { Name = "启动试验", Nickname = "", Organization = 903, Description = "" }),
                Seed("Vehicletype", new { Name = "启动车型", Description = "" }),
                SeedCar("启动车"), flow, (int)Value("select max(Id) from Flowversion"), instance,
                SeedTrace(instance, "启动步骤", Day, null)
            };

            Startup model = new Startup();
            Assert.True(StartupService.GetStartup(ref model, out string errMsg), errMsg);
            var lists = new IEnumerable<int>[]
            {
                model.Users.Select(m => m.Id), model.Roles.Select(m => m.Id), model.Organizations.Select(m => m.Id),
                model.Bedstands.Select(m => m.Id), model.Testtypes.Select(m => m.Id), model.Vehicletypes.Select(m => m.Id),
                model.Cars.Select(m => m.Id), model.Flows.Select(m => m.Id), model.Flowversions.Select(m => m.Id),
                model.Instances.Select(m => m.Id), model.Traces.Select(m => m.Id)
            };
            for (int i = 0; i < ids.Length; i++)
            {
                Assert.Contains(ids[i], lists[i]);
            }
            // The stored text `901,902` comes back split into one string per organization.
            Assert.Equal(new[] { "901", "902" }, model.Users.Single(u => u.Id == ids[0]).Organizations);
        }

        [Fact]
        public void Changeset_OnlyChangesAfterTheToken_ReadAsStartupReadsThem()
        {
            // The token is taken before anything is seeded. Rows seeded with `ModifiedDate` set to
            // `later`, a day after the token, count as changed. `oldCar` is seeded without that
            // date and is expected to be left out.
            DateTime token = DateTime.Now, later = token.AddDays(1);
            int oldCar = SeedCar("旧车");
            // This user has an empty organizations string, while the next user has no
            // `Organizations` or `Role` given at all. The changeset must read both as an empty
            // organization list, just as `GetStartup` does.
            int empty = Seed("User", new { Name = "无组织", Organizations = "", Role = 1, Phone = "", Password = "", ModifiedDate = later });
            int none = Seed("User", new { Name = "空组织", Phone = "", Password = "", ModifiedDate = later });
            int testtype = Seed("Testtype", new { Name = "同步试验", Nickname = "", Organization = 905, Description = "", ModifiedDate = later });
            int deleted = SeedCar("删除车");
            Assert.True(CarService.DeleteCarByIds(deleted.ToString(), out string errMsg), errMsg);

            Changeset changes = new Changeset();
            Assert.True(ChangesetService.GetChangeset(token, ref changes, out errMsg), errMsg);
            Startup startup = new Startup();
            Assert.True(StartupService.GetStartup(ref startup, out errMsg), errMsg);

            Assert.DoesNotContain(changes.Cars, c => c.Id == oldCar);
            // A deleted car appears in `Deleteds` as the model name plus the `Id`s as text, not in
            // `Cars`.
            Assert.Contains(changes.Deleteds, d => d.Model == "Car" && d.TargetIds == deleted.ToString());
            foreach (int user in new[] { empty, none })
            {
                Assert.Empty(changes.Users.Single(u => u.Id == user).Organizations);
                Assert.Equal(startup.Users.Single(u => u.Id == user).Organizations, changes.Users.Single(u => u.Id == user).Organizations);
                Assert.Equal(startup.Users.Single(u => u.Id == user).Role, changes.Users.Single(u => u.Id == user).Role);
            }
            // A user seeded without a role comes back with a null `Role` rather than a default
            // number.
            Assert.Null(changes.Users.Single(u => u.Id == none).Role);
            Assert.Equal(905, changes.Testtypes.Single(t => t.Id == testtype).Organization);
        }
    }
}
