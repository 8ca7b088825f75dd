/*
 * Profile update request holding the avatar texture, encoded to JPEG bytes by Unity's EncodeToJPG
 * at construction.
 */
using UnityEngine;

namespace Assets.Scripts.Common.Services.API.Models.Requests
{
    public class UpdateUserProfileAvatarRequest : BaseUpdateProfileRequest
    {
        public byte[] AvatarRaw { get; private set; }

        public UpdateUserProfileAvatarRequest(UserProfileModel model) : base(model)
        {
            AvatarRaw = model.AvatarImage.EncodeToJPG();
        }
    }
}
