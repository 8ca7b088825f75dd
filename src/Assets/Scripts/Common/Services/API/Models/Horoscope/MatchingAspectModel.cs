/*
 * View model for one matching aspect, holding text, an integer percentage and two Unity Sprites;
 * it has no JSON bindings.
 */
using UnityEngine;

namespace Assets.Scripts.Common.Services.API.Models.Horoscope
{
    public class MatchingAspectModel
    {
        public string AspectTitle { get; set; }

        public string Description { get; set; }

        public int PercentagesValue { get; set; }

        public Sprite FirstPlanetImage { get; set; }

        public Sprite SecondPlanetImage { get; set; }
    }
}
