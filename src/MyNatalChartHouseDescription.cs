using Assets.Scripts.Common.Services.API.Models.Horoscope;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One house of the natal chart: its title, and its text shown while the toggle is on.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class MyNatalChartHouseDescription : MonoBehaviour
{
    [SerializeField] private Text titleLabel;
    [SerializeField] private Text descriptionLabel;

    public void Init(DescriptionItem house, ToggleGroup group)
    {
        titleLabel.text = house.Title;
        descriptionLabel.text = house.ShortText;
        descriptionLabel.gameObject.SetActive(false);

        var toggle = GetComponent<Toggle>();
        toggle.group = group;
        toggle.onValueChanged.AddListener(isOn => descriptionLabel.gameObject.SetActive(isOn));
    }
}
