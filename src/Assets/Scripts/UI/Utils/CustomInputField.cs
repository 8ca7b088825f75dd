/*
 * Wraps an AdvancedInputField with validation and keyboard avoidance. Validators added through
 * AddValidator run in order when editing ends or Validate is called. When avoidance is enabled and
 * both parent references are set, selecting the field waits for the native keyboard, scrolls the
 * parent down, then grows the layout's bottom padding until the field clears the keyboard;
 * deselecting restores the padding. Awake creates the validator list, so AddValidator must not run
 * before it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AdvancedInputFieldPlugin;
using Assets.Scripts.Common.Services.Notification;

namespace Assets.Scripts.UI.Utils {
    [RequireComponent(typeof(AdvancedInputField))]
    public class CustomInputField : MonoBehaviour
    {
        [SerializeField] public Text validationErrorLabel;
        
        [Header("Avoid Keyboard Overlapping")]
        [Tooltip("If TRUE - REQUIRE ScrollRect and LayoutGroup")]
        [SerializeField] private bool isShouldAvoid;
        [SerializeField] private ScrollRect parentScrollRect;
        [SerializeField] private LayoutGroup parentScrollRectContentLayoutGroup;

        public AdvancedInputField InputField { get; private set; }
        public bool IsTextValid { get; private set; }

        private List<ITextValidator> validators;
        
        private float keyboardHeightWhenVisible;
        private int defaultLayoutGroupBottomOffset;
        
        public void AddValidator(ITextValidator validator)
        {
            // The validator receives this component through Init before it joins the list.
            validator.Init(this);
            validators.Add(validator);
        }

        private void Awake()
        {
            InputField = GetComponent<AdvancedInputField>();
            validators = new List<ITextValidator>();
            InputField.OnSelectionChanged.AddListener(AvoidKeyboradOverlapping);
            InputField.OnEndEdit.AddListener(ValidateInputValue);
            AdvancedInputFieldPlugin.NativeKeyboardManager.AddKeyboardHeightChangedListener(OnKeyboardHeightChanged);
            // With no validators, the field counts as valid.
            IsTextValid = true;
        }

        private void OnKeyboardHeightChanged(int height)
        {
            // Keeps the last reported height. MoveInput reads it only after the keyboard state
            // becomes Visible.
            keyboardHeightWhenVisible = height;
        }

        private void OnDestroy()
        {
            // Clears the field's events and unregisters from the static keyboard manager, so the
            // manager no longer calls into this destroyed component.
            InputField.OnSelectionChanged.RemoveAllListeners();
            InputField.OnEndEdit.RemoveAllListeners();
            AdvancedInputFieldPlugin.NativeKeyboardManager.RemoveKeyboardHeightChangedListener(OnKeyboardHeightChanged);
        }

        private void ValidateInputValue(string value, EndEditReason reason = EndEditReason.NativeCallback)
        {
            // Stops at the first failing validator and only shows the label. If every validator
            // passes, the label is emptied and hidden.
            foreach (var validator in validators)
            {
                IsTextValid = validator.IsTextValid();
                
                if (!IsTextValid)
                {
                    validationErrorLabel.gameObject.SetActive(true);
                    return;
                }
            }
            
            // valid
            validationErrorLabel.text = string.Empty;
            validationErrorLabel.gameObject.SetActive(false);
        }

        public bool Validate()
        {
            ValidateInputValue(InputField.GetText());
            return IsTextValid;
        }

        private void AvoidKeyboradOverlapping(bool isSelected)
        {
            // Returns at once unless avoidance is enabled and both the scroll rect and the layout
            // group are set.
            if (parentScrollRect == null || parentScrollRectContentLayoutGroup == null || !isShouldAvoid)
                return;

            // An earlier MoveInput still waiting or adjusting stops here, so it adds no padding
            // after the padding is restored.
            StopAllCoroutines();

            if (isSelected)
            {
                // Saves the padding before MoveInput changes it, so deselecting can put it back.
                defaultLayoutGroupBottomOffset = parentScrollRectContentLayoutGroup.padding.bottom;
                StartCoroutine(MoveInput());
            }
            else
            {
                parentScrollRectContentLayoutGroup.padding.bottom = defaultLayoutGroupBottomOffset;
            }
        }

        private IEnumerator MoveInput()
        {
            // Polls every 0.2 seconds until the native keyboard reports Visible.
            while (NativeKeyboardManager.Keyboard.State != KeyboardState.Visible)
                yield return new WaitForSeconds(0.2f);
                
            // The field's transform y must reach this target. For example, a 600 keyboard, a 40
            // label and the 20 margin give 660.
            var neededVerticalOffset = keyboardHeightWhenVisible + validationErrorLabel.rectTransform.sizeDelta.y + 20;
            
            // First scrolls the list down by about 2 normalized units per second. This stops when
            // it reaches the bottom (0) or when the field rises above the target.
            while (parentScrollRect.verticalNormalizedPosition > 0 && transform.position.y < neededVerticalOffset)
            {
                parentScrollRect.verticalNormalizedPosition -= Time.deltaTime * 2;
                yield return null;
            }

            // If scrolling alone is not enough, bottom padding grows by 5 each frame until the
            // field reaches the target.
            while (transform.position.y < neededVerticalOffset)
            {
                parentScrollRectContentLayoutGroup.padding.bottom += 5;
                yield return null;
            }

        }
    }
}
