using Common.Exceptions;
using Common.Models.APIResult;
using System.Linq;

namespace Common.Utils.Extensions
{
    public static class MqttA_ATResultExtension
    {
        /// <summary>
        /// The reply of the given command; throws when no reply answers it.
        /// </summary>
        public static string MatchResultString(this MqttA_ATResult[] results, string cmd, string notFoundMessage)
        {
            var found = results?.FirstOrDefault(r => r.C != null && r.C.Trim('\r', '\n') == cmd.Trim('\r', '\n'));
            if (found == null)
            {
                throw new FenrinixATCommandResultNotFoundException(notFoundMessage);
            }
            return found.R;
        }
    }
}
