/*
 * Seeds rows straight into the shared database and checks what the read-side services return. The
 * cases are retired cars with search and paging, cars by an Id list, traces by instance, car and
 * bedstand, export rows with joined names and counts, and chips by trace. Expected results are
 * ordered Id lists, so each assertion also fixes the order a service must return. The last test
 * shows that a read whose SQL fails returns null with the error text.
 */
using System;
using System.Linq;
using DAL;
using Xunit;

namespace Backend.Tests
{
    public class ReadTests : StandIn
    {
        /// <summary>
        /// Five consecutive days; the trace periods are laid on them so each query bound below
        /// falls exactly on a start or end.
        /// </summary>
        static readonly DateTime D1 = new DateTime(2031, 1, 1), D2 = new DateTime(2031, 1, 2), D3 = new DateTime(2031, 1, 3), D4 = new DateTime(2031, 1, 4), D5 = new DateTime(2031, 1, 5);

        [Fact]
        public void RetiredCars_BySearchKeyAndPagingDate()
        {
            int testtype = Seed("Testtype", new { Name = "退役检索", Nickname = "", Organization = 0, Description = "" });
            // Both retired cars carry dates far later than any other seeded row, which puts them
            // first in a newest-first list. The idle car is newest of all, yet it must never
            // appear.
            int first = Seed("Car", new { Number = "R-100", Description = "", Owner = 0, Testtype = 0, Vehicletype = 0, Status = "retired", ModifiedDate = new DateTime(2040, 1, 3) });
            int second = Seed("Car", new { Number = "R-200", Description = "", Owner = 0, Testtype = testtype, Vehicletype = 0, Status = "retired", ModifiedDate = new DateTime(2040, 1, 2) });
            Seed("Car", new { Number = "R-300", Description = "", Owner = 0, Testtype = 0, Vehicletype = 0, Status = "idle", ModifiedDate = new DateTime(2040, 1, 4) });

            // The first argument caps the count. With 2, the two retired cars come back newest
            // first and the idle one is skipped.
            Assert.Equal(new[] { first, second }, CarService.GetRetiredCars(2, "", null, out string errMsg).Select(c => c.Id));
            // The search key matches the second car's test type name, not its number.
            Assert.Equal(new[] { second }, CarService.GetRetiredCars(5, "退役检索", null, out errMsg).Select(c => c.Id));
            // Passing the first car's own ModifiedDate as the paging date excludes that car, so
            // the bound is exclusive and only the older second car is left.
            Assert.Equal(second, CarService.GetRetiredCars(1, "", new DateTime(2040, 1, 3), out errMsg).Single().Id);
            Assert.Equal(first, CarService.GetRetiredCars(5, "R-1", new DateTime(2040, 1, 4), out errMsg).Single().Id);
        }

        [Fact]
        public void CarsByIds()
        {
            int first = SeedCar("I-1"), second = SeedCar("I-2");
            SeedCar("I-3");
            // Spaces after the comma in the Id list must be tolerated. Numbers are sorted locally
            // because the service's order is not checked here.
            Assert.Equal(new[] { "I-1", "I-2" }, CarService.GetCarsByIds(first + ", " + second, out string errMsg).Select(c => c.Number).OrderBy(n => n));
        }

        [Fact]
        public void Traces_ByInstanceCarBedstandAndLatestPrevious()
        {
            int car = SeedCar("T-car"), bench = SeedBedstand("T-bench");
            int instance = Seed("Instance", new { Car = car, Bedstand = bench, Description = "", Flow = 0, Flowversion = 0 });
            int t1 = SeedTrace(instance, "s1", D1, D2, car, bench);
            int t2 = SeedTrace(instance, "s2", D3, D4, car, bench);
            // t3 has no end date, so it is seeded as unfinished.
            int t3 = SeedTrace(instance, "s3", D5, null, car, bench);

            // By instance, only finished traces come back, newest first. D3 as the paging date
            // drops t2, whose period starts at D3.
            Assert.Equal(new[] { t2, t1 }, TraceService.GetTraceByInstance(instance, 10, null, out string errMsg).Select(t => t.Id));
            Assert.Equal(new[] { t1 }, TraceService.GetTraceByInstance(instance, 10, D3, out errMsg).Select(t => t.Id));
            // By car, the unfinished t3 is included. The D2 to D4 range keeps only t2: t1 ends on
            // D2 but starts before it, so the range applies to start dates.
            Assert.Equal(new[] { t3, t2, t1 }, TraceService.GetTraceByCar(car, null, null, out errMsg).Select(t => t.Id));
            Assert.Equal(new[] { t2 }, TraceService.GetTraceByCar(car, D2, D4, out errMsg).Select(t => t.Id));
            Assert.Equal(new[] { t3, t2 }, TraceService.GetTraceByCar(car, D3, null, out errMsg).Select(t => t.Id));
            Assert.Equal(new[] { t1 }, TraceService.GetTraceByCar(car, null, D2, out errMsg).Select(t => t.Id));
            // t2 starts on D3 and is kept with D3 as the upper bound, so the upper end of the
            // start-date range is inclusive too.
            Assert.Equal(new[] { t2, t1 }, TraceService.GetTraceByBedstand(bench, D1, D3, out errMsg).Select(t => t.Id));

            // Other tests' traces share the table, so results are narrowed to this instance. The
            // count argument caps the list, and the unfinished t3 never appears.
            Assert.Equal(new[] { t2 }, TraceService.GetTopPreviousTrace(1, out errMsg).Where(t => t.Instance == instance).Select(t => t.Id));
            Assert.Equal(new[] { t2, t1 }, TraceService.GetTopPreviousTrace(2, out errMsg).Where(t => t.Instance == instance).Select(t => t.Id));
        }

