/*
 * Holds a timing value that JSON serializes under the total_ms key.
 */
using Newtonsoft.Json;

namespace PostureCheck
{
    class Metrics
    {
        [JsonProperty("total_ms")]
        internal string TotalMS { get; set; }
    }
}
