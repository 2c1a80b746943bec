/*
 * Maps a Giphy API response: GiphyData wraps the data array, each Giphy holds an id, an embed URL
 * and a set of renditions, and each rendition holds its URL and size details. Height, width and
 * size stay strings as in the JSON, so callers must parse them for numeric use.
 */
using RenleLia.Helpers;
using Newtonsoft.Json;
using System;

namespace RenleLia.Models
{
    public class GiphyData
    {
        [JsonProperty("data")]
        public ObservableListCollection<Giphy> Data { get; set; }
    }

    public class Giphy
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("embed_url")]
        public string EmbedUrl { get; set; }
        [JsonProperty("images")]
        public GiphyImages Images { get; set; }
    }

    public class GiphyImages
    {
        /// <summary>
        /// Only these five renditions are mapped; any other keys in the images object are skipped
        /// by the deserializer.
        /// </summary>
        [JsonProperty("fixed_width_still")]
        public GiphyImageModel FixedWidthStill { get; set; }
        [JsonProperty("fixed_height_downsampled")]
        public GiphyImageModel FixedHeightDownsampled { get; set; }
        [JsonProperty("fixed_height_small")]
        public GiphyImageModel FixedHeightSmall { get; set; }
        [JsonProperty("fixed_width_downsampled")]
        public GiphyImageModel FixedWidthDownsampled { get; set; }
        [JsonProperty("fixed_width")]
        public GiphyImageModel FixedWidth { get; set; }
    }

    public class GiphyImageModel
    {
        [JsonProperty("height")]
        public string Height { get; set; }
        [JsonProperty("size")]
        public string Size { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("width")]
        public string Width { get; set; }
    }
}
