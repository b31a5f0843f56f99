/*
 * A plain pair of a bedstand Id and an IsReverse flag, with no logic.
 */
namespace Model
{
    /// <summary>
    /// 台架排序
    /// </summary>
    public class BedstandSort
    {
        public int BedstandId { get; set; }
        public bool IsReverse { get; set; }
    }
}
