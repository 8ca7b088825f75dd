/*
 * Fails when the text length falls outside minimum to maximum inclusive, showing either a
 * caller-supplied message or a localized one formatted with both limits.
 */
namespace Assets.Scripts.UI.Utils
{
    public class LengthTextValidator : BaseTextValidator, ITextValidator
    {
        private readonly string errorMessage;
        private readonly int maximumLength;
        private readonly int minimumLength;

        public LengthTextValidator(int minLength = 2, int maxLength = 30, string errorMessage = null)
        {
            maximumLength = maxLength;
            minimumLength = minLength;
            // A null or empty message selects the localized default; with the defaults 2 and 30,
            // "a" (length 1) fails and so does an empty field.
            if (string.IsNullOrEmpty(errorMessage))
            {
                this.errorMessage = string.Format(LocalizationService.Instance.GetTextByKey("InvalidLengthMessage"), minLength, maxLength);
            }
            else
            {
                this.errorMessage = errorMessage;
            }
        }

        public bool IsTextValid()
        {
            if (inputField.InputField.GetText().Length > maximumLength || inputField.InputField.GetText().Length < minimumLength)
            {
                inputField.validationErrorLabel.text = errorMessage;
                return false;
            }

            return true;
        }
    }
}
