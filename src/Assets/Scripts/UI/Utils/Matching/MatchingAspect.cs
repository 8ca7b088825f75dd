/*
 * Shows one matching aspect as a collapsible row. Init fills the labels, icons and slider from the
 * model, records the row's current size as its collapsed size and joins the row's Toggle to the
 * given group. Each toggle change then animates the row's height between the closed and opened
 * sizes and turns the arrow half a turn.
 */
namespace Assets.Scripts.UI.Utils.Matching {
    using DG.Tweening;
    using DG.Tweening.Plugins.Options;
    using Scripts.Common;
    using Scripts.Common.Services.API.Models.Horoscope;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Toggle))]
    public class MatchingAspect : MonoBehaviour {
        [SerializeField]
        private Text aspectTitleLabel;
        [SerializeField]
        private Text scoreLabel;
        [SerializeField]
        private Slider scoreSlider;
        [SerializeField]
        private Image icon1;
        [SerializeField]
        private Image icon2;
        [SerializeField]
        private Text descriptionLabel;
        [SerializeField]
        private Image arrowIcon;

        private Vector2 closedSize;
        /// <summary>
        /// Zero means the opened size has not been worked out yet; Toggle fills it in on first use.
        /// </summary>
        private Vector2 openedSize = Vector2.zero;
        private RectTransform self;

        public void Init(MatchingAspectModel aspect, ToggleGroup toggleGroup) {
            // The listener is added before the slider value is set, so the assignment below also
            // writes the score label text.
            this.scoreSlider.onValueChanged.AddListener((value) => {
                this.scoreLabel.text = value + "%";
            });

            this.aspectTitleLabel.text = aspect.AspectTitle;
            this.scoreSlider.value = aspect.PercentagesValue;
            this.icon1.sprite = aspect.FirstPlanetImage;
            this.icon2.sprite = aspect.SecondPlanetImage;
            this.descriptionLabel.text = aspect.Description;
            // The percentage is divided by 100 to fit the gradient's 0 to 1 range, e.g. 75 gives
            // 0.75.
            this.scoreLabel.color = SharedContent.Instance.Gradient.Evaluate((float)aspect.PercentagesValue / 100);

            this.self = this.GetComponent<RectTransform>();
            // Toggle reads self and closedSize, so Init must run before the toggle can change.
            this.closedSize = this.self.sizeDelta;

            var toggle = this.GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(this.Toggle);
            toggle.group = toggleGroup;
        }

        private void Toggle(bool isOpen) {
            if (this.openedSize == Vector2.zero) {
                // The opened height is the closed height plus the description height plus 20, e.g.
                // 60 + 100 + 20 = 180.
                this.openedSize = new Vector2(this.closedSize.x, this.closedSize.y + this.descriptionLabel.rectTransform.sizeDelta.y + 20);
            }

            DOTween.Sequence()
                .Append(this.self.DOSizeDelta(isOpen ? this.openedSize : this.closedSize, 0.3f, true))
                .OnUpdate(() => {
                    // The parent layout is rebuilt on every tween step, so sibling rows move along
                    // as this row grows or shrinks.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(this.self.parent as RectTransform);
                })
                .Play();

            // The rotation is relative to the current angle, so an open followed by a close
            // returns the arrow to where it started.
            this.arrowIcon.rectTransform.Rotate(new Vector3(0, 0, isOpen ? -180 : 180));
        }
    }
}
