using UnityEngine;

namespace Assets.Scripts.ScriptableObjects
{
    /// <summary>
    /// Asset with a zodiac sign's display name and its two images.
    /// </summary>
    [CreateAssetMenu(fileName = "New zodiac sign", menuName = "Space Objects/New sign")]
    public class ZodiacSign : ScriptableObject
    {
        public string SignName;
        public Sprite WhiteImage;
        public Sprite GoldImage;
    }
}
