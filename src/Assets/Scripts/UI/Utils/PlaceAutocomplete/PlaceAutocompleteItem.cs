/*
 * Shows one autocomplete prediction as a button label. When clicked, it passes the stored
 * prediction to the callback given to Init.
 */
namespace Assets.Scripts.UI.Utils.PlaceAutocomplete {
    using System;
    using Common.Services.Google.Models;
    using Extensions;
    using UnityEngine;
    using UnityEngine.UI;

    public class PlaceAutocompleteItem : MonoBehaviour {
        [SerializeField]
        private Text descriptionLabel;
        [SerializeField]
        private Button button;

        private AutocompletePrediction prediction = new AutocompletePrediction();

        public void Init(AutocompletePrediction pred, Action<AutocompletePrediction> clickAction) {
            this.prediction = pred;
            this.descriptionLabel.text = this.prediction.Description;
            // The prediction is captured through the field, and each Init call adds another click
            // listener to the same button.
            this.button.onClick.AddListener(() => {
                clickAction.Invoke(this.prediction);
            });
        }
    }
}
