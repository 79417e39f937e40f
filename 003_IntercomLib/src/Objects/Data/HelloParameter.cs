/*
 * Immutable pair of key and value strings, set once through the constructor; neither is checked
 * for null.
 */
namespace IntercomLib.Objects.Data
{
    public class HelloParameter
    {
        public string Key { get; }
        public string Value { get; }

        public HelloParameter(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
