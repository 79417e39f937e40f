namespace IntercomLib.Objects.Serialization.Xml
{
    /// <summary>
    /// Base64 lets values that are not text travel inside XML.
    /// </summary>
    public enum PropertyValueEncoding
    {
        NoEncoding = 0,
        Base64 = 1,
        // Primitive text written as CDATA; read like NoEncoding.
        WrapWithCData = 2
    }
}
