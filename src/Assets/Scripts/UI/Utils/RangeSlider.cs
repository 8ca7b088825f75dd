using System;
using UnityEngine;

namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// A slider with two handles between MinValue and MaxValue. Setting a handle keeps it inside the
    /// limits and on its side of the other handle, and raises its event. Until it is set, a handle
    /// stands at its end of the range, as on a fresh slider.
    /// </summary>
    public class RangeSlider : MonoBehaviour
    {
        public event Action<float> MinValueChanged;
        public event Action<float> MaxValueChanged;

        private float? selectedMin;
        private float? selectedMax;

        public float MinValue { get; set; }
        public float MaxValue { get; set; } = 1;

        public float SelectedMinValue
        {
            get { return selectedMin ?? MinValue; }
            set
            {
                selectedMin = Mathf.Clamp(value, MinValue, Math.Max(MinValue, Math.Min(MaxValue, SelectedMaxValue)));
                MinValueChanged?.Invoke(selectedMin.Value);
            }
        }

        public float SelectedMaxValue
        {
            get { return selectedMax ?? MaxValue; }
            set
            {
                selectedMax = Mathf.Clamp(value, Math.Min(MaxValue, Math.Max(MinValue, SelectedMinValue)), MaxValue);
                MaxValueChanged?.Invoke(selectedMax.Value);
            }
        }
    }
}
