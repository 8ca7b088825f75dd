using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils.Matching
{
    /// <summary>
    /// The head of a synastry: both avatars and names, the score coloured from the gradient, and the
    /// place.
    /// </summary>
    public class SynastryBanner : MonoBehaviour
    {
        [SerializeField] private UserAvatar userAvatar;
        [SerializeField] private UserAvatar partnerAvatar;
        [SerializeField] private Text userNameLabel;
        [SerializeField] private Text partnerNameLabel;
        [SerializeField] private Text scoreLabel;
        [SerializeField] private Text placeLabel;

        public void Init(MatchingWithUserModel match, int place) => Setup(match.Friend ?? match.RawPerson, match.Score, place);

        public void Init(MatchingWithCelebretyModel match, int place) => Setup(match.Person, match.Score, place);

        private void Setup(PersonModel partner, float score, int place)
        {
            var user = SharedContent.Instance.UserProfile;
            userAvatar.Init(user.AvatarUrl, user.Initials);
            userNameLabel.text = user.ShortFirstName;
            partnerAvatar.Init(partner.AvatarUrl, partner.Initials);
            partnerNameLabel.text = partner.ShortFirstName;
            scoreLabel.text = Mathf.RoundToInt(score) + "%";
            scoreLabel.color = SharedContent.Instance.Gradient.Evaluate(score / 100f);
            placeLabel.text = place > 0 ? "#" + place : string.Empty;
        }

        public void Reset()
        {
            if (scoreLabel == null)
            {
                return;
            }
            userNameLabel.text = partnerNameLabel.text = scoreLabel.text = placeLabel.text = string.Empty;
        }
    }
}
