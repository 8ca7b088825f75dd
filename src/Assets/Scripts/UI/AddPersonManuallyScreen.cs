/*
 * Collects a person's first and last name, gender, birth date and time, birthplace and an optional
 * photo into a UserProfileModel and passes it to a callback. Start wires every widget listener
 * once, and Init can be called each time the screen is reused to reset the widgets and fill them
 * from a given profile or a new one. Most of Init's setup runs after a 450 ms timer on the main
 * thread. IsCanClickNextButton re-checks the form after each edit, and Save_Click copies the
 * widget values into the profile and calls NextAction. The Next button then stays disabled until
 * ActivateNextButton is called.
 */
using System;
using System.Collections;
using UnityEngine.UI;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.Google;
using Assets.Scripts.UI.Base;
using Assets.Scripts.UI.Utils;
using Assets.Scripts.UI.Utils.Datepicker;
using Assets.Scripts.UI.Utils.Gender;
using Assets.Scripts.UI.Utils.PlaceAutocomplete;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI
{
    public class AddPersonManuallyScreen : BaseScreen
    {
        [SerializeField]
        private Text screenTitleLabel;
        [SerializeField]
        private CustomInputField firstNameInput;
        [SerializeField]
        private CustomInputField lastNameInput;
        [SerializeField]
        private GenderPicker genderPicker;
        [SerializeField]
        private ScrollRect screenScrollRect;
        [SerializeField]
        private GameObject spinner;

        [Space(10)] [Header("Avatar Section")] [SerializeField]
        private UserAvatar userAvatar;
        [SerializeField]
        private GameObject circleAroundAvatar;
        [SerializeField]
        private Button uploadPhotoButton;
        [SerializeField]
        private Button changePhotoButton;
        [SerializeField]
        private GameObject photoSection;
        [SerializeField]
        private GameObject avatarPlaceholder;

        [Space(10)] [Header("Invite Section")] [SerializeField]
        private GameObject inviteFrindsSection;
        [SerializeField]
        private Button inviteFrindsButton;

        [Space(10)] [SerializeField]
        private Button birthDateButton; 
        [SerializeField]
        private Datepicker datepicker;
        [SerializeField]
        private Text dayLabel;
        [SerializeField]
        private Text monthLabel;
        [SerializeField]
        private Text yearLabel;

        [Space(10)] [SerializeField]
        private Button birthTimeButton;
        [SerializeField]
        private Timepicker timepicker;
        [SerializeField]
        private Text hourLabel;
        [SerializeField]
        private Text minuteLabel;
        [SerializeField]
        private Text amPmLabel;
        [SerializeField]
        private NativeLikeSwitch onOffTimePicker;

        [Space(10)] [SerializeField]
        private PlaceAutocomplete placeAutocomplete;

        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private Button backButton;

        /// <summary>
        /// The model being edited; Save_Click writes into this same instance before passing it on,
        /// so a profile given to Init is changed in place.
        /// </summary>
        private UserProfileModel profile;
        /// <summary>
        /// True when there is no avatar image yet; ToggleButtons then shows the upload button,
        /// otherwise the change button.
        /// </summary>
        private bool isUploading;
        
        /// <summary>
        /// Set only by SetAvatar and reset in Init's delayed block; Save_Click copies the avatar
        /// texture only when it is true.
        /// </summary>
        public bool IsAvatarChanged { get; private set; }
        public Action ShareLink { get; set; }
        /// <summary>
        /// Assigned inside Init's timer callback rather than at once.
        /// </summary>
        private Action<UserProfileModel> NextAction { get; set; }

        public void Init(
            string screenTitle, 
            Action<UserProfileModel> onNextAction,
            UserProfileModel prof = null, 
            bool withPhotoPicker = false,
            bool withBackButton = false)
        {
            // Hides a spinner that Save_Click may have left on.
            spinner.SetActive(false);
            
            // Toggle flips the switch, so it is called only when the switch is on, which leaves
            // the time switch off after every Init.
            if (onOffTimePicker.IsOn)
            {
                onOffTimePicker.Toggle();
            }

            screenTitleLabel.text = screenTitle;
            // 1 is the top of a ScrollRect's vertical range, so the form starts scrolled to the
            // top.
            screenScrollRect.verticalNormalizedPosition = 1f;
            // The photo section and the invite section are never shown together.
            photoSection.SetActive(withPhotoPicker);
            inviteFrindsSection.SetActive(!withPhotoPicker);
            circleAroundAvatar.SetActive(false);
            avatarPlaceholder.SetActive(true);
            backButton.gameObject.SetActive(withBackButton);

            // A new profile gets the gender opposite to the current user's: a male user gives
            // Female, and any other value gives Male.
            profile = prof ?? new UserProfileModel()
            {
                Gender = SharedContent.Instance.UserProfile.Gender == UserGender.Male ? UserGender.Female : UserGender.Male
            };

            // A stored avatar is shown only when the photo picker is visible.
            if (withPhotoPicker && !string.IsNullOrEmpty(profile.AvatarUrl))
            {
                SetAvatar(profile.AvatarUrl);
            }

            firstNameInput.InputField.SetText(profile.FirstName);
            lastNameInput.InputField.SetText(profile.LastName);

            // The rest of the setup waits 450 ms, and ObserveOnMainThread brings the callback back
            // to Unity's main thread, where UI objects may be touched.
            Observable
                .Timer(TimeSpan.FromMilliseconds(450))
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    nextButton.interactable = false;
                    IsAvatarChanged = false;
                    NextAction = onNextAction;
                    // A missing birth date defaults to the current moment, and both pickers are
                    // then seeded from it.
                    profile.DateOfBirth = profile.DateOfBirth ?? DateTime.Now;

                    genderPicker.Init(profile.Gender);
                    isUploading = profile.AvatarImage == null;

                    datepicker.SetValues(profile.DateOfBirth.Value);
                    timepicker.SetValues(profile.DateOfBirth.Value);

                    if (!string.IsNullOrEmpty(profile.PlaceId))
                    {
                        // The place lookup is asynchronous; once it resolves, OnPlaceSelected is
                        // invoked so its listeners, such as IsCanClickNextButton, run as if the
                        // user had picked the place.
                        GeocodingService.GetPlaceByPlaceId(profile.PlaceId).Then(pl =>
                        {
                            placeAutocomplete.SetPlace(pl);
                            placeAutocomplete.OnPlaceSelected.Invoke();
                        });
                    }
                    else
                    {
                        placeAutocomplete.Refresh();
                    }

                    // Hides any validation error left over from the previous use of the screen.
                    firstNameInput.validationErrorLabel.gameObject.SetActive(false);
                }
            );
        }
        
        private void Start()
        {
            // Keeps the header labels in step with the picker wheels.
            datepicker.OnValueChanged += SetBirthdayDateToHeader;
            timepicker.OnValueChanged += SetBirthdayTimeToHeader;

            if (!datepicker.IsInitialized)
            {
                datepicker.Initialize();
            }
            if (!timepicker.IsInitialized)
            {
                timepicker.Initialize();
                // This listener is added only when the time picker still needed initializing;
                // turning the switch on resets the time to 12:00 on the currently picked date.
                onOffTimePicker.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        var dateTmp = datepicker.PickedDate;
                        var time = new TimeSpan(12, 0, 0);
                        timepicker.SetValues(new DateTime(dateTmp.Year, dateTmp.Month, dateTmp.Day, time.Hours, time.Minutes, 0));
                    }
                }); 
            }

            datepicker.Collapse();
            timepicker.Collapse();

            // While the switch is on, the time button is disabled, so the time picker cannot be
            // opened.
            onOffTimePicker.onValueChanged.AddListener(isOn => birthTimeButton.interactable = !isOn);

            // Makes the avatar image fully transparent at once (duration 0) until SetAvatar brings
            // its alpha back to 1.
            userAvatar.GetComponent<Image>().CrossFadeAlpha(0f, 0f, true);
            // A Button added to the scroll content makes a tap on empty form space collapse both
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

            // The two OnEndEdit arguments are ignored; only the whole-form check is rerun.
            firstNameInput.InputField.OnEndEdit.AddListener((a,b) => IsCanClickNextButton());
            lastNameInput.InputField.OnEndEdit.AddListener((a,b) => IsCanClickNextButton());
            genderPicker.OnGenderChaged = _ => IsCanClickNextButton();
            placeAutocomplete.OnPlaceSelected.AddListener(IsCanClickNextButton);
            // 0 is the bottom of the scroll range, which keeps the place field and its suggestions
            // in view.
            placeAutocomplete.Opened.AddListener(() => screenScrollRect.verticalNormalizedPosition = 0f);
            placeAutocomplete.Selected.AddListener(() =>
            {
                // While a place is selected, the viewport's bottom edge is raised by 250 units;
                // Deselected puts it back to zero.
                screenScrollRect.viewport.offsetMin = new Vector2(0f, 250f);
                screenScrollRect.verticalNormalizedPosition = 0f;
            });
            placeAutocomplete.Deselected.AddListener(() =>
            {
                screenScrollRect.viewport.offsetMin = Vector2.zero;
                screenScrollRect.verticalNormalizedPosition = 0f;
            });

            // The validators run through Validate inside IsCanClickNextButton.
            firstNameInput.AddValidator(new NameTextValidator(2, 30));
            lastNameInput.AddValidator(new LengthTextValidator());

            StartCoroutine(SetPlaceholders());

            // Passing ShareLink.Invoke binds the delegate held at this moment, so ShareLink must
            // be set before Start runs; a later assignment is not seen by the button.
            inviteFrindsButton.onClick.AddListener(ShareLink.Invoke);
            // When the gallery promise resolves, the picked image path goes to SetAvatar.
            uploadPhotoButton.onClick.AddListener(() => GalleryService.Instance.GetImage().Then(SetAvatar));
            changePhotoButton.onClick.AddListener(() => GalleryService.Instance.GetImage().Then(SetAvatar));
        }
        
        /// <summary>
        /// Shows the image at path, marks the avatar as changed, switches the upload button to the
        /// change button and frees assets that are no longer referenced.
        /// </summary>
        private void SetAvatar(string path)
        {
            userAvatar.Init(path);
            userAvatar.GetComponent<Image>().CrossFadeAlpha(1f, 0f, true);
            isUploading = false;
            IsAvatarChanged = true;
            circleAroundAvatar.SetActive(true);
            avatarPlaceholder.SetActive(false);
            ToggleButtons();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Turns off the spinner shown by Save_Click and re-enables Next; it is meant to be called
        /// from outside once the submitted profile has been handled.
        /// </summary>
        public void ActivateNextButton()
        {
            spinner.SetActive(false);
            nextButton.interactable = true;
        }

        private IEnumerator SetPlaceholders()
        {
            // The loop runs only while both fields are uninitialized, so it ends as soon as either
            // one is ready, checking every 0.2 s.
            while (!firstNameInput.InputField.Initialized && !lastNameInput.InputField.Initialized)
            {
                yield return new WaitForSeconds(0.2f);
            }

            firstNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("FirstName");
            lastNameInput.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("LastName");
        }

        /// <summary>
        /// Next is enabled only when both names validate, a gender is chosen and the place has a
        /// PlaceId. Because &amp;&amp; short-circuits, the last-name validator does not run once
        /// the first name fails.
        /// </summary>
        private void IsCanClickNextButton()
        {
            nextButton.interactable = firstNameInput.Validate()
                                      && lastNameInput.Validate()
                                      && genderPicker.GetGender() != UserGender.NotSpecified
                                      && !string.IsNullOrEmpty(placeAutocomplete.SelectedPlace.PlaceId);
        }

        /// <summary>
        /// Each label is updated only for the parts the picker has a value for, so the others keep
        /// their earlier text.
        /// </summary>
        private void SetBirthdayTimeToHeader()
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
        /// Copies every widget value into profile, turns on the spinner, disables Next and hands
        /// the profile to NextAction.
        /// </summary>
        public void Save_Click()
        {
            spinner.SetActive(true);
            datepicker.Collapse();
            timepicker.Collapse();

            profile.FirstName = firstNameInput.InputField.GetText();
            profile.LastName = lastNameInput.InputField.GetText();
            profile.Gender = genderPicker.GetGender();
            profile.PlaceName = placeAutocomplete.SelectedPlace.FormattedAddres;
            profile.PlaceId = placeAutocomplete.SelectedPlace.PlaceId;
            profile.Latitude = placeAutocomplete.SelectedPlace.Geometry.Location.Latitude;
            profile.Longitude = placeAutocomplete.SelectedPlace.Geometry.Location.Longtitude;
            // This converts minutes to hours, for example 330 gives 5.5.
            profile.UtcOffset = (float)placeAutocomplete.SelectedPlace.UtcOffset/60;

            if (IsAvatarChanged)
            {
                profile.AvatarImage = userAvatar.CurrentTexture;
            }

            // The date and the time come from different pickers, with seconds set to zero; for
            // example 2001-03-04 and 14:30 give 2001-03-04 14:30:00.
            var datePart = datepicker.PickedDate;
            var timePart = timepicker.PickedTime;
            profile.DateOfBirth = new DateTime(datePart.Year, datePart.Month, datePart.Day, timePart.Hours, timePart.Minutes, 0);
            // Overwrites the stored AVATAR_SKIPED_KEY preference with an empty string.
            PlayerPrefs.SetString(AppStrings.AVATAR_SKIPED_KEY, "");
            nextButton.interactable = false;
            NextAction(profile);
        }

        /// <summary>
        /// Shows exactly one of the upload and change photo buttons, chosen by isUploading.
        /// </summary>
        private void ToggleButtons()
        {
            uploadPhotoButton.gameObject.SetActive(isUploading);
            changePhotoButton.gameObject.SetActive(!isUploading);
        }
    }
}
