/*
 * Maps one app version record from JSON: an integer id plus a version number, release date and
 * platform, each kept as raw text.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class AppVersion
    {
        public int id { get; set; }

        [JsonProperty("version_number")]
        public string versionNumber { get; set; }

        [JsonProperty("date_released")]
        public string dateReleased { get; set; }

        [JsonProperty("platform")]
        public string platform { get; set; }
    }
}
