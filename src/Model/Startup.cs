/*
 * Holds one list per model type for a full load: the same eleven lists as Changeset without
 * Deleteds. Each list is null until a caller sets it.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 启动时加载的全部数据
    /// </summary>
    public class Startup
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
    }
}
