/*
 * Lets the user edit a profile. Init loads a UserProfileModel into the name fields, gender picker,
 * avatar, date and time pickers and place autocomplete. Start wires the picker header labels, the
 * expand and collapse buttons, the gallery picker, scroll moves for the autocomplete and the name
 * validators. Update compares the controls with the stored profile every frame to decide whether
 * saving is allowed. Save_Click writes the controls back into that profile and hands it to
 * SaveAction, so Init must have run first.
 */
using System;
using System.Collections;
using Assets.Scripts.Common.Services.API;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Google;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Datepicker;
using Assets.Scripts.UI.Utils.Gender;
using Assets.Scripts.UI.Utils.PlaceAutocomplete;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Time = UnityEngine.Time;

namespace Assets.Scripts.UI
{
    public class EditUserProfileScreen : Base.BaseScreen
    {
        [Space(10)]
        [SerializeField] private UserAvatar userAvatar;
        [SerializeField] private Utils.CustomInputField firstNameInput;
        [SerializeField] private Utils.CustomInputField lastNameInput;
        [SerializeField] private GenderPicker genderPicker;
        [SerializeField] private ScrollRect screenScrollRect;
        [SerializeField] private Button saveButton;
        [SerializeField] private Button openGalleryButton;

        /// <summary>
        /// Receives the edited profile from Save_Click, so it must be assigned before saving;
        /// invoking it while null throws.
        /// </summary>
        public Action<UserProfileModel> SaveAction { get; set; }
        /// <summary>
        /// Set when a gallery image is picked and cleared by Init. It counts as a change in Update
        /// and decides whether Save_Click copies the avatar texture.
        /// </summary>
        public bool IsAvatarChanged { get; private set; }

        #region Datepicker

        [Space(10)] 
        [SerializeField] private Button birthDateButton;
        [SerializeField] private Datepicker datepicker;
        [SerializeField] private Text dayLabel;
        [SerializeField] private Text monthLabel;
        [SerializeField] private Text yearLabel;

        #endregion

        #region Timepicker

        [Space(10)] 
        [SerializeField] private Button birthTimeButton;
        [SerializeField] private Timepicker timepicker;
        
        [SerializeField] private Text hourLabel;
        [SerializeField] private Text minuteLabel;
        [SerializeField] private Text amPmLabel;
        /// <summary>
        /// When switched on, this sets the time to noon and disables the time button.
        /// </summary>
        [SerializeField] private NativeLikeSwitch onOffTimePicker;

        #endregion

        #region Autocomple

        [Space(10)] [SerializeField] private PlaceAutocomplete placeAutocomplete;

        #endregion

        [Space(10)] 
        [SerializeField] private float pickersTweenDuration;
        
        /// <summary>
        /// The profile passed to Init. Update compares against it, and Save_Click writes the edited
        /// values back into it.
        /// </summary>
        private UserProfileModel profile;

