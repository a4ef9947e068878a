namespace Common.Models.Request
{
    /// <summary>Language of the account API's messages.</summary>
    public enum ApiLang
    {
        EN_US,
        CH_ZN
    }

    /// <summary>The platform a login is made for.</summary>
    public enum Platform
    {
        Mp
    }
}
