/*
 * A step is only a string Id and a Name, with no logic.
 */
namespace Model
{
    /// <summary>
    /// 流程步骤（以JSON保存在Flowversion.Steps中）
    /// </summary>
    public class Step
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
