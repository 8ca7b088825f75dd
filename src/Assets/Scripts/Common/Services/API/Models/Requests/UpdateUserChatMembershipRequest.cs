/*
 * Profile update request adding the is_chat_member flag, copied from the UserProfileModel after
 * the BaseUpdateProfileRequest constructor runs.
 */
using Newtonsoft.Json;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class UpdateUserChatMembershipRequest : BaseUpdateProfileRequest
    {
        [JsonProperty("is_chat_member")]
        public bool IsChatMember { get; set; }

        public UpdateUserChatMembershipRequest(UserProfileModel model) : base(model)
        {
            IsChatMember = model.IsChatMember;
        }
    }
}
