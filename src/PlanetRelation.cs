/*
 * Colors the two ends of a planet relation and keeps references to the two planet images it links,
 * which callers read through LeftPlanet and RightPlanet.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlanetRelation : MonoBehaviour
{
    [SerializeField] private Image left;
    [SerializeField] private Image right;

    public Image RightPlanet { get; private set; }
    public Image LeftPlanet { get; private set; }

    public void SetColors(Color leftColor, Color rightColor, Image leftPlanet, Image rightPlanet)
    {
        left.color = leftColor;
        right.color = rightColor;
        LeftPlanet = leftPlanet;
        RightPlanet = rightPlanet;
    }
}
