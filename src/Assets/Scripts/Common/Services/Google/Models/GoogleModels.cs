/*
 * Plain classes that Newtonsoft.Json fills from Google geocoding, place details and autocomplete
 * replies, each property bound to its JSON field by JsonProperty. GeocodingResponse serves both
 * endpoints: geocoding replies fill Results and details replies fill Result. The field absent from
 * a reply stays null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Assets.Scripts.Common.Services.Google.Models
{
    public class AutocompleteResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("predictions")]
        public List<AutocompletePrediction> Predictions { get; set; }
    }

    public class AutocompletePrediction
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("types")]
        public List<GeocodingResultTypes> Types { get; set; }
    }

    public class GeocodingResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("results")]
        public List<GeocodingResult> Results { get; set; }

        [JsonProperty("result")]
        public GeocodingResult Result { get; set; }
    }

    public class GeocodingAddressComponent
    {
        [JsonProperty("long_name")]
        public string LongName { get; set; }

        [JsonProperty("short_name")]
        public string ShortName { get; set; }

        [JsonProperty("types")]
        public List<GeocodingResultTypes> Types { get; set; }
    }

    public class GeocodingResult
    {
        [JsonProperty("formatted_address")]
        public string FormattedAddres { get; set; }

        /// <summary>
        /// A reply without utc_offset leaves the 0 set by the constructor.
        /// </summary>
        [JsonProperty("utc_offset")]
        public int UtcOffset { get; set; }

        [JsonProperty("geometry")]
        public GeocodingGeometry Geometry { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("types")]
        public List<GeocodingResultTypes> Types { get; set; }

        /// <summary>
        /// These defaults let a new instance serve as the "no place found" result, with empty
        /// strings, a zero offset and an empty type list instead of nulls. Geometry is not set and
        /// stays null.
        /// </summary>
        public GeocodingResult()
        {
            PlaceId = string.Empty;
            FormattedAddres = string.Empty;
            UtcOffset = 0;
            Types = new List<GeocodingResultTypes>();
        }
    }

    public class GeocodingGeometry
    {
        [JsonProperty("location")]
        public GeocodingLocation Location { get; set; }

        [JsonProperty("location_type")]
        public string LocationType { get; set; }

        [JsonProperty("viewport")]
        public GeocodingViewport Viewport { get; set; }
    }

    public class GeocodingViewport
    {
        [JsonProperty("northeast")]
        public GeocodingLocation Northeast { get; set; }

        [JsonProperty("southwest")]
        public GeocodingLocation Southwest { get; set; }
    }

    public class GeocodingLocation
    {
        /// <summary>
        /// Coordinates are held as float, about seven significant digits, so a latitude of
        /// 55.7558260 is kept as roughly 55.75583.
        /// </summary>
        [JsonProperty("lat")]
        public float Latitude { get; set; }

        [JsonProperty("lng")]
        public float Longtitude { get; set; }
    }
}
