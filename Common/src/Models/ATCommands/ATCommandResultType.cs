/*
 * Kinds of result that an AT command answer can be read as.
 */
namespace Common.Models.ATCommands
{
    public enum ATCommandResultType
    {
        OK,
        ERR,
        Query,
        Raw,
        All
    }
}
