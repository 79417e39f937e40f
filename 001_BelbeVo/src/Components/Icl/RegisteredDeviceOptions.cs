/*
 * Plain settings holder. A DefaultSimCardIndex below 1 means there is no default SIM.
 */
namespace BelbeVo.Components.Icl
{
    public class RegisteredDeviceOptions
    {
        public RegisteredDeviceOptions()
        {
        }

        public int ThrottlingDelay { get; set; }
        public int DefaultSimCardIndex { get; set; }
    }
}
