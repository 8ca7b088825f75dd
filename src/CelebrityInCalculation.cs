/*
 * Shows a celebrity's name, avatar and match score, with a spinner in place of the score until a
 * given delay has passed. SetAlfa fades the whole entry through its CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common.Services.API.Models;
using Assets.Scripts.UI.Utils.Extensions;

[RequireComponent(typeof(CanvasGroup))]
public class CelebrityInCalculation : MonoBehaviour
{
    [SerializeField] private UserAvatar avatar;
    [SerializeField] private Text nameLabel;
    [SerializeField] private Text percentagesLabel;
    [SerializeField] private GameObject spiner;

    CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();       
    }

    public void Init (MatchingWithCelebretyModel match, float delay)
    {
        nameLabel.text = match.Person.FullName;
        percentagesLabel.text = match.Score + "%";

        avatar.Init(match.Person.AvatarUrl, match.Person.Initials);

        // InvokeAction schedules ShowPercentages by name. With a delay of 1.5, the spinner is
        // swapped for the score label 1.5 seconds later.
        this.InvokeAction(ShowPercentages, delay);
    }

    public void SetAlfa (float alfa)
    {
        canvasGroup.alpha = alfa;
    }

    void ShowPercentages ()
    {
        percentagesLabel.gameObject.SetActive(true);
        spiner.SetActive(false);
    }
}
