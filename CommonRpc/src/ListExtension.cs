/*
 * Extension methods fill the RPC list wrappers ListOfStrings and ListOfI64, either by appending
 * values to an existing wrapper or by copying any sequence into a new one.
 */
using Common.Rpc.Grpc.Common;
using System.Collections.Generic;

namespace Common.Rpc
{
    public static class ListExtension
    {
        /// <summary>
        /// Adds to the given instance and returns it, so calls can be chained.
        /// </summary>
        public static ListOfStrings AppendArray(this ListOfStrings strings, params string[] args)
        {
            strings.List.AddRange(args);
            return strings;
        }

        public static ListOfStrings ToRpcList(this IEnumerable<string> list)
        {
            // A fresh wrapper is filled, so the source sequence is left unchanged.
            var ret = new ListOfStrings();
            ret.List.AddRange(list);
            return ret;
        }

        public static ListOfI64 AppendArray(this ListOfI64 list, params long[] args)
        {
            list.List.AddRange(args);
            return list;
        }

        public static ListOfI64 ToRpcList(this IEnumerable<long> list)
        {
            var ret = new ListOfI64();
            ret.List.AddRange(list);
            return ret;
        }
    }
}
