/*
 * Finds the AT command descriptor registered under a target whose name matches exactly; it throws
 * when no descriptor matches, and SingleOrDefault also throws when two match.
 */
using Common.Models.ATCommands.Internals;
using Common.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;

namespace Common.Models.ATCommands
{
    public static class ATCmdIndex
    {
        public static ATCommandInfo Get(string name, string target)
        {
            var cmd = InternalATCommandIndex.aTCommands[target].SingleOrDefault(i => i.Name.Equals(name));
            if (cmd == null)
                throw new InvalidOperationException("can not find cmd named " + name + "@" + target);
            return cmd;
        }
    }
}
