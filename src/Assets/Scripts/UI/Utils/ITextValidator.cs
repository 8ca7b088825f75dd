namespace Assets.Scripts.UI.Utils
{
    /// <summary>
    /// A rule a CustomInputField checks on end of edit. A failing validator writes its error to the
    /// field's validation label.
    /// </summary>
    public interface ITextValidator
    {
        void Init(CustomInputField inputField);
        bool IsTextValid();
    }
}
