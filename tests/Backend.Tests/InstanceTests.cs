/*
 * Tests the work order life cycle in `InstanceService`: adding an order for a car or a bedstand,
 * sending it on to the next step or to the end, switching a console chip, aborting, and moving an
 * order to a new flow version. Each test checks the rows that the call writes. It then repeats or
 * alters the call and expects the refusal message. Orders are built from one shared request by
 * `NewOrder` or added in one go by `AddCarOrder`.
 */
using System;
using DAL;
using Model;
using Xunit;

namespace Backend.Tests
{
    public class InstanceTests : StandIn
    {
        /// <summary>
        /// `IsBedstand` is true exactly when a bedstand `Id` is given. The first step `送样` goes to
        /// user 2, with yellow and red due times one and two hours after `Day` and 1.5 due days.
        /// </summary>
        static Newinstance NewOrder(int? car, int? bench)
        {
            return new Newinstance { Flow = 1, Flowversion = 1, Car = car, Bedstand = bench, IsBedstand = bench.HasValue, Description = "", NextStep = "送样", NextOrganization = 1, NextUser = 2, NextYellowDue = Day.AddHours(1), NextRedDue = Day.AddHours(2), NextDueDays = 1.5m, NextColor = "green", Creater = 1, CreatedDate = Day };
        }

        /// <summary>Adds a work order for a new car; returns the order's Id and its open trace's Id.</summary>
        static (int instance, int trace) AddCarOrder(string number)
        {
            // The new car has only this order, and the order has only its first trace so far. That
            // lets both lookups below find their row by a single key.
            Newinstance order = NewOrder(SeedCar(number), null);
            Assert.True(InstanceService.AddInstance(ref order, out string errMsg), errMsg);
            int instance = (int)Value("select Id from Instance where Car = @Car", new { order.Car });
            return (instance, (int)Value("select Id from Trace where Instance = @instance", new { instance }));
        }

        [Fact]
        public void AddInstance_ForCarAndBench_BusyCarRefused()
        {
            int car = SeedCar("工单车"), bench = SeedBedstand("工单台架");
            Newinstance order = NewOrder(car, null);
            Assert.True(InstanceService.AddInstance(ref order, out string errMsg), errMsg);
            // Adding the order marks the car busy and opens a first, unfinished trace. That trace
            // copies the step and the due days from the request.
            Assert.Equal("busy", Value("select Status from Car where Id = @car", new { car }));
            var trace = Rows("select Step, IsFinished, DueDays from Trace where Car = @car", new { car }).Rows[0];
            Assert.Equal(("送样", false, 1.5m), ((string)trace[0], (bool)trace[1], (decimal)trace[2]));

            Newinstance benchOrder = NewOrder(null, bench);
            // For a bedstand order, the running state from the request is written onto the
            // bedstand together with the busy status.
            benchOrder.NextBedstandRunningState = "运行";
            Assert.True(InstanceService.AddInstance(ref benchOrder, out errMsg), errMsg);
            var row = Rows("select Status, RunningState from Bedstand where Id = @bench", new { bench }).Rows[0];
            Assert.Equal(("busy", "运行"), ((string)row[0], (string)row[1]));

            // The first request is sent again, but its car is now busy, so it is refused.
            Assert.False(InstanceService.AddInstance(ref order, out errMsg));
            Assert.Equal("检测到当前车辆不为闲置状态，不能添加工作单", errMsg);
        }

        [Fact]
        public void SendInstance_ToNextStepThenEnd_FinishedStepRefused()
        {
            var (instance, trace) = AddCarOrder("发送车");
            InboxInstance send = new InboxInstance { Instance = instance, Trace = trace, Description = "", OutboxUsers = "2", CurrentInfo = "已送样", CurrentHandler = 2, NextStep = "试验", NextStepType = "normal", NextOrganization = 3, NextUser = 4, NextColor = "green", Creater = 2, CreatedDate = Day.AddHours(1) };
            // Sending closes the current trace, recording `CurrentHandler` and `CurrentInfo`. It
            // opens a trace for `NextStep` that points back through `PreviousTrace`. It also
            // records the next user and the step just left on the order.
            Assert.True(InstanceService.SendInstance(ref send, out string errMsg), errMsg);
            var finished = Rows("select IsFinished, Handler, Info from Trace where Id = @trace", new { trace }).Rows[0];
            Assert.Equal((true, 2, "已送样"), ((bool)finished[0], (int)finished[1], (string)finished[2]));
            int next = (int)Value("select Id from Trace where PreviousTrace = @trace and Step = '试验' and IsFinished = 0", new { trace });
            var order = Rows("select InboxUser, PreviousTraceStep from Instance where Id = @instance", new { instance }).Rows[0];
            Assert.Equal((4, "送样"), ((int)order[0], (string)order[1]));

            // The same request still names the trace that was just finished, so it is refused as
            // already submitted.
            Assert.False(InstanceService.SendInstance(ref send, out errMsg));
            Assert.Equal("当前工作单已被其他人提交，不能重复提交", errMsg);

            // Pointing at the open trace with step type `end` finishes the whole order and sets
            // its car back to idle.
            send.Trace = next;
            send.NextStep = "结束";
            send.NextStepType = "end";
            Assert.True(InstanceService.SendInstance(ref send, out errMsg), errMsg);
            Assert.Equal(true, Value("select IsFinished from Instance where Id = @instance", new { instance }));
            Assert.Equal("idle", Value("select c.Status from Car c join Instance i on i.Car = c.Id where i.Id = @instance", new { instance }));
        }

