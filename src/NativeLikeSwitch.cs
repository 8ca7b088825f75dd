/*
 * Animated on/off switch. Toggle flips the state, and UpdateGraphics dims or restores the label,
 * recolors the knob and slides it between the left and right ends over 0.15 seconds before raising
 * onValueChanged. Start applies the same to the serialized initial value.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Scripts.UI.Utils;

[RequireComponent(typeof(TouchGesture))]
public class NativeLikeSwitch : MonoBehaviour
{
	[SerializeField] private bool isOn;
	[SerializeField] private Image checkmark;
	[SerializeField] private Text label;
	[SerializeField] private Color onColor;
	[SerializeField] private Color offColor;
	
	[SerializeField] private TouchGesture swipeRecognizer;
	
	Vector2 onState = new Vector2(0.95f, 0.5f);
	Vector2 offState = new Vector2(0.05f, 0.5f);

	[Serializable] public class ToggleEvent : UnityEvent<bool> { }

	[SerializeField] public ToggleEvent onValueChanged;
	
	public bool IsOn => isOn;

	
	void Start ()
	{
		UpdateGraphics();
	}
	
	public void Toggle ()
	{
		isOn = !isOn;
		UpdateGraphics();
	}

	private void UpdateGraphics ()
	{
		label.CrossFadeAlpha(isOn ? 1 : 0.3f, 0, true);
		checkmark.color = isOn ? onColor : offColor;

		checkmark.rectTransform.DOPivot(isOn ? onState : offState, 0.15f);
		checkmark.rectTransform.DOAnchorMax(isOn ? onState : offState, 0.15f);
		checkmark.rectTransform.DOAnchorMin(isOn ? onState : offState, 0.15f);


        // The event fires on every update, including the one from Start, so listeners also get the
        // initial value.
        onValueChanged.Invoke(isOn);
	}
}
