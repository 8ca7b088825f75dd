/*
 * Plays a story-style slideshow of description items. Init creates one slide and one progress
 * slider per item and calls Reset, which returns to the first slide without starting any timer;
 * playback starts through Play, which each slide also receives as its replay callback.
 * ShowNextSlide fills the current slider over Duration seconds and chains itself through each
 * tween's completion until the last slide, then FinishPresentation shrinks the slide area and
 * shows the last slide's buttons. ChangeSlide, ToggleTime and Cancel_Click interrupt that chain
 * with DOTween's global calls, which act on every tween in the app, not only these. OnDisable
 * destroys what Init created.
 */
using DG.Tweening;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Payloads;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class PresentationScreen : BaseScreen
    {
        /// <summary>
        /// slides and indicators are parallel lists: index i in one matches index i in the other,
        /// and currentSlideIndex indexes both.
        /// </summary>
        private List<PresentationSlide> slides = new List<PresentationSlide>();
        private List<Slider> indicators = new List<Slider>();

        [SerializeField]
        private Slider progressIndicatorPrefab;
        [SerializeField]
        private RectTransform progressIndicatorsContainer;
        [SerializeField, Space(10f)]
        private PresentationSlide presentationSlidePrefab;
        [SerializeField]
        private RectTransform presentationSlideContainer;
        /// <summary>
        /// Used both as each slider's maximum and as the tween length in seconds, so a slider's
        /// value counts elapsed seconds; with 5, it goes from 0 to 5 in five seconds.
        /// </summary>
        [SerializeField, Space(10f)]
        private int Duration;
        [SerializeField, Space(10f)]
        private Button cancelButton;
        [SerializeField]
        private GameObject presentationControls;
        [SerializeField, Space(10f)]
        private ScrollRect slidesScrollRect;
        [SerializeField]
        private RectTransform slidesScrollRectTransform;

        private int currentSlideIndex = 0;
        /// <summary>
        /// Normalized horizontal scroll distance between neighbouring slides; with 5 slides it is
        /// 1/4 = 0.25, so slide index 2 sits at 0.5.
        /// </summary>
        private float scrollStep;

        public Action NextAction { get; set; }

        public void Init(List<DescriptionItem> descrs, UserGender gender, string shareStoryUrl)
        {
            foreach (var d in descrs)
            {
                var indicator = Instantiate(progressIndicatorPrefab, progressIndicatorsContainer);
                indicators.Add(indicator);

                var newSlide = Instantiate(presentationSlidePrefab, presentationSlideContainer);
                // Each slide is sized to the viewport so one slide fills the view and index times
                // scrollStep lands exactly on it.
                newSlide.GetComponent<RectTransform>().sizeDelta = slidesScrollRect.viewport.rect.size;

                newSlide.Init(d, gender, () =>
                {
                    NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"), shareStoryUrl);
                }, this.Play);
                slides.Add(newSlide);
            }

            // Computed after all slides exist; the float literal keeps the division from
            // truncating.
            scrollStep = 1f / (slides.Count - 1);
            Reset();
        }

        /// <summary>
        /// KillAll stops the running indicator tween without firing its OnComplete, so the chain
        /// doesn't advance.
        /// </summary>
        public void Cancel_Click()
        {
            DOTween.KillAll();
            FinishPresentation();
        }

        public void GetMatched_Click()
        {
            NextAction();
        }

        /// <summary>
        /// Pausing all tweens freezes the current slider, and with it the slide timer.
        /// </summary>
        public void ToggleTime(bool isFreeze)
        {
            if (isFreeze)
            {
                DOTween.PauseAll();
            } else
            {
                DOTween.PlayAll();
            }
        }

        /// <summary>
        /// The index stays within 0 to Count-1; at either end the call does nothing. Otherwise the
        /// running timer is killed, the view jumps to the slide, earlier sliders are set full and
        /// the current and later ones empty, and timing restarts. Going back from index 3 to 2
        /// leaves sliders 0 and 1 full.
        /// </summary>
        public void ChangeSlide(bool isNext)
        {
			bool change = false;
            if (isNext && currentSlideIndex != slides.Count - 1)
            {
                currentSlideIndex++;
				change = true;
            } else if (!isNext && currentSlideIndex>0)
            {
                currentSlideIndex--;
				change = true;
            }
			if (!change) return;
            
            DOTween.KillAll();
            slidesScrollRect.horizontalNormalizedPosition = currentSlideIndex * scrollStep;

            for (var i = 0; i < indicators.Count; i++)
            {
				indicators[i].value = i < currentSlideIndex ? indicators[i].maxValue : indicators[i].minValue;
            }
            this.ShowNextSlide();

        }

        /// <summary>
        /// Animates the slide area back to full anchors and scale over one second, undoing
        /// FinishPresentation's shrink, and then restarts from the first slide.
        /// </summary>
        public void Play()
        {
            DOTween.Sequence()
                .Join(slidesScrollRectTransform.DOAnchorMax(Vector2.one, 1))
                .Join(slidesScrollRectTransform.DOAnchorMin(Vector2.zero, 1))
                .Join(slidesScrollRectTransform.DOScale(Vector3.one, 1)).OnComplete(() =>
                    {
                        Reset();
                        ShowNextSlide();
                    }).Play();
        }

        /// <summary>
        /// Starts no tween; restores layout and controls, empties every slider with max Duration
        /// and hides the last slide's buttons.
        /// </summary>
        private void Reset()
        {
            presentationControls.SetActive(true);
            slidesScrollRectTransform.anchorMax = Vector2.one;
            slidesScrollRectTransform.anchorMin = Vector2.zero;
            slidesScrollRectTransform.localScale = Vector3.one;
            progressIndicatorsContainer.gameObject.SetActive(true);
            cancelButton.gameObject.SetActive(true);
            indicators.ForEach(i =>
            {
                i.minValue = 0;
                i.value = 0;
                i.maxValue = Duration;
            });
            currentSlideIndex = 0;
            slidesScrollRect.horizontalNormalizedPosition = 0;
            slides.Last().ToggleButtons(false);
        }

        /// <summary>
        /// Each completion advances the scroll by scrollStep and the index by one, then calls
        /// itself; this keeps the scroll position equal to index times scrollStep.
        /// </summary>
        private void ShowNextSlide()
        {
            indicators[currentSlideIndex].DOValue(Duration, Duration).OnComplete(() =>
            {
                if (currentSlideIndex < slides.Count - 1)
                {
                    slidesScrollRect.horizontalNormalizedPosition += this.scrollStep;
                    currentSlideIndex++;
                    ShowNextSlide();
                }
                else
                {
                    FinishPresentation();
                }
            }).Play();
        }

        /// <summary>
        /// Hides the controls, jumps to the last slide, then over one second lowers the top anchor
        /// to 0.93 and scales to 60%, and only then shows the last slide's buttons.
        /// </summary>
        private void FinishPresentation()
        {
            presentationControls.SetActive(false);
            progressIndicatorsContainer.gameObject.SetActive(false);
            cancelButton.gameObject.SetActive(false);
            slidesScrollRect.horizontalNormalizedPosition = 1;
            DOTween.Sequence()
                .Join(slidesScrollRectTransform.DOAnchorMax(new Vector2(1f, 0.93f), 1))
                .Join(slidesScrollRectTransform.DOScale(new Vector3(0.6f, 0.6f, 1f), 1)).OnComplete(() =>
                    {
                        slides.Last().ToggleButtons(true);
                    }).Play();
        }

        /// <summary>
        /// Init appends to these lists and containers, so clearing them here keeps the next Init
        /// from adding to old slides.
        /// </summary>
        private void OnDisable()
        {
            progressIndicatorsContainer.RemoveChildren();
            presentationSlideContainer.RemoveChildren();
            slides.Clear();
            indicators.Clear();
            Resources.UnloadUnusedAssets();
        }
    }
}
