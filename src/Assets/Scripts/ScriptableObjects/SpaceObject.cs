/*
 * Defines a data asset, created from the Space Objects/New editor menu, holding an id, type
 * string, gradient color and sprite.
 */
using UnityEngine;

namespace Assets.Scripts.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New space object", menuName = "Space Objects/New")]
    public class SpaceObject : ScriptableObject
    {
        public string id;
        public string type;
        public Color GradientColor;
        public Sprite image;
    }
}
