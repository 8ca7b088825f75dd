/*
 * Draws an astrological chart on a UI canvas and animates it in stages. Each Draw call first
 * clears the previous chart. It then derives a rotation offset from the chart's ascendant and ring
 * radii from the screen width, and instantiates sign icons, house sectors, planet icons and
 * relation lines under the serialized containers, recording signs, planets and lines in lists.
 * AnimateMap reads those lists, so it must run after a Draw call. Its coroutines fade and scale
 * the recorded objects on a timed schedule, and ShowRelations then cycles the lines until ResetMap
 * stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Services.API.Models.Horoscope;
using Assets.Scripts.ScriptableObjects;
using Assets.Scripts.UI.Utils.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Utils
{
    public class NatalMap : MonoBehaviour
    {
        [SerializeField]
        [Header("Prefabs")]
        [Space(10)]
        private RectTransform natalMapItemPrefab;
        [SerializeField]
        private PlanetRelation planetRelationPrefab;
        [SerializeField]
        private Image housePrefab;
        [SerializeField]
        [Header("Containers")]
        private Transform planetsAndRelationsContainer;
        [SerializeField]
        private Transform housesContainer;
        [SerializeField]
        private Transform zodiacSignsContainer;
        [SerializeField]
        private Transform zodiacSignsBackgroundContainer;
        [SerializeField]
        [Space(10)]
        private CanvasGroup housesCG;
        [SerializeField]
        private CanvasGroup backgroundCG;
        /// <summary>
        /// Ring radii as fractions of the screen width, via GetRadius; for example, 0.27 on a
        /// 1080-pixel-wide screen gives 291.6.
        /// </summary>
        private float planetsRadiusRate = 0.27f;
        private float signsRadiusRate = 0.36f;
        /// <summary>
        /// Multiplier on elapsed time in the fade coroutines; FadeOne with speed s takes about 1.01
        /// / s seconds.
        /// </summary>
        [SerializeField]
        [Space(10)]
        private float speedRate;
        /// <summary>
        /// Tint that planets cross-fade to after appearing, and return to after each highlighted
        /// relation.
        /// </summary>
        [SerializeField]
        private Color planetsDarknessColor;
        private float planetsOrbitRadius;
        private float signsOrbitRadius;
        /// <summary>
        /// Degrees added to every longitude so the ascendant lands at 95 degrees on the screen
        /// circle.
        /// </summary>
        private float zeroOffsetAccordingAsc;
        private CanvasScaler scaler;
        /// <summary>
        /// A single instance is yielded by every fade loop, so frames don't allocate a new wait
        /// object.
        /// </summary>
        private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        private NatalChartModel horoscopeModel;
        /// <summary>
        /// Lines in the order ShowRelations cycles through them, covering both charts of a couple
        /// map.
        /// </summary>
        private List<PlanetRelation> paintedRelations = new List<PlanetRelation>();
        /// <summary>
        /// Sign canvas groups, re-sorted by PlaceZodiacSigns so that AnimateMap can fade them in
        /// with staggered delays.
        /// </summary>
        private List<CanvasGroup> placedSigns = new List<CanvasGroup>();
        /// <summary>
        /// Planet canvas groups gathered from every PlacePlanets call, then faded and darkened
        /// together by AnimateMap.
        /// </summary>
        private List<CanvasGroup> placedPlanets = new List<CanvasGroup>();
        private void Awake()
        {
            // GetRadius reads this scaler, so a CanvasScaler must exist in the scene before any
            // Draw call.
            scaler = FindObjectOfType<CanvasScaler>();
        }

        public void DrawPersonalMap(NatalChartModel natalHoroscope)
        {
            ResetMap();
            horoscopeModel = natalHoroscope;
            // First throws if the chart has no angle with Id "Asc". Example: an ascendant at
            // longitude 200 gives an offset of -105, so a planet at longitude 200 is drawn at 95
            // degrees, a little below the left horizontal.
            NatalMapItem ascendant = horoscopeModel.Angles.First(x => x.Id == "Asc");
            zeroOffsetAccordingAsc = 95f - ascendant.Lon;
            // The planet radius is set before PlaceHouses because the house numbers are placed on
            // that ring.
            planetsOrbitRadius = GetRadius(planetsRadiusRate);
            signsOrbitRadius = GetRadius(signsRadiusRate);
            PlaceZodiacSigns();
            PlaceHouses();
            List<Image> placedImages = PlacePlanets();
            ProcessRelations(placedImages);
            // ShowRelations later walks paintedRelations by index, so the list order after this
            // call decides the order in which lines are highlighted.
            paintedRelations.Shuffle();
        }

        public void DrawCoupleMap(SynastryHoroscopeModel model)
        {
            ResetMap();
            // Signs and houses come from the first chart only, and NatalCharts needs at least two
            // entries.
            horoscopeModel = model.NatalCharts[0];
            NatalMapItem ascendant = horoscopeModel.Angles.First(x => x.Id == "Asc");
            zeroOffsetAccordingAsc = 95f - ascendant.Lon;
            planetsOrbitRadius = GetRadius(planetsRadiusRate);
            signsOrbitRadius = GetRadius(signsRadiusRate);
            PlaceZodiacSigns();
            PlaceHouses();
            // The first chart's planets sit on an inner ring (rate 0.235) and the second chart's
            // on an outer ring (0.32), with house numbers between them at 0.27. Relations are
            // built per chart, so lines only join planets of the same chart.
            planetsOrbitRadius = GetRadius(planetsRadiusRate - 0.035f);
            List<Image> placedImages = PlacePlanets();
            ProcessRelations(placedImages);
            horoscopeModel = model.NatalCharts[1];
            planetsOrbitRadius = GetRadius(planetsRadiusRate + 0.05f);
            placedImages = PlacePlanets();
            ProcessRelations(placedImages);
            paintedRelations.Shuffle();
        }

        public void ResetMap()
        {
            // Coroutines are stopped first so that no fade, scale or ShowRelations loop keeps
            // touching objects that are about to be removed.
            StopAllCoroutines();
            backgroundCG.alpha = 0;
            housesCG.alpha = 0;
            paintedRelations.Clear();
            placedSigns.Clear();
            placedPlanets.Clear();
            housesContainer.RemoveChildren();
            planetsAndRelationsContainer.RemoveChildren();
            zodiacSignsContainer.RemoveChildren();
            // PlaceZodiacSigns rotates the background relative to its current rotation, so it must
            // start from identity or the offsets would add up across draws.
            zodiacSignsBackgroundContainer.rotation = Quaternion.identity;
        }

        private void PlaceHouses()
        {
            // Strips the prefix so Ids become plain numbers; this edits the model itself, and
            // repeating it on already stripped Ids changes nothing.
            horoscopeModel.Houses.ForEach(h => h.Id = h.Id.Replace("House", ""));
            float houseSize = 0;
            // Ids sort as strings, giving 1, 10, 11, 12, 2 and so on. House 1 still comes first,
            // which matters because it sets houseSize for the rest.
            foreach (NatalMapItem house in horoscopeModel.Houses.OrderBy(x => x.Id))
            {
                float angle;
                if (house.Id == "1")
                {
                    // houseSize is the rotation shift that puts house 1 at 90 degrees, and each
                    // later house keeps its longitude distance from house 1. Example: house 1 at
                    // longitude 100 gives a shift of 10, so a house at 130 is rotated 120 degrees.
                    houseSize = house.Lon - 90;
                    angle = 90;
                }
                else
                {
                    angle = house.Lon - houseSize;
                }

                Image newHouse = Instantiate(housePrefab, housesContainer);
                newHouse.rectTransform.Rotate(Vector3.forward, angle);
                // The fill fraction is the house's arc over a full circle, minus 0.0025 (about 0.9
                // degrees) to leave a small gap between neighbouring sectors.
                newHouse.GetComponent<Image>().fillAmount = (house.Size / 360f) - 0.0025f;
                Text houseText = newHouse.GetComponentInChildren<Text>();
                houseText.text = house.Id;
                // Counter-rotating the label cancels the sector's rotation, so the number stays
                // upright.
                houseText.rectTransform.Rotate(Vector3.forward, -angle);
                // Moves the label to the middle of its sector on the planet ring, using the same
                // sine and cosine mapping as the planets.
                float houseTextOffsetAngle = (house.Size / 2 + angle) * Mathf.Deg2Rad;
                Vector2 positionOffset = new Vector2(Mathf.Sin(-houseTextOffsetAngle), Mathf.Cos(-houseTextOffsetAngle)) * planetsOrbitRadius;
                houseText.rectTransform.position = (Vector2) houseText.rectTransform.position + positionOffset;
                newHouse.name = house.Id;
            }
        }

        private List<Image> PlacePlanets()
        {
            // Only this call's planets are returned, so ProcessRelations links planets of one
            // chart, while placedPlanets accumulates them for animation.
            List<Image> instantiatedPlanets = new List<Image>();
            Vector2 planetsContainerPosition = planetsAndRelationsContainer.position;
            foreach (NatalMapItem planet in horoscopeModel.Objects)
            {
                // Objects without a matching entry in SharedContent's planet list are skipped, so
                // the returned list holds only drawable planets.
                SpaceObject planetData = SharedContent.Instance.Planets.FirstOrDefault(x => x.id == planet.Id);
                if (planetData != null)
                {
                    RectTransform newPlanet = Instantiate(natalMapItemPrefab, planetsAndRelationsContainer);
                    float angle = (zeroOffsetAccordingAsc + planet.Lon) * Mathf.Deg2Rad;
                    // Angle 0 points up and positive angles turn counterclockwise: 90 degrees
                    // gives (-1, 0), to the left of the container.
                    Vector2 positionOffset = new Vector2(Mathf.Sin(-angle), Mathf.Cos(-angle)) * planetsOrbitRadius;
                    newPlanet.position = planetsContainerPosition + positionOffset;
                    // The name is the planet Id, and CreateRelationBetweenPlanets finds planets by
                    // this name.
                    newPlanet.name = planet.Id;
                    Image planetImg = newPlanet.GetComponent<Image>();
                    planetImg.sprite = planetData.image;
                    instantiatedPlanets.Add(planetImg);
                    placedPlanets.Add(newPlanet.GetComponent<CanvasGroup>());
                }
            }

            return instantiatedPlanets;
        }

        private float GetRadius(float radiusRate)
        {
            // The reference width cancels out, so the result is Screen.width times the rate.
            return scaler.referenceResolution.x * (Screen.width / scaler.referenceResolution.x) * radiusRate;
        }

        private void PlaceZodiacSigns()
        {
            Vector2 natalMapItemSize = new Vector2(25, 25);
            Vector2 zodiacsContainerPosition = zodiacSignsContainer.position;
            // Sign i is drawn where a planet at longitude 30 * i + 10 would be drawn.
            float ascOffsetAngle = zeroOffsetAccordingAsc + 10;
            for (int i = 0; i < SharedContent.Instance.Signs.Count; i++)
            {
                RectTransform newSign = Instantiate(natalMapItemPrefab, zodiacSignsContainer);
                float angle = (ascOffsetAngle + i * 30) * Mathf.Deg2Rad;
                Vector2 positionOffset = new Vector2(Mathf.Sin(-angle), Mathf.Cos(-angle)) * signsOrbitRadius;
                newSign.position = zodiacsContainerPosition + positionOffset;
                newSign.sizeDelta = natalMapItemSize;
                // The on-screen angle in degrees is stored as the name so the list can be sorted
                // by it below.
                newSign.name = (angle * Mathf.Rad2Deg).ToString();
                newSign.GetComponent<Image>().sprite = SharedContent.Instance.Signs[i].WhiteImage;
                placedSigns.Add(newSign.GetComponent<CanvasGroup>());
            }

            // Sorting by descending angle makes AnimateMap fade the signs in clockwise, starting
            // from the highest angle.
            placedSigns = placedSigns.OrderByDescending(x => float.Parse(x.name)).ToList();
            // The background ring turns by the same offset so that it lines up with the placed
            // sign icons.
            zodiacSignsBackgroundContainer.Rotate(Vector3.forward, ascOffsetAngle);
        }

        private void ProcessRelations(List<Image> planets)
        {
            // Colors are keyed by planet Id. The three relation kinds below are drawn identically
            // and differ only in which model list supplies them.
            List<KeyValuePair<string, Color>> planetsColors = SharedContent.Instance.Planets.Select(x => new KeyValuePair<string, Color>(x.id, x.GradientColor)).ToList();
            foreach (string[] harmonizing in horoscopeModel.Relations.Harmonizing)
            {
                CreateRelationBetweenPlanets(harmonizing, planets, planetsColors);
            }

            foreach (string[] blending in horoscopeModel.Relations.Blending)
            {
                CreateRelationBetweenPlanets(blending, planets, planetsColors);
            }

            foreach (string[] discordant in horoscopeModel.Relations.Discordant)
            {
                CreateRelationBetweenPlanets(discordant, planets, planetsColors);
            }
        }

        private void CreateRelationBetweenPlanets(string[] relation, List<Image> planets, List<KeyValuePair<string, Color>> planetsColors)
        {
            // The first two entries of each relation are planet Ids, and the relation is skipped
            // when either planet wasn't drawn.
            Image leftPlanet = planets.FirstOrDefault(p => p.name == relation[0]);
            Image rightPlanet = planets.FirstOrDefault(p => p.name == relation[1]);
            if (leftPlanet == null || rightPlanet == null)
            {
                return;
            }

            float dist = Vector2.Distance(leftPlanet.GetComponent<RectTransform>().anchoredPosition, rightPlanet.GetComponent<RectTransform>().anchoredPosition);
            // Planets less than 30 units apart get no line.
            if (dist < 30)
            {
                return;
            }

            PlanetRelation relationToPaint = Instantiate(planetRelationPrefab, planetsAndRelationsContainer);
            relationToPaint.transform.position = leftPlanet.transform.position;
            RectTransform rt = relationToPaint.GetComponent<RectTransform>();
            // The line is 2 units thick and as long as the gap; it starts at the left planet and
            // is turned to face the right one. Zero scale hides it until ShowRelations scales it
            // up.
            rt.sizeDelta = new Vector2(dist, 2);
            rt.right = rightPlanet.rectTransform.position - rt.position;
            rt.localScale = Vector3.zero;
            // First can't fail here, because both planets were placed only after a match in this
            // same planet list.
            Color leftColor = planetsColors.First(x => x.Key == leftPlanet.name).Value;
            Color rightColor = planetsColors.First(x => x.Key == rightPlanet.name).Value;
            relationToPaint.SetColors(leftColor, rightColor, leftPlanet, rightPlanet);
            paintedRelations.Add(relationToPaint);
        }

        public void AnimateMap()
        {
            // Schedule: houses start at once, the background after 0.5 s, and the signs are
            // staggered over the first second (12 signs start 1/12 s apart). Planets fade in from
            // 1 s, darken at 2.5 s, and relations begin at 5 s.
            StartCoroutine(FadeOne(housesCG, true, speedRate));
            StartCoroutine(FadeOne(backgroundCG, true, speedRate, 0.5f));
            for (int i = 0; i < placedSigns.Count; i++)
            {
                StartCoroutine(FadeOne(placedSigns[i], true, speedRate * 2, (1 / (float)placedSigns.Count) * i));
            }

            StartCoroutine(FadeGroup(placedPlanets, true, speedRate * 2, 1f));
            StartCoroutine(FillGroupByColor(placedPlanets.Select(x => x.GetComponent<Image>()).ToList(), planetsDarknessColor, speedRate, 2.5f));
            StartCoroutine(ShowRelations(5f));
        }

        private IEnumerator FadeOne(CanvasGroup cg, bool isFadeIn, float speed = 1, float startDelay = 0)
        {
            float evaluation = 0;
            int from = isFadeIn ? 0 : 1;
            int to = isFadeIn ? 1 : 0;
            // Alpha is set to the start value before the delay, so the object stays hidden or
            // shown during the wait.
            cg.alpha = from;
            yield return new WaitForSeconds(startDelay);
            // Lerp clamps its factor, so running past 1 ends exactly on the target alpha.
            while (evaluation < 1.01f)
            {
                evaluation += Time.deltaTime * speed;
                cg.alpha = Mathf.Lerp(from, to, evaluation);
                yield return waitForEndOfFrame;
            }
        }

        private IEnumerator FadeGroup(List<CanvasGroup> group, bool isFadeIn, float speed = 1, float startDelay = 0)
        {
            float evaluation = 0;
            int from = isFadeIn ? 0 : 1;
            int to = isFadeIn ? 1 : 0;
            // Unlike FadeOne, this leaves the alphas as they are until the delay ends.
            yield return new WaitForSeconds(startDelay);
            while (evaluation < 1.01f)
            {
                evaluation += Time.deltaTime * speed;
                foreach (CanvasGroup g in group)
                {
                    g.alpha = Mathf.Lerp(from, to, evaluation);
                }
                yield return waitForEndOfFrame;
            }
        }

        protected IEnumerator ChangeScale(RectTransform transform, Vector2 targetScale, float speed = 1, Action onFinished = null)
        {
            float evaluation = 0;
            // Each frame moves the scale a growing fraction toward the target, easing out; once
            // evaluation reaches 1 the scale equals the target. With speed 4 this takes about 0.28
            // seconds.
            transform.localScale = Vector3.zero;
            while (evaluation <= 1.1f)
            {
                evaluation += Time.deltaTime * speed;
                transform.localScale = Vector2.Lerp(transform.localScale, targetScale, evaluation);
                yield return null;
            }

            if (onFinished != null)
            {
                // The callback runs one second after the scale finishes.
                yield return new WaitForSeconds(1f);
                onFinished();
            }
        }

        private IEnumerator FillGroupByColor(List<Image> group, Color targetColor, float speed = 1, float startDelay = 0)
        {
            yield return new WaitForSeconds(startDelay);
            foreach (Image img in group)
            {
                // The speed argument is passed as the cross-fade duration in seconds;
                // ignoreTimeScale is false and alpha is not faded.
                img.CrossFadeColor(targetColor, speed, false, false);
            }
        }

        private IEnumerator ShowRelations(float startDelay = 0)
        {
            int cnt = 0;
            yield return new WaitForSeconds(startDelay);
            // A loop that only ResetMap, StopAllCoroutines or an empty relation list ends. A
            // destroyed (null) relation makes cnt stop advancing and the loop spin without yielding.
            while (paintedRelations.Count > 0)
            {
                // Modulo wraps cnt so the list is cycled endlessly, one line every two seconds.
                PlanetRelation relation = paintedRelations[cnt % paintedRelations.Count];
                if (relation != null)
                {
                    // Moving the line and then its planets to the end of the sibling list draws
                    // them above the other lines and planets.
                    relation.transform.SetAsLastSibling();
                    relation.LeftPlanet.transform.SetAsLastSibling();
                    relation.RightPlanet.transform.SetAsLastSibling();
                    relation.LeftPlanet.CrossFadeColor(Color.white, 0.3f, false, false);
                    relation.RightPlanet.CrossFadeColor(Color.white, 0.3f, false, false);
                    CanvasGroup cg = relation.GetComponent<CanvasGroup>();
                    cg.alpha = 1;
                    // The line pops to full scale; a second later its planets return to the dark
                    // tint and the line fades out over about 0.34 s.
                    StartCoroutine(ChangeScale(relation.transform as RectTransform, Vector2.one, 4f, () =>
                    {
                        relation.LeftPlanet.CrossFadeColor(planetsDarknessColor, 0.3f, false, false);
                        relation.RightPlanet.CrossFadeColor(planetsDarknessColor, 0.3f, false, false);
                        StartCoroutine(FadeOne(cg, false, 3f));
                    }));

                    cnt++;
                    yield return new WaitForSeconds(2f);
                }
            }
        }
    }
}