        public void Init(UserProfileModel prof)
        {
            // Scrolls to the top and disables saving, so each Init starts from a fresh state.
            screenScrollRect.verticalNormalizedPosition = 1;
            saveButton.interactable = false;
            IsAvatarChanged = false;

            profile = prof;

            firstNameInput.InputField.SetText(prof.FirstName);
            lastNameInput.InputField.SetText(prof.LastName);
            genderPicker.Init(prof.Gender);
            userAvatar.Init(prof.AvatarUrl, prof.Initials);
            
            // Pickers and place are applied 450 ms later, on the main thread because the callback
            // changes UI objects.
            Observable.Timer(TimeSpan.FromMilliseconds(450))
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                firstNameInput.validationErrorLabel.gameObject.SetActive(false);
                // Both pickers take the same DateTime: the datepicker shows its date part and the
                // timepicker its time.
                datepicker.SetValues((DateTime) profile.DateOfBirth);
                timepicker.SetValues((DateTime) profile.DateOfBirth);

                if (!string.IsNullOrEmpty(profile.PlaceId))
                {
                    GeocodingService.GetPlaceByPlaceId(profile.PlaceId)
                        .Then(pl =>
                        {
                            placeAutocomplete.SetPlace(pl);
                            // Raising OnPlaceSelected after SetPlace lets listeners react as
                            // though the user had picked the stored place.
                            placeAutocomplete.OnPlaceSelected.Invoke();
                        });
                }
                else
                {
                    // With no stored place id, the autocomplete is only refreshed and no lookup is
                    // made.
                    placeAutocomplete.Refresh();
                }
            });
        }

        /// <summary>
        /// Registers every listener once, for the life of the screen. Init can then be called again
        /// without adding duplicates.
        /// </summary>
        private void Start()
        {
            datepicker.OnValueChanged += SetBirthdayDateToHeader;
            timepicker.OnValueChanged += SetBirthdayTimeToHeader;

            if (!datepicker.IsInitialized)
            {
                datepicker.Initialize(true);
            }
                
            if (!timepicker.IsInitialized)
            {
                timepicker.Initialize(true);
                // This listener is added only when Start is the one that initializes the
                // timepicker. Switching on replaces the time with 12:00 on the currently picked
                // date, so the minutes become zero.
                onOffTimePicker.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        var date = datepicker.PickedDate;
                        
                        var time = new TimeSpan(12,0,0);
                        
                        timepicker.SetValues(new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 00));
                    }
                });
            }

            datepicker.Collapse();
            timepicker.Collapse();

            onOffTimePicker.onValueChanged.AddListener(isOn => birthTimeButton.interactable = !isOn);

            openGalleryButton.onClick.AddListener(() =>
            {
                GalleryService.Instance
                    .GetImage()
                    .Then(path =>
                {
                    userAvatar.Init(path, profile.Initials);
                    IsAvatarChanged = true;
                    // Frees assets that are no longer referenced after the avatar switches to the
                    // newly picked image.
                    Resources.UnloadUnusedAssets();
                });
            });

            // A Button added to the scroll content catches taps on empty space and collapses both
            // pickers.
            screenScrollRect.content.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                datepicker.Collapse();
                timepicker.Collapse();
            });

            birthDateButton.onClick.AddListener(() =>
            {
                if (datepicker.IsExpanded)
                {
                    datepicker.Collapse();
                }
                else
                {
                    datepicker.Expand();
                }
            });

            birthTimeButton.onClick.AddListener(() =>
            {
                if (timepicker.IsExpanded)
                {
                    timepicker.Collapse();
                }
                else
                {
                    timepicker.Expand();
                }
            });

            placeAutocomplete.Opened.AddListener(() =>
            {
                // Scrolls to the bottom over 0.1 s, so the autocomplete stays in view.
                screenScrollRect.DOVerticalNormalizedPos(0, 0.1f);
            });

            placeAutocomplete.Selected.AddListener(() =>

                {
                    // While a place is selected, the viewport's bottom edge is raised by 305
                    // units. Deselected sets it back to zero.
                    screenScrollRect.viewport.offsetMin = new Vector2(0, 305);
                    screenScrollRect.DOVerticalNormalizedPos(0, 0.1f);
                });

            placeAutocomplete.Deselected.AddListener(() =>
            {
                screenScrollRect.viewport.offsetMin = Vector2.zero;
                screenScrollRect.DOVerticalNormalizedPos(0, 0.1f);
            });
            
            // The first name must pass NameTextValidator with bounds 2 and 30. The last name may
            // be empty but is capped at 30.
            firstNameInput.AddValidator(new NameTextValidator(2, 30));
            lastNameInput.AddValidator(new LengthTextValidator(0, 30));
            StartCoroutine(SetPlaceholders());
        }

        /// <summary>
        /// Placeholders are localized only after the input fields report they are ready, checked
        /// every 0.2 s.
        /// </summary>
        IEnumerator SetPlaceholders()
        {
            // The loop stops once both fields are initialized.
            while (!firstNameInput.InputField.Initialized || !lastNameInput.InputField.Initialized)
            {
                yield return new WaitForSeconds(.2f);
            }

            firstNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("FirstName");
            lastNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("LastName");
        }

        /// <summary>
        /// Each header label is updated only for a time part that is picked; a null part leaves its
        /// label showing the old text.
        /// </summary>
        void SetBirthdayTimeToHeader()
        {
            if (timepicker.PickedHours != null)
            {
                hourLabel.text = timepicker.PickedHours.DisplayValue;
            }

            if (timepicker.PickedMinutes != null)
            {
                minuteLabel.text = timepicker.PickedMinutes.DisplayValue;
            }

            if (timepicker.PickedAmPm != null)
            {
                amPmLabel.text = timepicker.PickedAmPm.DisplayValue;
            }
        }

        private void SetBirthdayDateToHeader()
        {
            if (datepicker.PickedDay != null)
            {
                dayLabel.text = datepicker.PickedDay.DisplayValue;
            }

            if (datepicker.PickedMonth != null)
            {
                monthLabel.text = datepicker.PickedMonth.DisplayValue;
            }

            if (datepicker.PickedYear != null)
            {
                yearLabel.text = datepicker.PickedYear.DisplayValue;
            }
        }

        /// <summary>
        /// Recomputed every frame. Saving is enabled only when at least one value differs from the
        /// profile, a gender is chosen and both name validators pass. For example, changing only
        /// the avatar enables it, unless the gender is NotSpecified. DateOfBirth must have a value
        /// here, since .Value is read.
        /// </summary>
        public void Update()
        {
            if (profile == null)
            {
                saveButton.interactable = false;
                return;
            }

            saveButton.interactable =
                (profile.FirstName != firstNameInput.InputField.GetText() ||
                 profile.LastName != lastNameInput.InputField.GetText() ||
                 profile.Gender != genderPicker.GetGender() ||
                 profile.DateOfBirth.Value.Date != datepicker.PickedDate ||
                 profile.DateOfBirth.Value.TimeOfDay != timepicker.PickedTime ||
                 profile.PlaceId != placeAutocomplete.SelectedPlace.PlaceId ||
                 IsAvatarChanged) && 
                genderPicker.GetGender() != UserGender.NotSpecified &&
                firstNameInput.Validate() &&
                lastNameInput.Validate();
        }

        /// <summary>
        /// Collapses the pickers, then overwrites the stored profile with the current control
        /// values.
        /// </summary>
        public void Save_Click()
        {
            datepicker.Collapse();
            timepicker.Collapse();
            
            if (IsAvatarChanged)
            {
                // The avatar texture is copied only when the gallery was used, so an unchanged
                // avatar is not sent again.
                profile.AvatarImage = userAvatar.CurrentTexture;
            }

            profile.FirstName = firstNameInput.InputField.GetText();
            profile.LastName = lastNameInput.InputField.GetText();
            profile.Gender = genderPicker.GetGender();

            profile.PlaceName = placeAutocomplete.SelectedPlace.FormattedAddres;
            profile.PlaceId = placeAutocomplete.SelectedPlace.PlaceId;

            profile.Latitude = placeAutocomplete.SelectedPlace.Geometry.Location.Latitude;
            profile.Longitude = placeAutocomplete.SelectedPlace.Geometry.Location.Longtitude;
            // Divides minutes by 60 to get hours. The float cast keeps fractions: 330 gives 5.5,
            // not 5.
            profile.UtcOffset = (float)placeAutocomplete.SelectedPlace.UtcOffset / 60;

            var date = datepicker.PickedDate;
            var time = timepicker.PickedTime;
            
            // Combines the picked date with the picked hours and minutes and drops the seconds.
            // For example, 1990-04-02 and 14:35 give 1990-04-02 14:35:00.
            profile.DateOfBirth = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 00);

            SaveAction.Invoke(profile);
        }

        private void OnDestroy()
        {
            // Removes the switch's listeners, including both lambdas added in Start.
            onOffTimePicker.onValueChanged.RemoveAllListeners();
        }
    }
}
