using DAL;
using Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Inherits the one-time server start, the Seed, Rows and Value helpers, and Day, the fixed
    /// timestamp used for every audit field here.
    /// </summary>
    public class MasterDataTests : StandIn
    {
        [Fact]
        public void Organization_AddModifyCheckRepeatDelete()
        {
            Organization model = new Organization { Name = "组织甲", IsCarOwners = true, Description = "", Creater = 1, CreatedDate = Day, Modifier = 1, ModifiedDate = Day };
            // AddOrganization is expected to fill model.Id, and the read-back query below depends
            // on it.
            Assert.True(OrganizationService.AddOrganization(ref model, out string errMsg), errMsg);
            Assert.Equal("组织甲", Value("select Name from Organization where Id = @Id", new { model.Id }));

            model.Name = "组织乙";
            Assert.True(OrganizationService.ModifyOrganizationById(ref model, out errMsg), errMsg);
            // CheckRepeat is expected to report a clash for a new object with Id 0 and the stored
            // name, but not for the stored record itself, so a record never counts as its own
            // duplicate.
            Assert.True(OrganizationService.CheckRepeat(new Organization { Name = "组织乙" }));
            Assert.False(OrganizationService.CheckRepeat(model));

            Assert.True(OrganizationService.DeleteOrganizationById(model.Id, out errMsg), errMsg);
            // Value returns null only when no row matches, so this shows the row is gone rather
            // than holding a null Id.
            Assert.Null(Value("select Id from Organization where Id = @Id", new { model.Id }));
        }

        [Fact]
        public void Testtype_AddModifyCheckRepeatDelete()
        {
            Testtype model = new Testtype { Name = "排放", Nickname = "P", IsListable = true, Organization = 907, Description = "", Creater = 1, CreatedDate = Day, Modifier = 1, ModifiedDate = Day };
            Assert.True(TesttypeService.AddTesttype(ref model, out string errMsg), errMsg);
            Assert.Equal(907, Value("select Organization from Testtype where Id = @Id", new { model.Id }));

            model.Name = "排放二";
            Assert.True(TesttypeService.ModifyTesttypeById(ref model, out errMsg), errMsg);
            Assert.True(TesttypeService.CheckRepeat(new Testtype { Name = "排放二" }));
            Assert.False(TesttypeService.CheckRepeat(model));

            // The delete takes a comma-separated Id string; a single Id is just its ToString.
            Assert.True(TesttypeService.DeleteTesttypeByIds(model.Id.ToString(), out errMsg), errMsg);
            Assert.Null(Value("select Id from Testtype where Id = @Id", new { model.Id }));
        }

        [Fact]
        public void Vehicletype_AddModifyCheckRepeatDelete()
        {
            Vehicletype model = new Vehicletype { Name = "SUV", IsEnabled = true, Description = "", Creater = 1, CreatedDate = Day, Modifier = 1, ModifiedDate = Day };
            Assert.True(VehicletypeService.AddVehicletype(ref model, out string errMsg), errMsg);
            // A freshly added vehicle type is expected to start with an InstanceCount of zero.
            Assert.Equal(0, Value("select InstanceCount from Vehicletype where Id = @Id", new { model.Id }));

            model.Name = "MPV";
            Assert.True(VehicletypeService.ModifyVehicletypeById(ref model, out errMsg), errMsg);
            Assert.True(VehicletypeService.CheckRepeat(new Vehicletype { Name = "MPV" }));
            Assert.False(VehicletypeService.CheckRepeat(model));

            Assert.True(VehicletypeService.DeleteVehicletypeByIds(model.Id.ToString(), out errMsg), errMsg);
            // Instead of checking the Vehicletype row, the test expects the delete to leave
            // exactly one Deleted record whose TargetIds equals the Id string it was given.
            Assert.Equal(1, Value("select count(*) from Deleted where Model = 'Vehicletype' and TargetIds = @Ids", new { Ids = model.Id.ToString() }));
        }

        [Fact]
        public void Car_AddModifyCheckRepeatDelete()
        {
            Car model = NewCar("沪A-001");
            Assert.True(CarService.AddCar(ref model, out string errMsg), errMsg);
            Assert.Equal("沪A-001", Value("select Number from Car where Id = @Id", new { model.Id }));

            model.Number = "沪A-002";
            Assert.True(CarService.ModifyCarById(ref model, out errMsg), errMsg);
            Assert.True(CarService.CheckRepeat(new Car { Number = "沪A-002" }));
            Assert.False(CarService.CheckRepeat(model));

            Car other = NewCar("沪A-003");
            CarService.AddCar(ref other, out errMsg);
            // Two Ids joined by a comma exercise the multi-Id path, and a count of zero shows both
            // rows went, not just the first.
            Assert.True(CarService.DeleteCarByIds(model.Id + "," + other.Id, out errMsg), errMsg);
            Assert.Equal(0, Value("select count(*) from Car where Id in (@A, @B)", new { A = model.Id, B = other.Id }));
        }

        [Fact]
        public void Bedstand_ModifyAndCheckRepeat()
        {
            // The Id comes from SeedBedstand, so only the modify path runs; Modifier 2 differs
            // from the seeded 1.
            Bedstand model = new Bedstand { Id = SeedBedstand("台架甲"), Name = "台架乙", Nickname = "乙", Organization = 0, Tag = "", Description = "", Modifier = 2, ModifiedDate = Day };
            Assert.True(BedstandService.ModifyBedstandById(ref model, out string errMsg), errMsg);
            Assert.Equal("台架乙", Value("select Name from Bedstand where Id = @Id", new { model.Id }));
            Assert.True(BedstandService.CheckRepeat(new Bedstand { Name = "台架乙" }));
            Assert.False(BedstandService.CheckRepeat(model));
        }

        [Fact]
        public void Console_ModifyAndCheckRepeat()
        {
            // OnRedTimeout changes from the seeded 20 to 9, so reading back 9 shows the timeout
            // columns are written and not only the name.
            Console model = new Console { Id = SeedConsole("控制台甲", 0), Name = "控制台乙", Organization = 0, Description = "", HelpText = "", OnColor = "green", OffColor = "gray", OnYellowTimeout = 5, OnRedTimeout = 9, Modifier = 2, ModifiedDate = Day };
            Assert.True(ConsoleService.ModifyConsoleById(ref model, out string errMsg), errMsg);
            Assert.Equal(9, Value("select OnRedTimeout from Console where Id = @Id", new { model.Id }));
            Assert.True(ConsoleService.CheckRepeat(new Console { Name = "控制台乙" }));
            Assert.False(ConsoleService.CheckRepeat(model));
        }

        [Fact]
        public void Flow_ModifyAndCheckRepeat()
        {
            Flow model = new Flow { Id = SeedFlow("流程甲", false), Name = "流程乙", Type = "car", IsValid = true, IsEnabled = true, Description = "", HelpText = "", HintText = "", Modifier = 2, ModifiedDate = Day };
            Assert.True(FlowService.ModifyFlowById(ref model, out string errMsg), errMsg);
            Assert.Equal("流程乙", Value("select Name from Flow where Id = @Id", new { model.Id }));
            Assert.True(FlowService.CheckRepeat(new Flow { Name = "流程乙" }));
            Assert.False(FlowService.CheckRepeat(model));
        }

        [Fact]
        public void Workshop_ModifyAndCheckRepeat()
        {
            // Audit is false, so Seed adds no Creater or CreatedDate columns and writes only the
            // Modifier pair given here.
            int id = Seed("Workshop", new { Number = "W1", Organization = 0, Description = "", Modifier = 1, ModifiedDate = Day }, false);
            Workshop model = new Workshop { Id = id, Number = "W2", Organization = 909, Description = "", Modifier = 2, ModifiedDate = Day };
            Assert.True(WorkshopService.ModifyWorkshopById(ref model, out string errMsg), errMsg);
            // Organization moves from the seeded 0 to 909, which is the change this read-back
            // checks.
            Assert.Equal(909, Value("select Organization from Workshop where Id = @Id", new { Id = id }));
            Assert.True(WorkshopService.CheckRepeat(new Workshop { Number = "W2" }));
            Assert.False(WorkshopService.CheckRepeat(model));
        }

        [Fact]
        public void Audit_SuccessLeavesEventLogAndFailureErrorLog()
        {
            Car model = NewCar("沪B-001");
            CarService.AddCar(ref model, out string errMsg);
            // A successful add is expected to write an EventLog row tagged AddCar, with the new Id
            // as its TargetIds.
            Assert.Equal("AddCar", Value("select CodeTag from EventLog where TargetIds = @Id and CodeTag = 'AddCar'", new { Id = model.Id.ToString() }));

            // A null Number makes the modify fail. The returned errMsg must then match the
            // ErrorMsg logged under ModifyCarById for this Id.
            model.Number = null;
            Assert.False(CarService.ModifyCarById(ref model, out errMsg));
            Assert.Equal(errMsg, Value("select ErrorMsg from ErrorLog where TargetIds = @Id and CodeTag = 'ModifyCarById'", new { Id = model.Id.ToString() }));
        }

        [Fact]
        public void Delete_RefusedForRelatedData()
        {
            // A car that points at both the test type and, as owner, the organization makes each
            // of them referenced, so both deletes below must be refused.
            int testtype = Seed("Testtype", new { Name = "T-used", Nickname = "", Organization = 0, Description = "" });
            int organization = Seed("Organization", new { Name = "O-used", Description = "" });
            SeedCar("沪C-001", testtype: testtype, owner: organization);

            Assert.False(TesttypeService.DeleteTesttypeByIds(testtype.ToString(), out string errMsg));
            // Both services are expected to return this exact related-data message.
            Assert.Equal("选中记录中有关联数据不能删除！", errMsg);
            Assert.False(OrganizationService.DeleteOrganizationById(organization, out errMsg));
            Assert.Equal("选中记录中有关联数据不能删除！", errMsg);
            // The refused delete must leave the test type row in place.
            Assert.Equal(testtype, Value("select Id from Testtype where Id = @testtype", new { testtype }));
        }

        [Fact]
        public void Modify_MissingIdIsReportedAsDeleted()
        {
            Car model = NewCar("沪D-001");
            // 99999 is taken as an Id no seeded row reaches. The modify finds nothing and must
            // return the deleted-by-another-user message.
            model.Id = 99999;
            Assert.False(CarService.ModifyCarById(ref model, out string errMsg));
            Assert.Equal("该记录已被其他用户删除，不能修改！", errMsg);
        }

        static Car NewCar(string number)
        {
            // Builds an unsaved car with zero for owner, test type and vehicle type and Day for
            // the audit dates. Each caller passes a distinct number, since CheckRepeat and the
            // read-back queries match on Number in the shared database.
            return new Car { Number = number, Description = "", Owner = 0, Testtype = 0, Vehicletype = 0, Status = "idle", Creater = 1, CreatedDate = Day, Modifier = 1, ModifiedDate = Day };
        }
    }
}
