/*
 * Base component for full-screen UI panels that switch between visible and hidden states. In Awake
 * it caches the CanvasGroup and may park the panel off to the left and schedule its deactivation.
 * It fetches an Animator when transitions are enabled, then publishes a RegisterScreenMessage so
 * listeners on MessageBroker learn of the screen. ChangeState either fires animator triggers or
 * moves the anchors directly. When hiding, it disables the GameObject after a short delay, and any
 * later state change cancels that pending disable.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Assets.Scripts.Common.Messages;
using Assets.Scripts.UI.Utils.Enums;

namespace Assets.Scripts.UI.Base
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasGroup))]
    public class BaseScreen : MonoBehaviour
    {
        /// <summary>
        /// Set to 0.5 seconds in Awake; subclasses can overwrite it through the protected setter.
        /// </summary>
        public float TransitionDuration { get; protected set; }
        public ScreenStates CurrentState { get; private set; }

        [SerializeField] private bool shouldHideOnStart;

        [Space(10), Header("Transition")] [SerializeField]
        private bool withTransition;

        private Animator animator;
        private RectTransform screenTransform;
        private CanvasGroup canvasGroup;

        private readonly Vector2 visibleMin = Vector2.zero;
        private readonly Vector2 visibleMax = Vector2.one;
        /// <summary>
        /// The hidden anchors span x from -1 to 0, one full parent width to the left, so the screen
        /// keeps its size but sits offscreen.
        /// </summary>
        private readonly Vector2 hiddenLeftMin = new Vector2(-1.0f, 0.0f);
        private readonly Vector2 hiddenLeftMax = new Vector2(0.0f, 1.0f);

        public CanvasGroup CanvasGroup => canvasGroup;

        public RectTransform ScreenTransform
        {
            get
            {
                // Fetched on first use and cached.
                if (screenTransform == null)
                {
                    screenTransform = GetComponent<RectTransform>();
                }

                return screenTransform;
            }
        }

        private void Awake()
        {
            TransitionDuration = 0.5f;

            canvasGroup = GetComponent<CanvasGroup>();

            if (shouldHideOnStart)
            {
                ScreenTransform.anchorMin = hiddenLeftMin;
                ScreenTransform.anchorMax = hiddenLeftMax;
                CurrentState = ScreenStates.Hidden;
                // The object stays active for one second before it is disabled; a ChangeState call
                // during that time cancels the pending Deactivate.
                MonoBehaviourExtensions.InvokeAction(this, Deactivate, 1f);
            }

            if (withTransition)
            {
                // An Animator is required when withTransition is set; without one, animator stays
                // null and the SetTrigger calls in ChangeState throw.
                animator = GetComponent<Animator>();
            }

            // Published last, after canvasGroup, the starting state and the animator are set up.
            MessageBroker.Default.Publish(new RegisterScreenMessage(this));
        }

        protected virtual void OnNavigationComplete()
        {
        }

        public virtual void ChangeState(ScreenStates newState, bool isReverse = false)
        {
            // Clears any pending Deactivate from an earlier hide, so a screen being shown again is
            // not disabled a moment later.
            MonoBehaviourExtensions.CancelInvokeAction(this, Deactivate);
            if (newState == ScreenStates.Hidden)
            {
                // The object stays active for 0.9 seconds after a hide request, so a hide
                // animation can still play.
                MonoBehaviourExtensions.InvokeAction(this, Deactivate, 0.9f);
            }
            else
            {
                Activate();
                canvasGroup.alpha = 1;
            }


            if (withTransition)
            {
                // Forward show fires "Show" and moves the screen to the top of the draw order;
                // reverse show fires "ShowRevers"; any hide fires "HideRevers" or "Hide" depending
                // on isReverse.
                if ((newState == ScreenStates.Visible) && !isReverse)
                {
                    animator.SetTrigger("Show");
                    ScreenTransform.SetAsLastSibling();
                }
                else
                {
                    if ((newState == ScreenStates.Visible) && isReverse)
                    {
                        animator.SetTrigger("ShowRevers");
                    }
                    else
                    {
                        animator.SetTrigger(isReverse ? "HideRevers" : "Hide");
                    }
                }
            }
            else
            {
                // Without an animator the anchors jump at once, and SetAsLastSibling draws the
                // screen above its siblings.
                ScreenTransform.anchorMin = (newState == ScreenStates.Visible) ? visibleMin : hiddenLeftMin;
                ScreenTransform.anchorMax = (newState == ScreenStates.Visible) ? visibleMax : hiddenLeftMax;
                ScreenTransform.SetAsLastSibling();
            }

            CurrentState = newState;
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void ChangeStateInEditor(int state)
        {
            // The int is cast straight to ScreenStates, so it must match the enum's underlying
            // values.
            ChangeState((ScreenStates) state);
        }
    }
}
