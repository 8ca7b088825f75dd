/*
 * Checks that the text in the attached input field names an existing directory. When it does not,
 * it writes the configured message to the field's error label.
 */
namespace Assets.Scripts.UI.Utils {
    using System.IO;

    public class DirectoryExistTextValidator : BaseTextValidator, ITextValidator {

        private string errorMessage;

        public DirectoryExistTextValidator(string errorMessage = @"This directory does not exist") {
            this.errorMessage = errorMessage;
        }

        public bool IsTextValid() {
            // Directory.Exists returns false for an empty path as well as a missing one. Only the
            // failing branch writes the label, so a passing check leaves an earlier message in
            // place.
            var isValid = Directory.Exists(this.inputField.InputField.GetText());
            if (!isValid) {
                this.inputField.validationErrorLabel.text = this.errorMessage;
            }
        
            return isValid;
        }

    }
}
