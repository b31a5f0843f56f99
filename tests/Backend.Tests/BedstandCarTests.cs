/*
 * Tests the bedstand and car services against the database the tests run on: adding and deleting a
 * bedstand, moving a bedstand's sort position up and down, and retiring and restoring bedstands
 * and cars. Each test seeds its own rows through the base class helpers. Each service call returns
 * true or false and gives a message through `errMsg`. The tests check that result and then read
 * the affected rows back with plain SQL through `Value` and `Rows`.
 */
using DAL;
using Model;
using Xunit;

namespace Backend.Tests
{
    public class BedstandCarTests : StandIn
    {
        [Fact]
        public void Bedstand_AddThenDelete()
        {
            Bedstand model = new Bedstand { Name = "新台架", Nickname = "新", Organization = 0, Tag = "", Description = "", Creater = 1, CreatedDate = Day, Modifier = 1, ModifiedDate = Day };
            Assert.True(BedstandService.AddBedstand(ref model, out string errMsg), errMsg);
            // `AddBedstand` fills in the new `Id` through the `ref` model, and it stores that `Id`
            // as the bedstand's `Sort` as well.
            Assert.Equal(model.Id, model.Sort);
            var row = Rows("select Status, RunningState, Sort from Bedstand where Id = @Id", new { model.Id }).Rows[0];
            // A new bedstand starts with status `idle` and running state `待样`. The tuple compares
            // all three columns in one assert.
            Assert.Equal(("idle", "待样", model.Id), ((string)row[0], (string)row[1], (int)row[2]));

            Assert.True(BedstandService.DeleteBedstandByIds(model.Id.ToString(), out errMsg), errMsg);
            Assert.Null(Value("select Id from Bedstand where Id = @Id", new { model.Id }));
        }

        [Fact]
        public void Bedstand_SortUpAndDown_FirstOneUpRefused()
        {
            int upper = SeedBedstand("排序甲"), lower = SeedBedstand("排序乙");
            // Without `IsReverse` the bedstand moves up, and the asserts expect the two `Sort`
            // values to be exchanged. That only holds if each seeded bedstand's `Sort` starts
            // equal to its own `Id`.
            Assert.True(BedstandService.SortBedstand(new BedstandSort { BedstandId = lower }, out string errMsg), errMsg);
            Assert.Equal(upper, Value("select Sort from Bedstand where Id = @lower", new { lower }));
            Assert.Equal(lower, Value("select Sort from Bedstand where Id = @upper", new { upper }));

            // `IsReverse` moves the same bedstand back down, so its `Sort` returns to its own
            // `Id`.
            Assert.True(BedstandService.SortBedstand(new BedstandSort { BedstandId = lower, IsReverse = true }, out errMsg), errMsg);
            Assert.Equal(lower, Value("select Sort from Bedstand where Id = @lower", new { lower }));

            // The bedstand with the smallest `Sort` has no neighbour above it. Moving it up
            // therefore fails with the message about updating the other bedstand.
            int first = (int)Value("select Id from Bedstand where Sort = (select min(Sort) from Bedstand)");
            Assert.False(BedstandService.SortBedstand(new BedstandSort { BedstandId = first }, out errMsg));
            Assert.Equal("更新另一个台架排序号失败", errMsg);
        }

        [Fact]
        public void Bedstand_RetireAndRestore_WithRefusals()
        {
            int bench = SeedBedstand("退役台架");
            BedstandRestore restore = new BedstandRestore { Bedstand = bench, Creater = 2, CreatedDate = Day };
            // Restoring a bedstand that is not retired is refused. The same `restore` object is
            // used again below, once the bedstand has been retired.
            Assert.False(BedstandService.RestoreBedstand(ref restore, out string errMsg));
            Assert.Equal("检测到当前台架不是退役状态，不能执行还原操作", errMsg);

            BedstandRetire retire = new BedstandRetire { Bedstand = bench, Creater = 2, CreatedDate = Day };
            Assert.True(BedstandService.RetireBedstand(ref retire, out errMsg), errMsg);
            Assert.Equal("retired", Value("select Status from Bedstand where Id = @bench", new { bench }));
            Assert.True(BedstandService.RestoreBedstand(ref restore, out errMsg), errMsg);
            Assert.Equal("idle", Value("select Status from Bedstand where Id = @bench", new { bench }));

            // A bedstand seeded as `busy` can't be retired, because only idle ones may be.
            retire.Bedstand = SeedBedstand("忙台架", "busy");
            Assert.False(BedstandService.RetireBedstand(ref retire, out errMsg));
            Assert.Equal("检测到当前台架不是闲置状态，不能执行退役操作", errMsg);

            // The bedstand is idle again at this point, so this refusal comes only from the open
            // work order that points at it. The status check alone does not cover this case.
            Seed("Instance", new { Bedstand = bench, IsBedstand = true, Description = "", Flow = 0, Flowversion = 0 });
            retire.Bedstand = bench;
            Assert.False(BedstandService.RetireBedstand(ref retire, out errMsg));
            Assert.Equal("检测到当前台架有工作单未结束，不能执行退役操作", errMsg);
        }

        [Fact]
        public void Car_RetireAndRestore_WithRefusals()
        {
            int car = SeedCar("退役车");
            CarRestore restore = new CarRestore { Car = car, Creater = 2, CreatedDate = Day };
            Assert.False(CarService.RestoreCar(ref restore, out string errMsg));
            Assert.Equal("检测到当前车辆不是退役状态，不能执行还原操作", errMsg);

            CarRetire retire = new CarRetire { Car = car, Creater = 2, CreatedDate = Day };
            Assert.True(CarService.RetireCar(ref retire, out errMsg), errMsg);
            Assert.Equal("retired", Value("select Status from Car where Id = @car", new { car }));
            Assert.True(CarService.RestoreCar(ref restore, out errMsg), errMsg);
            Assert.Equal("idle", Value("select Status from Car where Id = @car", new { car }));

            retire.Car = SeedCar("忙车", "busy");
            Assert.False(CarService.RetireCar(ref retire, out errMsg));
            Assert.Equal("检测到当前车辆不是闲置状态，不能执行退役操作", errMsg);

            // The car version of the open work order check: an `Instance` row that names the car
            // blocks its retirement, even while the car is idle.
            Seed("Instance", new { Car = car, Description = "", Flow = 0, Flowversion = 0 });
            retire.Car = car;
            Assert.False(CarService.RetireCar(ref retire, out errMsg));
            Assert.Equal("检测到当前车辆有工作单未结束，不能执行退役操作", errMsg);
        }
    }
}
