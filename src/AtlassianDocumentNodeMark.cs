/*
 * Pairs a mark type with optional attributes; Attributes stays null unless a caller assigns it,
 * and a null value is left out of the JSON.
 */
namespace Valvanix
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class AtlassianDocumentNodeMark
    {
        [JsonProperty("type")]
        public string Type;
        [JsonProperty("attrs", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Attributes;

        public AtlassianDocumentNodeMark(string type)
        {
            this.Type = type;
        }
    }
}
