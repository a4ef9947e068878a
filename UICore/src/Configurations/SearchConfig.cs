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
        /// <summary>
        /// Where the search probes and the network-protocol commands go; unset, the limited
        /// broadcast 255.255.255.255.
        /// </summary>
        public string BroadcastIP { get; set; }
    }
}
