/*
 * Holds a language code and a name as two settable strings, with no validation.
 */
namespace BelbeVo.Components.System
{
    public class AppLanguage
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
