using System;
using Assets.Scripts.Common.Services.API.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// A found person: number, avatar and name. A tap opens the match with that person.
    /// </summary>
    public class FindFriendsListItem : MonoBehaviour
    {
        [SerializeField] private Text numberLabel;
        [SerializeField] private UserAvatar avatar;
        [SerializeField] private Text nameLabel;
        [SerializeField] private Button button;

        public void Init(int number, PersonModel person, Action<long, int, bool> onClick)
        {
            numberLabel.text = number.ToString();
            nameLabel.text = person.ShortFullName;
            avatar.Init(person.AvatarUrl, person.Initials);
            button.onClick.AddListener(() => onClick(person.MatchId, number, true));
        }
    }
}
