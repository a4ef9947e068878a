/*
 * Settings with a device IP and two sub-objects, sp1 and sp2, each holding socka and sockb
 * strings. The two sub-classes have identical shapes but are separate types.
 */
namespace UICore.Configurations
{
    public class M4ParamsConfig
    {
        public string devip { get; set; }
        public M4ParamsSp1Config sp1 { get; set; }
        public M4ParamsSp2Config sp2 { get; set; }
    }

    public class M4ParamsSp1Config
    {
        public string socka { get; set; }
        public string sockb { get; set; }
    }

    public class M4ParamsSp2Config
    {
        public string socka { get; set; }
        public string sockb { get; set; }
    }
}
