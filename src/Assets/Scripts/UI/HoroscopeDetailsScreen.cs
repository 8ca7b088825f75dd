/*
 * Shows one horoscope prediction for a chosen subject, zodiac sign and period, and lets the user
 * step the date backwards or forwards. Init keeps the shared horoscopes that belong to the
 * subject, selects a period toggle, and either fetches at once or switches on the user's sign
 * toggle. The sign and period handlers and SwitchPrediction each change one of currentSign,
 * currentHoroscopeIndex or currentDate and then call GetPrediction. GetPrediction serves a match
 * from cachedPredictions or asks the API, and every path ends in ShowPrediction. isFetching and
 * the canvas raycast block stay on from the start of a fetch until ShowPrediction resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using DG.Tweening;
using Newtonsoft.Json.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class HoroscopeDetailsScreen : BaseScreen
    {
        [SerializeField] private Text screenTitle;
        [SerializeField] private Text signBirthdaysLabel;
        [SerializeField] private Text predictionLabel;
        [SerializeField] private Text dateLabel;
        [SerializeField] private ToggleGroup periodsGroup;
        [SerializeField] private ToggleGroup signsGroup;
        [SerializeField] private ScrollRect signsScrollRect;
        [SerializeField] private readonly Button prevPredictionButton;
        [SerializeField] private readonly Button nextPredictionButton;
        [SerializeField] private GameObject spinner;
        private List<HoroscopeModel> horoscopes = new List<HoroscopeModel>();
        private List<HoroscopePredictionModel> cachedPredictions = new List<HoroscopePredictionModel>();

        private Toggle[] signToggles;
        private Toggle[] periodToggles;

        /// <summary>
        /// Indexes both horoscopes and periodToggles, and picks the period: 0 is daily, 1 weekly
        /// and 2 monthly in SwitchPrediction, the date label and the cache lookup.
        /// </summary>
        private int currentHoroscopeIndex;
        private DateTime currentDate;
        private string shareLink;
        /// <summary>
        /// Empty means no sign has been picked yet; GetPrediction then fills it from the user
        /// profile before calling the API.
        /// </summary>
        private string currentSign = "";

        /// <summary>
        /// Set by GetPrediction and cleared only in ShowPrediction, so later requests are dropped
        /// while one is running.
        /// </summary>
        private bool isFetching;

        private void Start()
        {
            signToggles = signsGroup.GetComponentsInChildren<Toggle>();
            periodToggles = periodsGroup.GetComponentsInChildren<Toggle>();
        }

        public void Init(string subject, string periodName = "")
        {
            currentDate = DateTime.Now;

            horoscopes.Clear();
            if (SharedContent.Instance.Horoscopes.Any())
            {
                horoscopes.AddRange(SharedContent.Instance.Horoscopes.Where(x => x.SubjectKey.Equals(subject)).ToList());
                // The period switcher is shown only when the subject has exactly three horoscopes,
                // one per period index.
                periodsGroup.gameObject.SetActive(horoscopes.Count == 3);
                var index = horoscopes.IndexOf(horoscopes.FirstOrDefault(x => x.Type.Equals(periodName)));
                // An unmatched periodName makes FirstOrDefault return null and IndexOf return -1,
                // so the index falls back to 0, the daily period.
                index = index > 0 ? index : 0;
                periodToggles[index].isOn = true;
                currentHoroscopeIndex = index;
                // If the user's own sign is already on, the prediction is fetched straight away;
                // otherwise only that sign's toggle is switched on here and no fetch is started.
                if (SharedContent.Instance.UserProfile.ZodiacSignName.Equals(signToggles.First(x => x.isOn).name))
                {
                    GetPrediction();
                }
                else
                {
                    signToggles.First(x => x.name.Equals(SharedContent.Instance.UserProfile.ZodiacSignName)).isOn = true;
                }
            }
            else
            {
                // With no horoscopes loaded yet, they are fetched once and Init runs again with
                // the same arguments. If the call returns an empty list, nothing more is done.
                APIService.Instance.GetHoroscopes().Then(items =>
                {
                    SharedContent.Instance.Horoscopes.AddRange(items);
                    if (items.Any())
                        Init(subject, periodName);
                });
            }
        }

        public void OnSign_Click()
        {
            currentSign = signToggles.First(x => x.isOn).name;
            GetPrediction();
        }

        public void OnPeriod_Click()
        {
            // The position of the toggle that is on becomes the period index and also the
            // horoscope index.
            currentHoroscopeIndex = periodToggles.IndexOf(x => x.isOn);
            GetPrediction();
        }

        public void Share_Click()
        {
            // shareLink stays empty until a prediction with a share URL has been shown.
            if (string.IsNullOrEmpty(shareLink))
            {
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("HoroscopeDetails_EmptyPredictionLinkMessage"));
                return;
            }

            NativeShare.Instance.ShareText(LocalizationService.Instance.GetTextByKey("ShareLink_Subject"), shareLink);
        }

        public void SwitchPrediction(bool isNext)
        {
            // The step follows the period: one day, seven days or one calendar month. From 10
            // March, stepping back in weekly mode gives 3 March.
            switch (currentHoroscopeIndex)
            {
                case 0:
                    currentDate = currentDate.AddDays(isNext ? 1 : -1);
                    break;
                case 1:
                    currentDate = currentDate.AddDays(isNext ? 7 : -7);
                    break;
                case 2:
                    currentDate = currentDate.AddMonths(isNext ? 1 : -1);
                    break;
                default: break;
            }

            // Dates are capped at the present, so stepping forward from today, in any period,
            // stays on today.
            if (currentDate > DateTime.Now)
            {
                currentDate = DateTime.Now;
            }

            GetPrediction();
        }

        private void ShowPrediction(HoroscopePredictionModel pred)
        {
            isFetching = false;
            spinner.SetActive(isFetching);
            SetFormattedTextToDateLabel();
            screenTitle.text = currentSign;
            signBirthdaysLabel.text = $"{LocalizationService.Instance.GetTextByKey("Birthdays")}: {AppStrings.GetSignBirtdaysPeriod(currentSign)}";
            // Toggle indexes 0 to 11 map onto 0 to 1 of the scroll range, so the sixth sign, index
            // 5, scrolls to about 0.45 over 0.3 seconds.
            signsScrollRect.DOHorizontalNormalizedPos(Mathf.Clamp01(1f / 11 * signToggles.IndexOf(x => x.isOn)), 0.3f);
            if (pred == null)
            {
                predictionLabel.text = LocalizationService.Instance.GetTextByKey("HoroscopeDetails_NoPrediction");
                CanvasGroup.blocksRaycasts = true;
                return;
            }

            shareLink = pred.ShareUrl;
            predictionLabel.text = pred.Text;
            // Forces the parent layout to fit the new text height in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(predictionLabel.rectTransform.parent as RectTransform);
            CanvasGroup.blocksRaycasts = true;
        }

        private void SetFormattedTextToDateLabel()
        {
            if (currentHoroscopeIndex == 0)
            {
                // Only the calendar date is compared, so the time of day of currentDate does not
                // matter.
                var isToday = currentDate.Day == DateTime.Now.Day && currentDate.Month == DateTime.Now.Month && currentDate.Year == DateTime.Now.Year;
                // The first line is "Today" or the weekday name at size 35; the second holds the
                // culture's month-and-day pattern and the year.
                dateLabel.text = $"<size=35>{(isToday ? LocalizationService.Instance.GetTextByKey("Today") : currentDate.DayOfWeek.ToString())}</size>\n{currentDate:M}, {currentDate.Year}";
            }
            else if (currentHoroscopeIndex == 1)
            {
                // The week label covers seven days inclusive, from currentDate to six days later.
                dateLabel.text = $"{currentDate.ToShortDateString()} - {currentDate.AddDays(6).ToShortDateString()}";
            }
            else
            {
                dateLabel.text = $"{AppStrings.GetMonthNameByNumber(currentDate.Month)}, {currentDate.Year}";
            }
        }

        private void GetPrediction()
        {
            if (isFetching) return;
            isFetching = true;
            // Input on the screen is blocked until ShowPrediction turns raycasts back on.
            CanvasGroup.blocksRaycasts = false;
            var cachedPrediction = GetCachedPrediction();
            if (cachedPrediction != null)
            {
                ShowPrediction(cachedPrediction);
                return;
            }

            // The spinner is shown only on the network path; a cache hit goes straight to
            // ShowPrediction.
            spinner.SetActive(isFetching);
            if (string.IsNullOrEmpty(currentSign))
            {
                currentSign = SharedContent.Instance.UserProfile.ZodiacSignName;
            }

            // The period index, the horoscope id, the sign and the date together identify the
            // prediction requested.
            APIService.Instance.GetPrediction(currentHoroscopeIndex, horoscopes[currentHoroscopeIndex].Id, currentSign, currentDate).Then(predictions =>
            {
                if (!predictions.Any())
                {
                    // With an empty result the cache is tried again; if it has nothing,
                    // ShowPrediction receives null and shows the no-prediction text.
                    ShowPrediction(GetCachedPrediction());
                    return;
                }

                var pred = predictions.First();
                // Predictions are deduplicated by ShareUrl: one already cached is shown as it is.
                var cached = cachedPredictions.FirstOrDefault(x => x.ShareUrl.Equals(pred.ShareUrl));
                if (cached != null)
                {
                    ShowPrediction(cached);
                    return;
                }

                cachedPredictions.Add(pred);
                ShowPrediction(pred);
            });
        }

        /// <summary>
        /// Finds a cached prediction for the current horoscope and sign whose date falls in the
        /// same day, week or month as currentDate, according to the period.
        /// </summary>
        private HoroscopePredictionModel GetCachedPrediction()
        {
            switch (currentHoroscopeIndex)
            {
                case 0:
                    // Daily predictions match on the same calendar day.
                    return cachedPredictions.FirstOrDefault(x => x.HoroscopeId == horoscopes[currentHoroscopeIndex].Id && x.SignName.Equals(currentSign) &&
                                                       x.Date.Day == currentDate.Day &&
                                                       x.Date.Month == currentDate.Month &&
                                                       x.Date.Year == currentDate.Year);
                case 1:
                    // The same ISO week number less than seven days apart is the same week, so the
                    // same week of another year is not served from cache.
                    return cachedPredictions.FirstOrDefault(x => x.HoroscopeId == horoscopes[currentHoroscopeIndex].Id && x.SignName.Equals(currentSign) &&
                                                       x.Date.GetIso8601WeekOfYear() == currentDate.GetIso8601WeekOfYear() &&
                                                       Math.Abs((x.Date - currentDate).TotalDays) < 7);
                case 2:
                    // Monthly predictions match on the same month and year.
                    return cachedPredictions.FirstOrDefault(x => x.HoroscopeId == horoscopes[currentHoroscopeIndex].Id && x.SignName.Equals(currentSign) &&
                                                       x.Date.Month == currentDate.Month &&
                                                       x.Date.Year == currentDate.Year);
                // Any other period index has no cache entry, which makes GetPrediction call the
                // API.
                default: return null;
            }
        }
    }
}
