/*
 * Settings holder with a single settable Title string.
 */
namespace UICore.Configurations
{
    public class CustomConfig
    {
        public string Title { get; set; }
    }
}