        [Fact]
        public void TracesForExport_ByBedstandAndCar_WithCount()
        {
            int organization = Seed("Organization", new { Name = "导出组织", Description = "" });
            int user = Seed("User", new { Name = "导出人", Role = 1, Phone = "", Password = "" });
            int vehicletype = Seed("Vehicletype", new { Name = "导出车型", Description = "" });
            int car = SeedCar("E-car"), bench = SeedBedstand("E-bench");
            int instance = Seed("Instance", new { Car = car, Bedstand = bench, Description = "", Flow = 0, Flowversion = 0 });
            int t1 = SeedTrace(instance, "e1", D1, D2, car, bench, organization, user);
            // SeedTrace has no vehicle type parameter, so the type is set afterwards to give the
            // export join a name to return.
            Rows("update Trace set Vehicletype = @vehicletype where Id = @t1", new { vehicletype, t1 });
            int t2 = SeedTrace(instance, "e2", D3, null, car, bench);

            var byBench = TraceService.GetTracesForExport(null, bench, true, 0, null, null, out string errMsg);
            // Export rows run oldest first and include the unfinished t2.
            Assert.Equal(new[] { t1, t2 }, byBench.Select(t => t.Id));
            Assert.Equal(("导出组织", "导出人", "导出车型"), (byBench[0].OrganizationName, byBench[0].HandlerName, byBench[0].VehicletypeName));

            // With t1 as the fourth argument, Single shows that t1 itself is left out, so t2 alone
            // supplies the bedstand name.
            var byCar = TraceService.GetTracesForExport(5, car, false, t1, D1, D4, out errMsg);
            Assert.Equal("E-bench", byCar.Single().BedstandName);
            Assert.Equal(2, TraceService.GetTracesCountForExport(car, false, D1, null, out errMsg));
        }

        [Fact]
        public void ChipsByTrace()
        {
            int instance = Seed("Instance", new { Description = "", Flow = 0, Flowversion = 0 });
            int trace = SeedTrace(instance, "c1", D1, null);
            int on = Seed("Chip", new { Instance = instance, Console = 1, Trace = trace, StartDate = D1, EndDate = D2, Color = "green", State = "on", IsFinished = true });
            // The off chip follows the on chip through PreviousChip and leaves IsFinished unset,
            // which is expected to read back as false.
            int off = Seed("Chip", new { PreviousChip = on, Instance = instance, Console = 1, Trace = trace, StartDate = D2, Color = "gray", State = "off" });

            var chips = ChipService.GetChipsByTrace(trace, out string errMsg);
            // Chips are sorted by Id locally, so the service's own order is not checked.
            Assert.Equal(new[] { (on, "on", true), (off, "off", false) }, chips.Select(c => (c.Id, c.State, c.IsFinished)).OrderBy(c => c.Id));
        }

        [Fact]
        public void Read_WhoseSqlFails_ReturnsNullWithErrMsg()
        {
            // Renaming the Chip table makes the service's SQL fail. The finally block renames it
            // back because every test shares this database.
            Rows("alter table Chip rename to ChipAside");
            try
            {
                Assert.Null(ChipService.GetChipsByTrace(1, out string errMsg));
                Assert.Contains("Chip", errMsg);
            }
            finally
            {
                Rows("alter table ChipAside rename to Chip");
            }
        }
    }
}
