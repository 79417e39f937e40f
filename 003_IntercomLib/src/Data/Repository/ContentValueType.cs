/*
 * Tags which kind of value a repository content value holds, with nullable variants.
 */
namespace IntercomLib.Data.Repository
{
    public enum ContentValueType
    {
        String = 0,
        Int = 1,
        IntNullable = 2,
        UInt = 3,
        Long = 4,
        LongNullable = 5,
        Boolean = 6,
        DateTime = 7,
        DateTimeNullable = 8,
        ByteArray = 9,
    }
}
