/*
 * Fails when the checked field's text differs from the original password field's text, writing the
 * configured message to the error label.
 */
namespace Assets.Scripts.UI.Utils {
    using UnityEngine.UI;

    public class SamePasswordTextValidator : BaseTextValidator, ITextValidator {

        private string errorMessage;
        private InputField m_OriginalPasswordInputField;

        public SamePasswordTextValidator(InputField originalPasswordInputField, string errorMessage = @"Passwords are different!") {
            this.m_OriginalPasswordInputField = originalPasswordInputField;
            this.errorMessage = errorMessage;
        }

        public bool IsTextValid() {
            // string.Equals compares ordinally, so case matters and two empty fields pass.
            if (!this.inputField.InputField.GetText().Equals(this.m_OriginalPasswordInputField.text)) {
                this.inputField.validationErrorLabel.text = this.errorMessage;
                return false;
            }

            return true;
        }

    }
}
