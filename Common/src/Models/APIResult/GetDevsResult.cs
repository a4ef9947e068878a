/*
 * Binds a device list response that holds separate lists of regular and virtual devices, and
 * derives display values for each device. AllDevs yields the regular devices first and then the
 * virtual ones, and it is recomputed on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utils;
using Newtonsoft.Json;

namespace Common.Models.APIResult {
    public class GetDevsResult {

        /// <summary>
        /// Starts as an empty list, but a JSON null assigns null, after which AllDevs throws.
        /// </summary>
        [JsonProperty("dev")]
        public List<Dev>                Dev             { get; set; } = new List<Dev>();
        
        [JsonProperty("virtuaDevices")]
        public List<Dev>                VirtuaDevices   { get; set; } = new List<Dev>();
        
        [JsonIgnore]
        public IEnumerable<Dev>         AllDevs         => Dev.Concat(VirtuaDevices);

        [JsonProperty("total")]
        public long                     Total           { get; set; }

    }

    public class Dev {

        /// <summary>
        /// Returns the first 20 characters of Devid, or all of it when it is shorter; a null Devid
        /// throws.
        /// </summary>
        [JsonIgnore]
        public String       SnGroup         => Devid.Length < 20 ? Devid : Devid.Substring(0, 20);

        [JsonProperty("projectId")]
        public long         ProjectId       { get; set; }

        [JsonProperty("projectName")]
        public string       ProjectName     { get; set; }

        [JsonProperty("devid")]
        public string       Devid           { get; set; }

        [JsonProperty("groupId")]
        public long         GroupId         { get; set; }

        [JsonProperty("sn")]
        public string       Sn              { get; set; }

        [JsonProperty("groupName")]
        public string       GroupName       { get; set; }

        [JsonProperty("mac", NullValueHandling = NullValueHandling.Ignore)]
        public string       MacRaw          { get; set; }

        /// <summary>
        /// Uppercased MacRaw, or null when mac was absent or null.
        /// </summary>
        [JsonIgnore]
        public string       Mac             => MacRaw?.ToUpper();

        [JsonProperty("name")]
        public string       Name            { get; set; }

        [JsonProperty("isOldDevice")]
        public int          IsOldDevice     { get; set; }

        /// <summary>
        /// Checks the suffixes in order: "-2" gives SP2, "-U1" gives USB1, "-U2" gives USB2, and
        /// anything else gives Name. For example, "X-U2" ends in "U2" rather than "-2", so it
        /// reaches the third check and gives USB2. A null Devid throws.
        /// </summary>
        [JsonIgnore]
        public string       DisplayName {
            get 
            {
                if (Devid.EndsWith("-2"))
                {
                    return "SP2";
                }
                else if (Devid.EndsWith("-U1"))
                {
                    return "USB1";
                }
                else if (Devid.EndsWith("-U2"))
                {
                    return "USB2";
                }
                else
                {
                    return Name;
                }
            }
        }

        [JsonProperty("onlineStatus")]
        public long         OnlineStatus    { get; set; }

        [JsonProperty("deviceStatus")]
        public DeviceStatus DeviceStatus    { get; set; }

        /// <summary>
        /// Not read from JSON and separate from GetDevsResult.VirtuaDevices; it starts as an empty
        /// array.
        /// </summary>
        [JsonIgnore]
        public Dev[]        VirtuaDevices   { get; set; } = Array.Empty<Dev>();
    }
}
