/*
 * Shows a paged list of people to chat with, filtered by country, gender and an age range. Each
 * navigation to the screen clears and reloads the country dropdown. It selects the last chosen
 * country, or else the user's current country, and then loads the first page. Any filter change
 * goes through ClearAndFetch, which empties the list, starts a new fetch generation and requests
 * from offset zero. Pulling up loads further pages, and answers from an earlier generation are
 * dropped.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Extensions;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// A dropdown option that carries the country code alongside the shown country name.
    /// </summary>
    public class CountriesOptionData : Dropdown.OptionData
    {
        public string Code { get; private set; }

        public CountriesOptionData(Common.Services.API.Models.Country model)
        {
            Code = model.Code;
            text = model.Name;
        }
    }

    public class FindFriendsScreen : BaseScreen
    {
        [SerializeField] private GameObject spinner;
        [SerializeField] private ScrollRect findFriendsScroll;
        [SerializeField] private FindFriendsListItem findFriendsListItemPrefab;
        [SerializeField] private Button shareButton;
        [SerializeField] private Dropdown countriesDropdown;
        [SerializeField] private Dropdown gendersDropdown;

        private PullToRefresh pullToRefresh;

        #region Age Filter Panel
        
        [Header("Age Filter Panel")] 
        [SerializeField] private GameObject ageFilterPanel;
        [SerializeField] private Button ageFilterPanelBlocker;
        [SerializeField] private Toggle ageFilterPanelToggle;
        [SerializeField] private Text agesLabel;
        [SerializeField] private RangeSlider agesRangeSlider;
        [SerializeField] private Button applyAgeFilterButton;
        [SerializeField] private Button clearAgeFilterButton;
        
        #endregion

        /// <summary>
        /// Handed to every list item created by FetchPersons.
        /// </summary>
        public Action<long, int, bool> ShowMatchingWithPersonScreen { get; set; }
        /// <summary>
        /// Must be set before Start runs, because the share button is bound to the delegate held at
        /// that moment.
        /// </summary>
        public Action ShareInviteLink { get; set; }

        /// <summary>
        /// The number of rows loaded in the current generation. It is both the paging offset and
        /// the base for row numbering.
        /// </summary>
        private int loadedPersonsCount;
        private bool fetching;
        /// <summary>Counts the filter changes, so an answer for an earlier filter is dropped.</summary>
        private int fetchGeneration;
        /// <summary>The age range the list was fetched with, which the panel's blocker puts back.</summary>
        private float appliedMinAge = 22, appliedMaxAge = 30;
        private string lastSelectedCountryCode;

        private void Start()
        {
            InitializeAgeFilterPanel();

            countriesDropdown.onValueChanged.AddListener(_ =>
            {
                // The chosen code is kept so that a later navigation reselects this country rather
                // than the user's own.
                lastSelectedCountryCode = ((CountriesOptionData)countriesDropdown.options[countriesDropdown.value]).Code;
                ClearAndFetch();
            });
            
            //Hack: scroll to selected option of Dropdown
            countriesDropdown.OnTransformChildrenChangedAsObservable()
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    var scroll = countriesDropdown.GetComponentInChildren<ScrollRect>();
                    if(scroll == null) return;
                    // Maps the selected index to a scroll position, top = 1. With 11 options and
                    // value 5: 1 - 5/10 = 0.5. A single option stays at the top.
                    scroll.verticalNormalizedPosition = countriesDropdown.options.Count > 1 ? Mathf.Clamp01(1 - 1f / (countriesDropdown.options.Count - 1) * countriesDropdown.value) : 1;
                });
            
            // The gender index is sent as value + 1 in FetchPersons, so a change here refetches
            // from the start.
            gendersDropdown.onValueChanged.AddListener(_ => ClearAndFetch());
            
            shareButton.onClick.AddListener(ShareInviteLink.Invoke);

            pullToRefresh = findFriendsScroll.GetComponent<PullToRefresh>();
            // Pulling up the list requests the next page with the current filters.
            pullToRefresh.OnPulledUp = FetchPersons;
        }

        private void InitializeAgeFilterPanel()
        {
            agesRangeSlider.MinValueChanged += AgesRangeSliderOnValueChanged;
            agesRangeSlider.MaxValueChanged += AgesRangeSliderOnValueChanged;

            // The slider covers ages 18 to 100. The clear button resets the selection to 22–30,
            // matching the initial applied range.
            agesRangeSlider.MinValue = 18;
            agesRangeSlider.MaxValue = 100;

            clearAgeFilterButton.onClick.AddListener(() =>
            {
                agesRangeSlider.SelectedMinValue = 22;
                agesRangeSlider.SelectedMaxValue = 30;
            });

            // Applying the filter goes through ClearAndFetch, which also records the range as the
            // applied one.
            applyAgeFilterButton.onClick.AddListener(ClearAndFetch);

            ageFilterPanelToggle.onValueChanged.AddListener(ageFilterPanel.SetActive);
            // Tapping outside the panel discards the unsaved range, putting back the one the list
            // was fetched with, and closes it without fetching.
            ageFilterPanelBlocker.onClick.AddListener(() =>
            {
                agesRangeSlider.SelectedMaxValue = agesRangeSlider.MaxValue;
                agesRangeSlider.SelectedMinValue = appliedMinAge;
                agesRangeSlider.SelectedMaxValue = appliedMaxAge;
                ageFilterPanelToggle.isOn = false;
            });
        }

        /// <summary>
        /// Runs on each arrival at the screen. Options are cleared first so countries are not added
        /// twice.
        /// </summary>
        protected override void OnNavigationComplete()
        {
            spinner.SetActive(true);

            countriesDropdown.options.Clear();
            
            // Invoking the clear button's listener resets the age range to 22–30 before the first
            // fetch.
            clearAgeFilterButton.onClick.Invoke();
            
            APIService.Instance.GetUsersCountries()
                .Then(items =>
                {
                    items.ForEach(i => countriesDropdown.options.Add(new CountriesOptionData(i.Country)));

                    var userCountryCode = string.IsNullOrEmpty(lastSelectedCountryCode)
                        ? SharedContent.Instance.UserProfile.CurrentCountry.Code 
                        : lastSelectedCountryCode;

                    countriesDropdown.value = countriesDropdown.options.FindIndex(
                        o => ((CountriesOptionData) o).Code.Equals(userCountryCode));
                })
                .Then(ClearAndFetch)
                .Catch(e =>
                {
                    spinner.SetActive(false);
                    ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("UnexpectedError"));
                });
            
            base.OnNavigationComplete();
        }

        /// <summary>
        /// The fetching flag drops overlapping requests, such as repeated pulls, until the current
        /// one finishes or fails. A filter change starts a new generation, whose fetch goes out.
        /// </summary>
        private void FetchPersons()
        {
            if (fetching)
                return;
            fetching = true;
            var generation = fetchGeneration;

            // The country code is read from whichever option is currently selected.
            var code = ((CountriesOptionData)countriesDropdown.options[countriesDropdown.value]).Code;

                // The first page asks for 100 people and later pages for 50, at offset
                // loadedPersonsCount. For example, after 100 rows the next call asks for 50
                // starting at 100.
                APIService.Instance.GetUsersForChatting(code, gendersDropdown.value + 1,
                    (int) agesRangeSlider.SelectedMinValue, (int) agesRangeSlider.SelectedMaxValue,
                    loadedPersonsCount == 0 ? 100 : 50, loadedPersonsCount)
                    .Then(persons =>
                    {
                        if (generation != fetchGeneration)
                            return;
                        for (var i = 0; i < persons.Count; i++)
                        {
                            var instance = Instantiate(findFriendsListItemPrefab, findFriendsScroll.content);
                            // Numbering continues from the rows already loaded.
                            instance.Init(loadedPersonsCount + i + 1, persons[i], ShowMatchingWithPersonScreen);
                        }

                        spinner.SetActive(false);
                        pullToRefresh.OnRefreshComplete();
                        // The count grows only after the rows are created, so their numbers are
                        // based on the count before this page.
                        loadedPersonsCount += persons.Count;
                        fetching = false;
                    })
                    .Catch(e =>
                    {
                        // A stale failure is ignored, so it neither clears the newer request's
                        // flag nor hides its spinner.
                        if (generation != fetchGeneration)
                            return;
                        spinner.SetActive(false);
                        pullToRefresh.OnRefreshComplete();
                        fetching = false;
                        ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("UnexpectedError"));
                    });
        }

        /// <summary>
        /// The argument is not used. The label always shows both current ends, for example "Age: 22
        /// - 30".
        /// </summary>
        private void AgesRangeSliderOnValueChanged(float val)
        {
            agesLabel.text = string.Format("{0}: {1} - {2}", LocalizationService.Instance.GetTextByKey("Age"),
                agesRangeSlider.SelectedMinValue,
                agesRangeSlider.SelectedMaxValue);
        }

        /// <summary>
        /// The generation is bumped and fetching cleared before the new request. Any pending answer
        /// is then discarded, and the flag cannot block this fetch.
        /// </summary>
        private void ClearAndFetch()
        {
            spinner.SetActive(true);
            fetchGeneration++;
            fetching = false;
            appliedMinAge = agesRangeSlider.SelectedMinValue;
            appliedMaxAge = agesRangeSlider.SelectedMaxValue;
            loadedPersonsCount = 0;
            findFriendsScroll.content.RemoveChildren();
            // Closes the age panel, since every refetch runs with the range just recorded as
            // applied.
            ageFilterPanelToggle.isOn = false;
            FetchPersons();
        }
    }
}