        [Fact]
        public void SendChip_SwitchesState_UserOutsideOrganizationRefused()
        {
            int organization = Seed("Organization", new { Name = "控制台组织", Description = "" });
            // The console's organization is the second entry in the user's list, so the permission
            // check has to look past the first entry.
            int user = Seed("User", new { Name = "操作员", Organizations = "99," + organization, Role = 1, Phone = "", Password = "" });
            int console = SeedConsole("开关台", organization);
            var (instance, trace) = AddCarOrder("开关车");
            int chip = Seed("Chip", new { Instance = instance, Console = console, Trace = trace, StartDate = Day, Color = "gray", State = "off" });

            ConsoleChip send = new ConsoleChip { Chip = chip, Creater = user, CreatedDate = Day.AddHours(1) };
            Assert.True(InstanceService.SendChip(ref send, out string errMsg), errMsg);
            var next = Rows("select Id, State, Color, YellowDue from Chip where PreviousChip = @chip", new { chip }).Rows[0];
            // The switch writes a new chip linked by `PreviousChip`, turned `on` and `green`. Its
            // yellow due time is ten minutes after the send time: `Day` plus 1 hour gives `Day`
            // plus 1 hour 10 minutes.
            Assert.Equal(("on", "green", Day.AddHours(1).AddMinutes(10)), ((string)next[1], (string)next[2], (DateTime)next[3]));

            // A user who belongs to no organization is refused on the new chip.
            send = new ConsoleChip { Chip = (int)next[0], Creater = Seed("User", new { Name = "外人", Organizations = "", Role = 1, Phone = "", Password = "" }), CreatedDate = Day };
            Assert.False(InstanceService.SendChip(ref send, out errMsg));
            Assert.Equal("您没有权限操作该控制台", errMsg);
        }

        [Fact]
        public void AbortInstance_FinishesAndFreesCar_FinishedOneRefused()
        {
            var (instance, trace) = AddCarOrder("中止车");
            Abortinstance abort = new Abortinstance { Instance = instance, AbortStep = "中止", AbortStepColor = "red", AbortStepInfo = "取消", OutboxUsers = "1", Creater = 1, CreatedDate = Day.AddHours(1) };
            // Aborting finishes the order, flags it as aborted, frees its car and closes its open
            // trace.
            Assert.True(InstanceService.AbortInstance(ref abort, out string errMsg), errMsg);
            var row = Rows("select i.IsFinished, i.IsAbort, c.Status from Instance i join Car c on c.Id = i.Car where i.Id = @instance", new { instance }).Rows[0];
            Assert.Equal((true, true, "idle"), ((bool)row[0], (bool)row[1], (string)row[2]));
            Assert.Equal(true, Value("select IsFinished from Trace where Id = @trace", new { trace }));

            // A second abort on the order that is now finished is refused.
            Assert.False(InstanceService.AbortInstance(ref abort, out errMsg));
            Assert.Equal("检测到当前工作单已结束，不能执行中止操作", errMsg);
        }

        [Fact]
        public void UpgradeInstance_NewOrderWithOpenTrace_FinishedTraceRefused()
        {
            var (instance, trace) = AddCarOrder("升级车");
            UpgradeInstance upgrade = new UpgradeInstance { Instance = instance, Trace = trace, Flow = 1, NewFlowversion = 2, Description = "", UpgradeStep = "升级", UpgradeStepColor = "blue", UpgradeStepInfo = "", RecoveStep = "恢复", RecoveStepColor = "blue", RecoveStepInfo = "", NewStep = "试验", NewOrganization = 3, NewUser = 4, NewYellowTimeout = 30, NewColor = "green", OutboxUsers = "1", NewOutboxUsers = "", Creater = 1, CreatedDate = Day.AddHours(1) };
            // The upgrade creates another order and returns its `Id` in `NewInstance`. That
            // order's open trace goes to `NewUser`. Its yellow due time is `CreatedDate` plus
            // `NewYellowTimeout` minutes: `Day` plus 1 hour and 30 minutes.
            Assert.True(InstanceService.UpgradeInstance(ref upgrade, out string errMsg), errMsg);
            Assert.NotNull(upgrade.NewInstance);
            var open = Rows("select Step, [User], YellowDue from Trace where Instance = @NewInstance and IsFinished = 0", new { upgrade.NewInstance }).Rows[0];
            Assert.Equal(("试验", 4, Day.AddHours(1).AddMinutes(30)), ((string)open[0], (int)open[1], (DateTime)open[2]));
            // The new order runs on `NewFlowversion`, here 2, while the request's `Flow` stays the
            // same.
            Assert.Equal(2, Value("select Flowversion from Instance where Id = @NewInstance", new { upgrade.NewInstance }));

            // The original trace was closed by the upgrade, so repeating it is refused as already
            // submitted.
            Assert.False(InstanceService.UpgradeInstance(ref upgrade, out errMsg));
            Assert.Equal("当前工作单已被其他人提交，不能升级", errMsg);
        }
    }
}
