/*
 * Lists the horoscope subjects, creating one prefab instance per shared subject the first time the
 * screen finishes navigating in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.UI.Base;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class HoroscopeSubjectsScreen : BaseScreen
    {
        [SerializeField] private RectTransform container;
        [SerializeField] private HoroscopeSubject horoscopeSubjectPrefab;
        public Action<string> GetHoroscope { get; set; }
        List<HoroscopeSubject> existSubjects = new List<HoroscopeSubject>();

        protected override void OnNavigationComplete()
        {
            // Each visit starts scrolled to the top.
            container.parent.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1f;
            // Entries are built only once, so subjects added to the shared list later are not
            // shown.
            if (!existSubjects.Any())
            {
                foreach (var subject in SharedContent.Instance.HoroscopeSubjects)
                {
                    var instance = Instantiate(horoscopeSubjectPrefab, container);
                    instance.Init(subject, GetHoroscope);
                    existSubjects.Add(instance);
                }
            }
        }
    }
}
