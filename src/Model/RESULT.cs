/*
 * Names for the @OutState codes. NOTIMPACTED and UPDATEFAIL share -1 and NOTIDLE and NOTRETIRE
 * share -100, so such a number maps back to no single name.
 */
namespace Model
{
    /// <summary>
    /// 存储过程@OutState返回的错误码（与CarService所用数值一致）
    /// </summary>
    public enum RESULT
    {
        NOTIMPACTED = -1,
        UPDATEFAIL = -1,
        UPDATEFAIL2 = -2,
        NOTIDLE = -100,
        NOTRETIRE = -100,
        STILLWORKETWORKEVENT = -200
    }
}
