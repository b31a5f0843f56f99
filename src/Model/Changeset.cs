/*
 * Holds one list per model type, the same eleven lists as Startup plus Deleteds for deletion
 * records. No list is created here, so each stays null until a caller sets it.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 增量同步数据
    /// </summary>
    public class Changeset
    {
        public List<User> Users { get; set; }
        public List<Role> Roles { get; set; }
        public List<Organization> Organizations { get; set; }
        public List<Bedstand> Bedstands { get; set; }
        public List<Testtype> Testtypes { get; set; }
        public List<Vehicletype> Vehicletypes { get; set; }
        public List<Car> Cars { get; set; }
        public List<Flow> Flows { get; set; }
        public List<Flowversion> Flowversions { get; set; }
        public List<Instance> Instances { get; set; }
        public List<Trace> Traces { get; set; }
        public List<Deleted> Deleteds { get; set; }
    }
}
