/*
 * Parses the reply text to an AT command into an immutable result: an OK, an error (+ERR...), a
 * query reply with comma-separated values, or a raw pass-through reply. ParseATResult reads only
 * the first line between the leading CRLF and the next CRLF. It checks that the reply's name
 * matches the command that was sent and that the reply kind is allowed by the caller's flags. Raw
 * always keeps the whole reply text. The Try variants turn every exception into a false return
 * value.
 */
using Common.Exceptions;
using System;
using System.Collections.Generic;

namespace Common.Models.ATCommands
{
	public class ATCommandResult
    {
        /// <summary>
        /// A reply must start with STARTS, and its first line ends at the next SPLITER; both are
        /// CRLF.
        /// </summary>
        const string SPLITER = "\r\n";
        const string STARTS = "\r\n";
        public ATCommandResult(ATCommandResultType type, string errorMessage, string cmdName, string[] queryResults, string raw)
        {
            Type = type;
            ErrorMessage = errorMessage;
            CmdName = cmdName;
            QueryResults = queryResults;
            Raw = raw;
        }

        public ATCommandResultType Type { get; }
        public string ErrorMessage { get; }
        public string CmdName { get; }
        public string[] QueryResults { get; }
        public string Raw { get; }

        /// <summary>
        /// 辨识AT+指令的返回值。
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        /// <param name="expectType"></param>
        /// <returns></returns>
        public static ATCommandResult ParseATResult(string cmd, string result,ATCommandResultType expectType)
        {
            if (String.IsNullOrEmpty(cmd))
                throw new ArgumentNullException(nameof(cmd));
            if (String.IsNullOrEmpty(result))
                throw new ArgumentNullException(nameof(result), "Invalid AT cmd result！No result.");

            var source = result.AsSpan();
            // Rejects a reply that is no longer than the leading CRLF, that does not start with
            // CRLF, or that has no closing CRLF. The search starts at index 3, one character past
            // the leading CRLF.
            if (source.Length <= STARTS.Length || !source.StartsWith(STARTS.AsSpan()) || source.Slice(3).IndexOf(SPLITER.AsSpan()) < 0)
                throw new FenrinixATCommandResultParseException("Invalid AT cmd result！Cannot find 0x0D 0x0A");
            // Strips the leading CRLF and cuts at the next CRLF, so only the first line is parsed.
            // For example, "\r\n+CSQ:20,99\r\n\r\nOK\r\n" gives "+CSQ:20,99".
            source = source.Slice(STARTS.Length);
            source = source.Slice(0, source.IndexOf(SPLITER.AsSpan()));

            ATCommandResult r;
            // Any first line that begins with "ok", in any case, counts as success, with no
            // values.
            if (source.StartsWith("ok".AsSpan(), StringComparison.OrdinalIgnoreCase))
                r = new ATCommandResult(ATCommandResultType.OK, null, "OK", null,result);
            else
            {
                if (source[0] != '+')
                    throw new FenrinixATCommandResultParseException("Invalid AT cmd result！Cannot find '+'.");

                source = source.Slice(1);
                // The name is the text between '+' and the first ':'; an empty name (":" right
                // after '+') is rejected.
                var index = source.IndexOf(':');
                if(index <= 0)
                    throw new FenrinixATCommandResultParseException("Invalid AT cmd result！");
                var expectName = source.Slice(0, index);
                var values = source.Slice(index + 1);

                // An ERR-prefixed name marks a device error; the text after the colon becomes
                // ErrorMessage.
                if (expectName.StartsWith("ERR".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    r = new ATCommandResult(ATCommandResultType.ERR, values.ToString(), expectName.ToString(), null,result);
                else
                {
                    bool cmdEquals = false;
                    var a1 = cmd.AsSpan();
                    // For an "AT+" command, the name is taken after the prefix up to the first '='
                    // or ':'. If neither is present, it runs up to CR or LF, or to the end. It is
                    // compared to the reply name ignoring case. For example, "AT+WIFI=ssid,pwd"
                    // gives "WIFI", which matches a reply of "+wifi:...".
                    if (a1.StartsWith("at+".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        var i = a1.Slice(3).IndexOfAny('=', ':');
                        if(i == -1)
                        {
                            i = a1.Slice(3).IndexOfAny('\r', '\n');
                            if (i == -1)
                                i = a1.Slice(3).Length;
                        }
                        cmdEquals = a1.Slice(3, i).CompareTo(expectName, StringComparison.OrdinalIgnoreCase) == 0;
                    }
                    else
                    {
                        // Other commands must equal the reply name exactly, case-sensitively, up
                        // to their first CR or LF.
                        var i = a1.IndexOfAny('\r', '\n');
                        if (i == -1)
                            i = a1.Length;
                        cmdEquals = a1.Slice(0, i).SequenceEqual(expectName);
                    }
                    if (!cmdEquals)
                        throw new AtResultNotMatchedException(cmd, result);
                    // Splits the values at every comma. end stays 0, so each pass takes the text
                    // before the comma and then drops it along with the comma. For example,
                    // "20,99" gives ["20","99"]. A trailing comma adds an empty last element.
                    var valuesList = new List<string>();
                    var end = 0;
                    while (true)
                    {
                        var j = values.IndexOf(',');
                        if (j < 0)
                            break;
                        valuesList.Add(values.Slice(end, end + j).ToString());
                        values = values.Slice(end + j + 1);
                    };
                    valuesList.Add(values.ToString());
                    r = new ATCommandResult(ATCommandResultType.Query, null, expectName.ToString(), valuesList.ToArray(),result);
                }
            }
            // expectType is tested with HasFlag, so callers can allow several kinds at once. A
            // reply that parses but is of a kind the caller did not allow still throws.
            if (!expectType.HasFlag(r.Type))
                throw new AtResultTypeMatchException(cmd, result, r);
            return r;
        }

        /// <summary>
        /// 辨识AT+指令的返回值。
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        /// <param name="expectType"></param>
        /// <param name="commandResult"></param>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool TryParseATResult(string cmd, string result, ATCommandResultType expectType, out ATCommandResult commandResult, out Exception exception)
        {
            // Every exception is caught, argument checks included, and handed back through the
            // exception out parameter.
            try
            {
                commandResult = ParseATResult(cmd, result, expectType);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                commandResult = null;
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// 辨识AT透传指令的返回值。
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static ATCommandResult ParseATResultToRaw(string cmd, string result)
        {
            if (String.IsNullOrEmpty(cmd))
                throw new ArgumentNullException(nameof(cmd));
            if (String.IsNullOrEmpty(result))
                throw new ArgumentNullException(nameof(result), "Invalid AT cmd result！No result.");

            // The raw command name is the text after the first '+' up to the first '=' (or to the
            // end). For example, "AT+SEND=abc" gives "SEND". With no '+', the whole command
            // without surrounding CR/LF is used. QueryResults always holds one element: the reply
            // with surrounding CR/LF trimmed.
            var cmdSpan = cmd.AsSpan();
            var start = cmdSpan.IndexOf('+') + 1;
            if (start < 1)
                return new ATCommandResult(ATCommandResultType.Raw, null, cmd.Trim('\r', '\n'), new string[] { result.Trim('\r', '\n') }, result);
            var end = cmdSpan.IndexOf('=');
            if (end < 0)
                end = cmdSpan.Length;
            var atCmd = cmdSpan.Slice(start, end - start);
            return new ATCommandResult(ATCommandResultType.Raw, null, atCmd.ToString(), new string[] { result.Trim('\r', '\n') }, result);
        }

        /// <summary>
        /// 辨识AT透传指令的返回值。
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryParseATResultToRaw(string cmd, string result, out ATCommandResult commandResult, out Exception exception)
        {
            // Same exception-to-bool conversion as TryParseATResult, but for raw replies.
            try
            {
                commandResult = ParseATResultToRaw(cmd, result);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                commandResult = null;
                exception = ex;
                return false;
            }
        }
    }
}
