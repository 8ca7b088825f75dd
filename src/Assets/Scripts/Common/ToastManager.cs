using Assets.Scripts.UI.Utils;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Shows a short message: a Toast that removes itself after two seconds.
    /// </summary>
    public class ToastManager : MonoBehaviour
    {
        public static ToastManager Instance { get; private set; }

        [SerializeField] private Toast toastPrefab;

        private void Awake()
        {
            Instance = this;
        }

        public void ShowToast(string message)
        {
            print("Toast: " + message);
            Instantiate(toastPrefab, transform).Init(message);
        }
    }
}
