/*
 * Primitive types a property value can take, numbered from zero.
 */
namespace IntercomLib.Objects
{
    public enum PropertyValuePrimitiveType
    {
        String = 0,
        Int = 1,
        Long = 2,
        Double = 3,
        Boolean = 4,
        Date = 5,
        StringArray = 6,
    }
}
