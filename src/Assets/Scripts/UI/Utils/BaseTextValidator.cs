/*
 * Holds the field that validators read from and report to; Init must run before validation.
 */
namespace Assets.Scripts.UI.Utils
{
    public class BaseTextValidator
    {
        protected CustomInputField inputField;

        public void Init(CustomInputField materialInputField)
        {
            inputField = materialInputField;
        }
    }
}
