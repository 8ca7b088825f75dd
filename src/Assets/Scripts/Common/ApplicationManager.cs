/*
 * Wraps Application.Quit in a component method that scene events can call.
 */
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class ApplicationManager : MonoBehaviour
    {
        public void AppQuit()
        {
            Application.Quit();
        }
    }
}
