/*
 * Holds an accordion group's transition settings: whether sections switch instantly or tween, and
 * how long a tween lasts. Because of RequireComponent, Unity adds a vertical layout group, a
 * content size fitter and a toggle group to the same object.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    public class Accordion : MonoBehaviour
    {

        public enum Transition
        {
            Instant,
            Tween
        }

        /// <summary>
        /// Both settings are serialized so they can be set in the inspector; this one defaults to
        /// Instant.
        /// </summary>
        [SerializeField] private Transition m_Transition = Transition.Instant;

        public Transition transition
        {
            get
            {
                return m_Transition;
            }
            set
            {
                m_Transition = value;
            }
        }

        public float transitionDuration
        {
            get
            {
                return m_TransitionDuration;
            }
            set
            {
                m_TransitionDuration = value;
            }
        }

        /// <summary>
        /// Defaults to 0.3.
        /// </summary>
        [SerializeField]
        private float m_TransitionDuration = 0.3F;

      
    }
}
