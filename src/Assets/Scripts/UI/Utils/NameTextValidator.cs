/*
 * Validates a name in three ordered steps and stops at the first failure: empty text, then length
 * outside the limits, then a letters-only pattern; each failure writes its own localized message
 * to the error label.
 */
using System.Text.RegularExpressions;

namespace Assets.Scripts.UI.Utils
{
    public class NameTextValidator : BaseTextValidator, ITextValidator
    {
        private readonly string errorMessage;
        private int m_MinimumLength;
        private int m_MaximumLength;

        public NameTextValidator(int minimumLength = 2, int maxLength = 30)
        {
            m_MinimumLength = minimumLength;
            m_MaximumLength = maxLength;
        }

        public bool IsTextValid()
        {
            string text = inputField.InputField.GetText();
            if (string.IsNullOrEmpty(text))
            {
                inputField.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("EmptyTextFieldMessage");
                return false;
            }

            // Both limits are inclusive, so with the defaults a 30-character name passes and a
            // 31-character one fails.
            if (text.Length < m_MinimumLength || text.Length > m_MaximumLength)
            {
                inputField.validationErrorLabel.text = string.Format(LocalizationService.Instance.GetTextByKey("InvalidLengthMessage"), m_MinimumLength, m_MaximumLength);
                return false;
            }

            // Words of Unicode letters separated by whitespace; "Anna Maria" passes, while
            // "O'Neil" or a trailing space fails.
            Regex regex = new Regex(@"^\p{L}+(\s+\p{L}+)*$");
            Match match = regex.Match(inputField.InputField.GetText());
            if (!match.Success)
            {
                inputField.validationErrorLabel.text = LocalizationService.Instance.GetTextByKey("InvalidFormatMessage");
                return false;
            }

            return true;
        }
    }
}
