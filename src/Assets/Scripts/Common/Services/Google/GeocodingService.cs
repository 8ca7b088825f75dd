/*
 * Wraps three Google Maps web endpoints as promise-returning static calls: reverse geocoding,
 * place details and city autocomplete. Each sends a GET through UniRx's ObservableWWW and
 * deserializes the JSON body with Newtonsoft into the model classes. The parsed result resolves
 * the promise, and a failed request rejects it with the stream's exception.
 */
using System.Linq;
using Assets.Scripts.Common.Services.Google.Models;
using Newtonsoft.Json;
using RSG;
using UniRx;

namespace Assets.Scripts.Common.Services.Google
{
    public static class GeocodingService
    {
        private static readonly string geocodingApiUrl = "https://maps.googleapis.com/maps/api/geocode";
        private static readonly string autocompleteApiUrl = "https://maps.googleapis.com/maps/api/place/autocomplete";
        private static readonly string detailsApiUrl = "https://maps.googleapis.com/maps/api/place/details";

        private static readonly string geocodingApiKey = "YOUR_GEOCODING_API_KEY";
        private static readonly string placesApiKey = "YOUR_PLACES_API_KEY";

        /// <summary>
        /// Asks only for locality results and resolves with the last one. When the list is empty it
        /// resolves with a new GeocodingResult (empty strings, no types), so callers always get an
        /// object.
        /// </summary>
        public static IPromise<GeocodingResult> GetPlaceByLocation(double latitude, double longtitude)
        {
            var promise = new Promise<GeocodingResult>();

            // The coordinates are written with a dot whatever the device's culture.
            ObservableWWW.Get(System.FormattableString.Invariant($"{geocodingApiUrl}/json?latlng={latitude},{longtitude}&result_type={GeocodingResultTypes.locality}&key={geocodingApiKey}"))
            .Subscribe(
                response =>
                {
                    var res = JsonConvert.DeserializeObject<GeocodingResponse>(response);
                    var place = res.Results.LastOrDefault();
                    promise.Resolve(place ?? new GeocodingResult());
                },
                ex => promise.Reject(ex));

            return promise;
        }

        /// <summary>
        /// The details endpoint returns a single result object rather than a list, which is why
        /// res.Result is used. It is called with the geocoding key.
        /// </summary>
        public static IPromise<GeocodingResult> GetPlaceByPlaceId(string placeId)
        {
            var promise = new Promise<GeocodingResult>();

            ObservableWWW.Get($"{detailsApiUrl}/json?placeid={placeId}&key={geocodingApiKey}")
            .Subscribe(
                response =>
                {
                    var res = JsonConvert.DeserializeObject<GeocodingResponse>(response);
                    promise.Resolve(res.Result);
                },
                ex => promise.Reject(ex));

            return promise;
        }

        public static IPromise<System.Collections.Generic.List<AutocompletePrediction>> GetPlacesByInput(string input)
        {
            var promise = new Promise<System.Collections.Generic.List<AutocompletePrediction>>();

            // The input is percent-encoded, so "São Paulo" is sent as "S%C3%A3o%20Paulo". The
            // types=(cities) parameter limits predictions to cities.
            ObservableWWW.Get($"{autocompleteApiUrl}/json?input={System.Uri.EscapeDataString(input)}&types=(cities)&key={placesApiKey}")
            .Subscribe(
                response =>
                {
                    var res = JsonConvert.DeserializeObject<AutocompleteResponse>(response);
                    promise.Resolve(res.Predictions);
                },
                ex => promise.Reject(ex));

            return promise;
        }
    }
}
