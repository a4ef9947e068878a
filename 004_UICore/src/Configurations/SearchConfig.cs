namespace UICore.Configurations
{
    /// <summary>
    /// LocalPort defaults to 0 when the key is missing.
    /// </summary>
    public class SearchConfig
    {
        public string M0Netsearch { get; set; }
        public string M0search { get; set; }
        public string M4search { get; set; }
        public string WIFIsearch { get; set; }
        public int LocalPort { get; set; }
    }
}
