/*
 * Binds a "groupList" response to an array of flat groups, each holding its id, its project id and
 * its title.
 */
using Newtonsoft.Json;

namespace Common.Models.APIResult {
    public class GetDevGroupsResult {

        [JsonProperty("groupList")]
        public GroupList[] GroupList { get; set; }
    }

    public class GroupList {

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("projectId")]
        public long ProjectId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

    }
}
