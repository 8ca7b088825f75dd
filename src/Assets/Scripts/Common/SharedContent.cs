/*
 * Awake sets the static Instance, reads a JSON text asset into ContentData and builds the shared
 * assets from it. Those assets are signs in the file's order, planets, gender icons, a gradient
 * and a background colour. The images it makes are Sprites that carry only a name. The session
 * lists start empty for other code to fill, and RefreshData empties four of them. Anything reading
 * Instance must run after this Awake.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.Common.Services.API.Models.Responses;
using Assets.Scripts.ScriptableObjects;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// App-wide store: the session's profile and cached lists, and the assets the screens share (signs
    /// in zodiac order, planets, gender icons, the score gradient), read from Resources/Data/SharedContent.
    /// </summary>
    public class SharedContent : MonoBehaviour
    {
        /// <summary>
        /// Each Awake overwrites this, so with more than one instance the last to wake is the one
        /// returned.
        /// </summary>
        public static SharedContent Instance { get; private set; }

        public UserProfileModel UserProfile { get; set; }
        /// <summary>
        /// Created empty so readers never get null; the setter is private, so other code changes
        /// the lists in place.
        /// </summary>
        public List<MatchingWithUserModel> UsersMatchings { get; private set; } = new List<MatchingWithUserModel>();
        public List<MatchingWithCelebretyModel> MatchingWithCelebretyModels { get; private set; } = new List<MatchingWithCelebretyModel>();
        public List<MatchingDetailsWithCelebretyResponse> CelebretiesMatchings { get; private set; } = new List<MatchingDetailsWithCelebretyResponse>();
        public List<HoroscopeModel> Horoscopes { get; private set; } = new List<HoroscopeModel>();
        public List<HoroscopeSubjectModel> HoroscopeSubjects { get; private set; } = new List<HoroscopeSubjectModel>();
        public Dictionary<long, List<PersonModel>> CelebretiesInBundles { get; private set; } = new Dictionary<long, List<PersonModel>>();

        public List<ZodiacSign> Signs { get; private set; }
        public List<SpaceObject> Planets { get; private set; }
        public Sprite[] GenderIcons { get; private set; }
        public Gradient Gradient { get; private set; }
        public Color ApplicationBgColor { get; private set; }

        private void Awake()
        {
            Instance = this;
            // The path is relative to a Resources folder and has no file extension.
            var data = JsonConvert.DeserializeObject<ContentData>(Resources.Load<TextAsset>("Data/SharedContent").text);

            // Each entry becomes a runtime ZodiacSign. Its name is used for the asset name, the
            // display name and the sprite names, so an entry "Leo" gives sprites "Leo_white" and
            // "Leo_gold".
            Signs = data.Signs.Select(name =>
            {
                var sign = ScriptableObject.CreateInstance<ZodiacSign>();
                sign.name = name;
                sign.SignName = name;
                sign.WhiteImage = new Sprite { name = name + "_white" };
                sign.GoldImage = new Sprite { name = name + "_gold" };
                return sign;
            }).ToList();

            Planets = data.Planets.Select(p =>
            {
                var planet = ScriptableObject.CreateInstance<SpaceObject>();
                planet.name = p.Id;
                planet.id = p.Id;
                planet.type = p.Type;
                // The colour array is converted by ToColor below.
                planet.GradientColor = p.Color.ToColor();
                planet.image = new Sprite { name = p.Id };
                return planet;
            }).ToList();

            // UserGender's rule that (int)gender - 1 picks the icon means entry 0 must be the Male
            // icon and entry 1 the Female one.
            GenderIcons = data.GenderIcons.Select(name => new Sprite { name = name }).ToArray();
            // Only colour keys come from the data; each key's Time sets where on the 0-1 range its
            // colour sits.
            Gradient = new Gradient { colorKeys = data.Gradient.Select(k => new GradientColorKey(k.Color.ToColor(), k.Time)).ToArray() };
            ApplicationBgColor = data.ApplicationBgColor.ToColor();
        }

        /// <summary>
        /// Drops the cached lists that depend on the profile, after the profile changed.
        /// </summary>
        public void RefreshData()
        {
            // HoroscopeSubjects, CelebretiesInBundles and UserProfile are left as they are.
            UsersMatchings.Clear();
            MatchingWithCelebretyModels.Clear();
            CelebretiesMatchings.Clear();
            Horoscopes.Clear();
        }

        private class ContentData
        {
            public List<string> Signs;
            public List<PlanetData> Planets;
            public List<string> GenderIcons;
            public List<GradientKeyData> Gradient;
            /// <summary>
            /// Three or four numbers (RGB with optional alpha), in the form ToColor reads.
            /// </summary>
            public float[] ApplicationBgColor;
        }

        private class PlanetData
        {
            public string Id;
            public string Type;
            public float[] Color;
        }

        private class GradientKeyData
        {
            public float Time;
            public float[] Color;
        }
    }

    internal static class ColorData
    {
        /// <summary>
        /// Needs at least three entries. A missing fourth means alpha 1, so [1, 0.5, 0] gives
        /// Color(1, 0.5, 0, 1).
        /// </summary>
        public static Color ToColor(this float[] rgba) => new Color(rgba[0], rgba[1], rgba[2], rgba.Length > 3 ? rgba[3] : 1);
    }
}
