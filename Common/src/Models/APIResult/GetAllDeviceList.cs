/*
 * Deserializes a paged device list from "total" and "list". Virtual devices are not read from
 * JSON, so the caller attaches them through VirtuaDevices, and AllDevs then merges them in by
 * serial number. VirtuaDevices must be assigned before AllDevs is enumerated, and AllDevs is
 * recomputed on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models.APIResult 
{


    public class GetAllDeviceList
    {
        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("list")]
        public List<ListClass> List { get; set; }

        [JsonIgnore]
        public GetVirtualDeviceListData[]   VirtuaDevices { get; set; }
        
        /// <summary>
        /// Inner-joins each virtual device to the listed entries whose Sn, which is the same as
        /// Devid, equals the virtual device's Sn. Each match yields a new entry with the virtual
        /// device's Devid and Name and the matched entry's GroupId, and all other fields stay at
        /// their defaults. The full List then follows unchanged. A virtual device with no match is
        /// dropped, and one that matches two entries yields two. A null VirtuaDevices or List makes
        /// Join throw.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ListClass>       AllDevs         => VirtuaDevices.Join(inner                 : List,
                                                                                  outerKeySelector      : outer => outer.Sn,
                                                                                  innerKeySelector      : inner => inner.Sn,
                                                                                  resultSelector        : (outer, inner) => new ListClass
                                                                                                                            {
                                                                                                                                Devid       = outer.Devid,
                                                                                                                                Name        = outer.Name,
                                                                                                                                GroupId     = inner.GroupId,
                                                                                                                            }).Concat(List);

        public class ListClass
        {
            #region Calculated_Property

            /// <summary>
            /// Returns the first 20 characters of Devid, or all of it when it is shorter; a
            /// 24-character id keeps its first 20. A null Devid throws.
            /// </summary>
            [JsonIgnore]
            public String   SnGroup             => Devid.Length < 20 ? Devid : Devid.Substring(0, 20);
            [JsonIgnore]
            public String   Sn                  => Devid;

            #endregion

            #region Deserialized_ListClass_Properties

            [JsonProperty("devid")]
            public string Devid { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("groupId")]
            public long GroupId { get; set; }

            [JsonProperty("groupName")]
            public string GroupName { get; set; }

            [JsonProperty("mac", NullValueHandling = NullValueHandling.Ignore)]
            public string MacRaw { get; set; }

            /// <summary>
            /// Uppercased copy of MacRaw; it is null when the mac key was absent or null.
            /// </summary>
            [JsonIgnore]
            public string Mac => MacRaw?.ToUpper();

            [JsonProperty("onlineStatus")]
            public long OnlineStatus { get; set; }

            [JsonProperty("softver")]
            public string Softver { get; set; }

            #endregion
        }
    }
}
