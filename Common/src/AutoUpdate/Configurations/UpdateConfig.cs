namespace Common.AutoUpdate.Configurations
{
    /// <summary>update.json: whether to look for updates (null means yes), and where.</summary>
    public class UpdateConfig
    {
        public bool? Enable { get; set; }
        public string ApiPath { get; set; }
    }
}
