/*
 * When a submit event reaches this input field, the linked button is clicked, with simulated
 * pointer enter and exit around the click so the button shows its highlight for highlightDuration.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI {
	[RequireComponent (typeof (InputField))]
	[AddComponentMenu ("UI/Extensions/Return Key Trigger")]
	public class ReturnKeyTriggersButton : MonoBehaviour, ISubmitHandler {

		private EventSystem _system;
		public Button button;
		private bool highlight = true;
		public float highlightDuration = 0.2f;

		void Start () {

			_system = EventSystem.current;

		} 

		private void RemoveHighlight () {

			button.OnPointerExit (new PointerEventData (_system));

		} 

		public void OnSubmit (BaseEventData eventData) {

			if (highlight)
				button.OnPointerEnter (new PointerEventData (_system));

			button.OnPointerClick (new PointerEventData (_system));

			// Invoke looks the method up by name, so renaming RemoveHighlight would stop the exit
			// from firing.
			if (highlight)
				Invoke ("RemoveHighlight", highlightDuration);

		} 
	}
}
