using System;

namespace UICore.NetATCommands
{
    /// <summary>
    /// Kind of reply to an AT command; All accepts any of them.
    /// </summary>
    [Flags]
    public enum ATCommandResultType
    {
        OK = 1,
        ERR = 1 << 1,
        Query = 1 << 2,
        Raw = 1 << 3,
        All = OK | ERR | Query | Raw
    }
}
