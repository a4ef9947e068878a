/*
 * The static constructor runs once, before first use, and builds a lookup from each command's
 * Target string to one instance of every concrete ATCommandInfo subclass in the assemblies loaded
 * at that moment. Several commands may share a Target.
 */
using System;
using System.Linq;

namespace Common.Models.ATCommands.Internals
{
    internal static class InternalATCommandIndex
    {
        internal static ILookup<String, ATCommandInfo>  aTCommands;

        static InternalATCommandIndex()
        {
            aTCommands  = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a =>
                {
                    // Assemblies whose GetTypes throws, or that define no types, are skipped.
                    try
                    {
                        return a.GetTypes().Length > 0;
                    }
                    catch
                    {
                        return false;
                    }
                })
                .SelectMany(a => a.GetTypes()
                                  .Where(t => t.IsSubclassOf(typeof(ATCommandInfo)) && !t.IsAbstract)
                                  .Select(t => (ATCommandInfo)Activator.CreateInstance(t)))
                .ToLookup(i => i.Target);
        }
    }
}
