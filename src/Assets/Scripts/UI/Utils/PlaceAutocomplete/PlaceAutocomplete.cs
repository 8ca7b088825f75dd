/*
 * Drives a place search field. Typing at least three characters starts a one-second wait; the
 * geocoding service is then queried and its predictions are listed in a panel that animates open.
 * Picking a prediction or pressing the location button fetches a full place and passes it to
 * SetPlace. SetPlace stores the place, writes its address into the field, clears the list and
 * closes the panel. Whenever the code writes the field itself, it detaches the value-changed
 * listener first, so its own text does not start a new search.
 */
namespace Assets.Scripts.UI.Utils.PlaceAutocomplete {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.Services.Google;
    using Common.Services.Google.Models;
    using DG.Tweening;
    using Extensions;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    public class PlaceAutocomplete : MonoBehaviour {
        [SerializeField] private CustomInputField placeInputField;
        
        [SerializeField] private RectTransform autocompleteRoot;
        /// <summary>
        /// Height of the open panel. The width always comes from the panel's own size in Awake.
        /// </summary>
        [SerializeField] private float autocompleteRootOpenHeight;
        [SerializeField] private RectTransform autocompleteValuesContainer;
        [SerializeField] private PlaceAutocompleteItem autocompleteValuesPrefab;

        [SerializeField] private Button locationButton;

        /// <summary>
        /// Seconds of no typing before a search request is sent.
        /// </summary>
        private float delayBeforeGettingPlaces = 1f;
        
        [SerializeField]
        protected float openCloseTweenDuration;

        private Vector2 opendSize;
        private Vector2 closedSize;

        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// True only when the size equals the open size exactly, so a panel that is still animating
        /// counts as not expanded.
        /// </summary>
        public bool IsExpanded {
            get {
                return this.autocompleteRoot.sizeDelta == this.opendSize;
            }
        }

        private Coroutine ExecuteWithDelayCoroutine;

        private GeocodingResult selectedPlace;
        /// <summary>
        /// Never returns null: a missing place is replaced by an empty one on first read.
        /// </summary>
        public GeocodingResult SelectedPlace {
            get {
                if (this.selectedPlace == null) {
                    this.selectedPlace = new GeocodingResult();
                }

                return this.selectedPlace;
            }
            private set {
                this.selectedPlace = value;
            }
        }

        public UnityEvent Opened;
        public UnityEvent Closed;
        public UnityEvent Selected;
        public UnityEvent Deselected;
        public UnityEvent OnPlaceSelected;

        private void Awake() {
            this.SelectedPlace = new GeocodingResult() { PlaceId = string.Empty };
            // The sizes are worked out in Awake, so autocompleteRoot and
            // autocompleteRootOpenHeight must be set before then.
            this.opendSize = new Vector2(this.autocompleteRoot.sizeDelta.x, this.autocompleteRootOpenHeight);
            this.closedSize = new Vector2(this.opendSize.x, 0);
        }

        private void Start()
        {
            this.placeInputField.InputField.PlaceHolderText = LocalizationService.Instance.GetTextByKey("SearchPlace");
            this.placeInputField.InputField.OnValueChanged.AddListener(this.GetAutocompleteValues);
            // Ending an edit with empty text puts the selected place's address back instead of
            // leaving the field blank.
            this.placeInputField.InputField.OnEndEdit.AddListener((text, reason) => {
                if (string.IsNullOrEmpty(text)) {
                    this.placeInputField.InputField.OnValueChanged.RemoveListener(this.GetAutocompleteValues);
                    this.placeInputField.InputField.SetText(this.SelectedPlace.FormattedAddres);
                    this.placeInputField.InputField.OnValueChanged.AddListener(this.GetAutocompleteValues);
                    return;
                }

                // Text equal to the selected address means nothing new was typed, so the panel is
                // closed.
                if (this.placeInputField.InputField.GetText().Equals(this.SelectedPlace.FormattedAddres)) {
                    this.CloseAutocomplete();
                }
            });

            this.placeInputField.InputField.OnSelectionChanged.AddListener(isSelected => {

                if (isSelected) {
                    this.Selected.Invoke();
                    return;
                }

                // Deselected fires half a second after focus is lost, not at once.
                this.StartCoroutine(this.DeselectCoroutine());
            });

            this.locationButton.onClick.AddListener(() => {
                // The location is read only after the fine-location permission request resolves.
                this.RequestPermissions(AndroidPermission.ACCESS_FINE_LOCATION)
                    .Then(() => {
                        this.StartCoroutine(this.GetLocation());
                    });
            });
        }

        private IEnumerator DeselectCoroutine() {
            yield return new WaitForSeconds(0.5f);

            this.Deselected.Invoke();
        }

        public void SetPlace(GeocodingResult place) {
            this.SelectedPlace = place;

            this.placeInputField.InputField.OnValueChanged.RemoveListener(this.GetAutocompleteValues);
            this.placeInputField.InputField.SetText(place.FormattedAddres);
            this.placeInputField.InputField.OnValueChanged.AddListener(this.GetAutocompleteValues);

            this.autocompleteValuesContainer.RemoveChildren();

            this.OnPlaceSelected.Invoke();

            this.CloseAutocomplete();
        }

        private void SetPredictions(List<AutocompletePrediction> predictions) {
            // The error label is cleared on every response and set again only when there are no
            // predictions.
            this.placeInputField.validationErrorLabel.text = string.Empty;
            this.autocompleteValuesContainer.RemoveChildren();
            if (!predictions.Any()) {
                this.placeInputField.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("PlaceNotFoundMessage");
                this.placeInputField.validationErrorLabel.gameObject.SetActive(true);
                this.CloseAutocomplete();
                return;
            }

            foreach (var prediction in predictions) {
                // The container was emptied just above, so items do not pile up across searches.
                var element = Instantiate(this.autocompleteValuesPrefab, this.autocompleteValuesContainer);
                element.Init(prediction, p => {
                    this.placeInputField.InputField.OnValueChanged.RemoveListener(this.GetAutocompleteValues);
                    // Only the id is stored here. The address and the rest of the place arrive
                    // later through SetPlace; until then SelectedPlace keeps its old address.
                    this.SelectedPlace.PlaceId = p.PlaceId;
                    this.placeInputField.InputField.SetText(p.Description);
                    GeocodingService.GetPlaceByPlaceId(this.SelectedPlace.PlaceId).Then(pl => { this.SetPlace(pl); });
                    this.placeInputField.InputField.OnValueChanged.AddListener(this.GetAutocompleteValues);
                });
            }

            this.OpenAutocomplete();
        }

        private void GetAutocompleteValues(string s) {
            // Fewer than three characters never searches, e.g. 'Pa' does nothing while 'Par'
            // schedules a request.
            if (s.Length < 3) { return; }

            // Each keystroke cancels the pending search and restarts the wait, so only the text
            // present one second after the last keystroke is sent.
            if (this.ExecuteWithDelayCoroutine != null) {
                this.StopCoroutine(this.ExecuteWithDelayCoroutine);
            }
            this.ExecuteWithDelayCoroutine = this.StartCoroutine(this.ExecuteWithDelay(this.delayBeforeGettingPlaces, () => {
                this.autocompleteValuesContainer.RemoveChildren();
                // The query reads the field at send time rather than s, so it uses the latest
                // text.
                GeocodingService.GetPlacesByInput(this.placeInputField.InputField.GetText()).Then(prs => {
                    this.SetPredictions(prs);
                });
            }));
        }

        private IEnumerator ExecuteWithDelay(float delay, Action action) {
            yield return new WaitForSeconds(delay);

            action.SafeInvoke();
        }

        /// <summary>
        /// There is no expanded check here, so this always animates and always raises Closed, even
        /// when the panel is already closed.
        /// </summary>
        public void CloseAutocomplete() {
            DOTween.Sequence()
                .Append(this.autocompleteRoot.DOSizeDelta(this.closedSize, this.openCloseTweenDuration))
                .OnUpdate(() => {
                    LayoutRebuilder.MarkLayoutForRebuild(this.autocompleteRoot);
                })
                .AppendInterval(this.openCloseTweenDuration) // DOTween.onComplete execute before layout completely rebuilded
                .OnComplete(this.Closed.Invoke)
                .Play();
        }

        public void OpenAutocomplete() {
            // A panel that is already open is left alone, so a fresh list does not raise Opened
            // again.
            if (this.IsExpanded) { return; }

            DOTween.Sequence()
                .Append(this.autocompleteRoot.DOSizeDelta(this.opendSize, this.openCloseTweenDuration))
                .OnUpdate(() => {
                    LayoutRebuilder.MarkLayoutForRebuild(this.autocompleteRoot);
                })
                .AppendInterval(this.openCloseTweenDuration) // DOTween.onComplete execute before layout completely rebuilded
                .OnComplete(this.Opened.Invoke)
                .Play();
        }

        public void Refresh() {
            // An empty place clears the field and the list, raises OnPlaceSelected and closes the
            // panel.
            this.SetPlace(new GeocodingResult());
        }

        private IEnumerator GetLocation() {
            Input.location.Start();

            // Up to 20 one-second waits, so roughly 20 seconds before initialization is given up.
            var maxWait = 20;
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0) {
                yield return new WaitForSeconds(1f);
                maxWait--;
            }

            // A service still initializing after the wait, or one that never started because
            // location is off, is treated like a failure, and it is stopped in each case.
            if (Input.location.status == LocationServiceStatus.Failed || Input.location.status == LocationServiceStatus.Initializing || Input.location.status == LocationServiceStatus.Stopped) {
                ToastManager.Instance.ShowToast(LocalizationService.Instance.GetTextByKey("LocationServiceDisabledMessage"));
                Input.location.Stop();
                yield break;
            }

            // The service is stopped right after lastData is read. The geocoding reply comes later
            // and is applied through SetPlace.
            GeocodingService.GetPlaceByLocation(Input.location.lastData.latitude, Input.location.lastData.longitude).Then(pl => { this.SetPlace(pl); });
            Input.location.Stop();

            yield break;
        }
    }
}
