namespace Common.Rpc.Command
{
    /// <summary>
    /// Names of the commands sent through the command service's Invoke.
    /// </summary>
    public enum CommandName
    {
        switch_mode
    }
}
