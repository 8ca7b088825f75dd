using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The UI texts by key, from Resources/Localization/en. Some texts are string.Format templates.
/// </summary>
public class LocalizationService : MonoBehaviour
{
    public static LocalizationService Instance { get; private set; }

    private Dictionary<string, string> texts;

    private void Awake()
    {
        Instance = this;
        texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization/en").text);
    }

    /// <summary>
    /// A key with no text comes back as itself, so a missing text shows up in the UI.
    /// </summary>
    public string GetTextByKey(string key)
    {
        string text;
        return texts.TryGetValue(key, out text) ? text : key;
    }
}
