/*
 * A waiting screen whose Init only passes the profile's avatar URL and initials to its UserAvatar.
 */
using UnityEngine;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;

namespace Assets.Scripts.UI
{
	public class WaitForNatalMapScreen : BaseScreen
	{
		[SerializeField] private UserAvatar userAvatar;
		
		public void Init(UserProfileModel profile)
		{
			userAvatar.Init(profile.AvatarUrl, profile.Initials);
		}
	}
}
