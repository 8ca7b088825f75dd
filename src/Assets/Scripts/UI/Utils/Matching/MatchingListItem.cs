/*
 * Fills one row of a match ranking from a match model and the person it points to, sizing the
 * avatar and colouring the score by place. Both Init overloads end in Setup, which also sets
 * UserName, CreatedAt, Score and MatchId for callers to read. The user-match overload picks the
 * friend, then the celebrity, then the raw person. It can also wire swipe gestures that slide the
 * row and a remove button that hands the model to RemoveAction.
 */
namespace Assets.Scripts.UI.Utils.Matching {
    using System;
    using Scripts.Common;
    using Scripts.Common.Services.API.Models;
    using UnityEngine;
    using UnityEngine.UI;

    public class MatchingListItem : MonoBehaviour {
        [SerializeField]
        private Text numberLabel;
        [SerializeField]
        private UserAvatar avatar;
        [SerializeField]
        private RectTransform avatarSection;
        [SerializeField]
        private GameObject crown;
        [SerializeField]
        private Text nameLabel;
        [SerializeField]
        private Text signNameLabel;
        [SerializeField]
        private Text addedByWhatLabel;
        [SerializeField]
        private Text percentagesLabel;
        [SerializeField]
        private RectTransform rootRectTransform;
        [SerializeField]
        private Button removeButton;
        [SerializeField]
        private TouchGesture swipeRecognizer;
        [SerializeField]
        private Image circleAroundAvatar;

        /// <summary>
        /// A left swipe sets anchorMin.x to this value, which moves the row's left edge 15% of the
        /// parent's width past its left side. A right swipe sets it back to zero.
        /// </summary>
        private float minAnchorXOffset = -0.15f;

        private Vector2 secondPlaceSize = new Vector2(62, 62);
        private Vector2 thirdPlaceSize = new Vector2(58, 58);
        private Vector2 otherPlaceSize = new Vector2(50, 50);

        private int attempts;

        public string UserName { get; private set; }
        public DateTime CreatedAt { get; private set; }
        public float Score { get; private set; }
        public long MatchId { get; private set; }

        public Action<MatchingWithUserModel> RemoveAction {
            get;
            set;
        }

        public void Init(int place, MatchingWithUserModel model, bool withSwipe = false) {
            // Falls back to a TouchGesture on the same object when none was assigned in the
            // inspector.
            if (this.swipeRecognizer == null) {
                this.swipeRecognizer = this.GetComponent<TouchGesture>();
            }

            // Friend wins over Celebrety, and RawPerson is used only when both are null.
            if (model.Friend != null) {
                this.Setup(place, model, model.Friend);
            } else if (model.Celebrety != null) {
                this.Setup(place, model, model.Celebrety);
            } else {
                this.Setup(place, model, model.RawPerson);
            }

            // Listeners are added on every call with withSwipe set, so a second Init stacks
            // handlers. RemoveAction must be set before the button is pressed, because it is
            // invoked without a null check.
            if (withSwipe) {
                this.swipeRecognizer.onRightSwipe.AddListener(() => {
                    this.rootRectTransform.anchorMin = Vector2.zero;
                });
                this.swipeRecognizer.onLeftSwipe.AddListener(() => {
                    this.rootRectTransform.anchorMin = new Vector2(this.minAnchorXOffset, 0);
                });

                this.removeButton.onClick.AddListener(() => {
                    this.RemoveAction(model);
                });
            }
        }

        public void Init(int place, MatchingWithCelebretyModel model) {
            this.Setup(place, model, model.Person);
        }

        /// <summary>
        /// Changes only the number label. Avatar size, crown and ring colour keep the place that
        /// was given to Setup.
        /// </summary>
        public void UpdatedPlaceNumber(int numberInList) {
            this.numberLabel.text = numberInList.ToString();
        }

        private void Setup(int place, MatchingWithPersonModel match, PersonModel person) {
            this.UpdatedPlaceNumber(place);
            this.MatchId = match.Id;

            // Place 1 keeps the prefab's avatar size and places 2 and 3 get 62 and 58. Any other
            // value, including 0 or a negative, gets 50.
            this.avatarSection.sizeDelta = place == 3 ? this.thirdPlaceSize : place == 2 ? this.secondPlaceSize : place == 1 ? this.avatarSection.sizeDelta : this.otherPlaceSize;
            // Only places above 3 recolour the avatar ring to the background colour.
            if (place > 3) {
                this.circleAroundAvatar.color = SharedContent.Instance.ApplicationBgColor;
            }
            this.crown.SetActive(place == 1);
            this.nameLabel.text = person.ShortFullName;
            this.signNameLabel.text = person.ZodiacSignName;
            this.addedByWhatLabel.text = match.MatchingType;
            this.percentagesLabel.text = match.Score + "%";
            // The score is divided by 100 to pick a gradient colour, e.g. a score of 40 samples
            // the gradient at 0.4.
            this.percentagesLabel.color = SharedContent.Instance.Gradient.Evaluate(match.Score / 100f);
            this.numberLabel.color = SharedContent.Instance.Gradient.Evaluate(match.Score / 100f);
            // The name is stored lowercased, so callers comparing it see no case differences.
            this.UserName = person.FullName.ToLower();
            this.CreatedAt = match.CreatedAt;
            this.Score = match.Score;
            this.avatar.Init(person.AvatarUrl, person.Initials);
        }

        /// <summary>
        /// The recognizer can come from the inspector and sit on another object, so its swipe
        /// listeners are cleared here.
        /// </summary>
        private void OnDestroy() {
            if (this.swipeRecognizer != null) {
                this.swipeRecognizer.onLeftSwipe.RemoveAllListeners();
                this.swipeRecognizer.onRightSwipe.RemoveAllListeners();
            }
        }
    }
}
