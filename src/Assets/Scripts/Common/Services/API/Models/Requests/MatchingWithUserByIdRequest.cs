/*
 * Request body carrying only another user's id under "second_user_id".
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class MatchingWithUserByIdRequest
    {
        [JsonProperty("second_user_id")]
        public long Id { get; set; }
    }
}
