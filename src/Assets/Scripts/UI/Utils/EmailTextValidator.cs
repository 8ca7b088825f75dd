/*
 * Rejects an empty or malformed email address, writing the matching localized message to the
 * field's error label.
 */
using System.Text.RegularExpressions;

namespace Assets.Scripts.UI.Utils
{
    public class EmailTextValidator : BaseTextValidator, ITextValidator
    {
        private readonly string errorMessage;

        public EmailTextValidator()
        {
            errorMessage = LocalizationService.Instance.GetTextByKey("InvalidFormatMessage");
        }

        public bool IsTextValid()
        {
            if (string.IsNullOrEmpty(inputField.InputField.GetText()))
            {
                inputField.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("EmptyEmailError");
                return false;
            }

            Regex regex = new Regex("^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@((([\\-\\w]+\\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$");
            Match match = regex.Match(inputField.InputField.GetText());
            if (!match.Success)
            {
                inputField.validationErrorLabel.text = errorMessage;
                return false;
            }

            return true;
        }
    }
}
