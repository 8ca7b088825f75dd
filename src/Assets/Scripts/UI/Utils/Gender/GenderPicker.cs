using System;
using Assets.Scripts.Common.Services.API.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils.Gender
{
    /// <summary>
    /// Male and female toggles; with neither on, the gender is NotSpecified.
    /// </summary>
    public class GenderPicker : MonoBehaviour
    {
        [SerializeField] private Toggle maleToggle;
        [SerializeField] private Toggle femaleToggle;

        public Action<UserGender> OnGenderChaged { get; set; }

        private void Awake()
        {
            maleToggle.onValueChanged.AddListener(isOn => Changed(isOn, femaleToggle));
            femaleToggle.onValueChanged.AddListener(isOn => Changed(isOn, maleToggle));
        }

        public void Init(UserGender gender)
        {
            maleToggle.isOn = gender == UserGender.Male;
            femaleToggle.isOn = gender == UserGender.Female;
        }

        public UserGender GetGender()
        {
            if (maleToggle.isOn) return UserGender.Male;
            if (femaleToggle.isOn) return UserGender.Female;
            return UserGender.NotSpecified;
        }

        private void Changed(bool isOn, Toggle other)
        {
            if (isOn)
            {
                other.isOn = false;
            }
            OnGenderChaged?.Invoke(GetGender());
        }
    }
}
