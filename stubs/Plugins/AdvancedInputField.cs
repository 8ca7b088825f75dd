// Stand-in for the AdvancedInputField plugin (namespace AdvancedInputFieldPlugin): an input field that
// holds its text and placeholder and raises the plugin's events; there is no native keyboard here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdvancedInputFieldPlugin
{
    public enum EndEditReason { KEYBOARD_DONE, KEYBOARD_CANCEL, KEYBOARD_NEXT, USER_DESELECT, PROGRAMMATIC_DESELECT, NativeCallback }
    public enum KeyboardState { Hidden, Pending_Show, Visible, Pending_Hide }

    public class AdvancedInputField : Selectable
    {
        [Serializable] public class EndEditEvent : UnityEvent<string, EndEditReason> { }
        [Serializable] public class ValueChangedEvent : UnityEvent<string> { }
        [Serializable] public class SelectionChangedEvent : UnityEvent<bool> { }

        [SerializeField] private string text = string.Empty;
        [SerializeField] private string placeHolderText = string.Empty;

        public EndEditEvent OnEndEdit { get; } = new EndEditEvent();
        public ValueChangedEvent OnValueChanged { get; } = new ValueChangedEvent();
        public SelectionChangedEvent OnSelectionChanged { get; } = new SelectionChangedEvent();
        public bool Initialized { get; private set; }
        public bool Selected { get; private set; }
        public string PlaceHolderText { get => placeHolderText; set => placeHolderText = value ?? string.Empty; }

        /// <summary>What the field shows: the text, or the placeholder while it is empty.</summary>
        public string RenderedText => string.IsNullOrEmpty(text) ? placeHolderText : text;

        private void Awake() => Initialized = true;

        public string GetText() => text;

        public void SetText(string value, bool invokeTextChangeEvent = false)
        {
            text = value ?? string.Empty;
            if (invokeTextChangeEvent) OnValueChanged.Invoke(text);
        }

        /// <summary>A user's edit: select the field, type the text, press done.</summary>
        public void Type(string value)
        {
            Selected = true;
            OnSelectionChanged.Invoke(true);
            SetText(value, true);
            Selected = false;
            OnEndEdit.Invoke(text, EndEditReason.KEYBOARD_DONE);
            OnSelectionChanged.Invoke(false);
        }
    }

    public class NativeKeyboard
    {
        public KeyboardState State { get; internal set; } = KeyboardState.Hidden;
    }

    public static class NativeKeyboardManager
    {
        public delegate void OnKeyboardHeightChangedHandler(int keyboardHeight);

        private static readonly List<OnKeyboardHeightChangedHandler> listeners = new List<OnKeyboardHeightChangedHandler>();
        public static NativeKeyboard Keyboard { get; } = new NativeKeyboard();
        /// <summary>
        /// Listeners are only stored and never called in this stub, and the keyboard state stays
        /// Hidden. The plugin calls these listeners with the native keyboard's height as the
        /// keyboard shows, resizes or hides.
        /// </summary>
        public static void AddKeyboardHeightChangedListener(OnKeyboardHeightChangedHandler listener) => listeners.Add(listener);
        public static void RemoveKeyboardHeightChangedListener(OnKeyboardHeightChangedHandler listener) => listeners.Remove(listener);
    }
}
