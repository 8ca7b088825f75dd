/*
 * Generic response envelope holding either one Result or a page of Results, with next and previous
 * page links and a total Count.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Assets.Scripts.Common.Services.API.Models.Responses.Base
{
    public class BaseResponse<T>
    {
        [JsonProperty("next")]
        public string Next { get; set; }

        [JsonProperty("previous")]
        public string Previous { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("result")]
        public T Result { get; set; }

        [JsonProperty("results")]
        public List<T> Results { get; set; }

        /// <summary>
        /// Protected, so only subclasses or the serializer create it. Results starts empty so that
        /// ToString can count it.
        /// </summary>
        protected BaseResponse() => Results = new List<T>();

        /// <summary>
        /// Count is the server's total and Results.Count is the size of this page, e.g. "All Conut:
        /// 42" beside "Cur Count: 10".
        /// </summary>
        public override string ToString() =>
            string.Format("Next: {0} \n All Conut: {1} \n Cur Count: {2} \n", Next, Count, Results.Count);
    }
}
