/*
 * Body for a profile update carrying only the email, first name and birth date, copied from a
 * UserProfileModel at construction. The private setters mean only the constructor sets them, and a
 * null model throws.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class BaseUpdateProfileRequest
    {
        [JsonProperty("email")]
        public string Email { get; private set; }

        [JsonProperty("first_name")]
        public string FirstName { get; private set; }

        [JsonProperty("date_of_birth")]
        public DateTime? DateOfBirth { get; private set; }


        public BaseUpdateProfileRequest(UserProfileModel model)
        {
            DateOfBirth = model.DateOfBirth;
            Email = model.Email;
            FirstName = model.FirstName;
        }
    }
}
