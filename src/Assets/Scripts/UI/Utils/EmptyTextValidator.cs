/*
 * Fails when the field's text is null or empty, writing a localized message, fetched once at
 * construction, to the field's error label.
 */
namespace Assets.Scripts.UI.Utils
{
    public class EmptyTextValidator : BaseTextValidator, ITextValidator
    {
        private readonly string errorMessage;

        public EmptyTextValidator()
        {
            errorMessage = LocalizationService.Instance.GetTextByKey("EmptyTextFieldMessage");
        }

        public bool IsTextValid()
        {
            if (string.IsNullOrEmpty(inputField.InputField.GetText()))
            {
                inputField.validationErrorLabel.text = errorMessage;
                return false;
            }

            return true;
        }
    }
}
