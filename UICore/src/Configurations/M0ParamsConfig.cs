/*
 * Settings pairing a device IP string with one sp1 string, both plain settable properties.
 */
namespace UICore.Configurations
{
    public class M0ParamsConfig
    {
        public string devip { get; set; }
        public string sp1 { get; set; }
    }
}
