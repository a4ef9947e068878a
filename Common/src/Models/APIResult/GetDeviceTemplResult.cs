/*
 * Binds a paged template list: a "total" plus "list" entries, each holding an id and a template
 * name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.Models.APIResult 
{
    public class GetDeviceTemplResult {

        [JsonProperty("list")]
        public TemplateList[] List { get; set; }

        /// <summary>
        /// Read from JSON as given and not checked against the length of List.
        /// </summary>
        [JsonProperty("total")]
        public long Total { get; set; }

    }

    public class TemplateList {

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("templateName")]
        public String TemplateName { get; set; }

    }
}
