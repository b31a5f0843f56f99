/*
 * Adds an organization, a test type, a vehicle type and a car in that order, each later record
 * taking the Id of an earlier one after its Add call. It then prints what CarService.CheckRepeat
 * says about the car's number, once for an unsaved car and once for the car itself.
 */
using System;
using DAL;
using Model;
using Console = System.Console;

namespace Example
{
    /// <summary>
    /// 示例：添加组织、试验类型、车型和车辆，并检查车辆编号是否重复
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            DateTime now = DateTime.Now;
            string errMsg;

            Organization organization = new Organization { Name = "试验部", IsCarOwners = true, IsBedstandOwners = true, Description = "", Creater = 1, CreatedDate = now, Modifier = 1, ModifiedDate = now };
            // organization goes in by ref, and its Id after this call becomes the test type's
            // Organization and the car's Owner.
            bool ok = OrganizationService.AddOrganization(ref organization, out errMsg);
            Console.WriteLine("AddOrganization: " + ok + ", Id " + organization.Id + ", errMsg '" + errMsg + "'");

            Testtype testtype = new Testtype { Name = "耐久试验", Nickname = "耐久", IsListable = true, Organization = organization.Id, Description = "", Creater = 1, CreatedDate = now, Modifier = 1, ModifiedDate = now };
            ok = TesttypeService.AddTesttype(ref testtype, out errMsg);
            Console.WriteLine("AddTesttype: " + ok + ", Id " + testtype.Id + ", errMsg '" + errMsg + "'");

            Vehicletype vehicletype = new Vehicletype { Name = "轿车", IsEnabled = true, Description = "", Creater = 1, CreatedDate = now, Modifier = 1, ModifiedDate = now };
            ok = VehicletypeService.AddVehicletype(ref vehicletype, out errMsg);
            Console.WriteLine("AddVehicletype: " + ok + ", Id " + vehicletype.Id + ", errMsg '" + errMsg + "'");

            // The number is "C-" plus the time of day, so 14:05:09 gives "C-140509". Runs in
            // different seconds use different numbers.
            Car car = new Car { Number = "C-" + now.ToString("HHmmss"), Description = "", Owner = organization.Id, Testtype = testtype.Id, Vehicletype = vehicletype.Id, Status = "idle", Creater = 1, CreatedDate = now, Modifier = 1, ModifiedDate = now };
            ok = CarService.AddCar(ref car, out errMsg);
            Console.WriteLine("AddCar: " + ok + ", Id " + car.Id + ", errMsg '" + errMsg + "'");

            // Id 0 with the same Number stands for a car not yet stored, while the next call
            // passes the stored car with its own Id.
            Car repeat = new Car { Id = 0, Number = car.Number };
            Console.WriteLine("CheckRepeat (another car, number " + car.Number + "): " + CarService.CheckRepeat(repeat));
            Console.WriteLine("CheckRepeat (the car itself): " + CarService.CheckRepeat(car));
        }
    }
}
