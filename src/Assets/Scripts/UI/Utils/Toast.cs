/*
 * Shows a message and destroys its own object two seconds after Init is called.
 */
namespace Assets.Scripts.UI.Utils {

    using UnityEngine;
    using UnityEngine.UI;

    public class Toast : MonoBehaviour {
        [SerializeField]
        private Text messageLabel;

        public void Init(string msg) {
            this.messageLabel.text = msg;

            Destroy(this.gameObject, 2);
        }
    }
}
