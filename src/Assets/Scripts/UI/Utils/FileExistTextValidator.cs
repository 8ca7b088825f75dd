/*
 * Checks that the text in the attached input field names an existing file. When it does not, it
 * writes the configured message to the field's error label.
 */
namespace Assets.Scripts.UI.Utils {
    using System.IO;

    public class FileExistTextValidator : BaseTextValidator, ITextValidator {

        private string errorMessage;

        public FileExistTextValidator(string errorMessage = @"This file does not exist") {
            this.errorMessage = errorMessage;
        }

        public bool IsTextValid() {
            // File.Exists returns false for a directory path and for an empty path. Only a failure
            // writes the label.
            var isValid = File.Exists(this.inputField.InputField.GetText());
            if (!isValid) {
                this.inputField.validationErrorLabel.text = this.errorMessage;
            }
        
            return isValid;
        }

    }
}
