/*
 * Settings with a device IP and one sp1 sub-object holding socka and sockb strings.
 */
namespace UICore.Configurations
{
    public class WIFIParamsConfig
    {
        public string devip { get; set; }
        public WIFIParamsSp1Config sp1 { get; set; }
    }

    public class WIFIParamsSp1Config
    {
        public string socka { get; set; }
        public string sockb { get; set; }
    }
}
