/*
 * Runs a looping intro animation while the object is enabled. OnEnable starts the circle and user
 * animators and schedules three repeating callbacks: the pair rotation every 7.2 seconds, a
 * counting percentage every 7.3 seconds starting 2 seconds in, and the matching animations every
 * 7.4 seconds from the start. OnDisable stops the animators and cancels all three callbacks.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IntroAnimationController : MonoBehaviour
{
    [SerializeField] private Text percentagesLabel;
    [SerializeField] private Animator circle;
    [SerializeField] private Animator userPair;
    [SerializeField] private Animator userLeft;
    [SerializeField] private Animator userRight1;
    [SerializeField] private Animator userRight2;
    [SerializeField] private Animator[] matchings;

    System.Random randomizer;

    int currentMatchigIndex;

    void OnEnable()
    {
        randomizer = new System.Random();

        // A zero duration hides the label at once, so each count starts from invisible.
        percentagesLabel.CrossFadeAlpha(0, 0, true);

        circle.enabled = true;
        userLeft.enabled = true;
        userRight1.enabled = true;
        userRight2.enabled = true;

        circle.SetTrigger("Go");
        userLeft.SetTrigger("Go");
        userRight1.SetTrigger("Go");
        userRight2.SetTrigger("Go");
        InvokeRepeating("RotateUserPair", 7.2f, 7.2f);
        InvokeRepeating("AnimatePercentages", 2,7.3f);
        InvokeRepeating("StartMatchingAnimation", 0, 7.4f);
    }

    void OnDisable()
    {
        circle.enabled = false;
        userLeft.enabled = false;
        userRight1.enabled = false;
        userRight2.enabled = false;

        CancelInvoke("RotateUserPair");
        CancelInvoke("AnimatePercentages");
        CancelInvoke("StartMatchingAnimation");
    }

    void RotateUserPair ()
    {
        userPair.SetTrigger("Rotate");
    }

    void StartMatchingAnimation ()
    {
        // The index wraps modulo 4, so the first four matchings are triggered in turn: 0, 1, 2, 3,
        // 0 and so on.
        matchings[currentMatchigIndex % 4].SetTrigger("Go");
        currentMatchigIndex++;
    }

    void AnimatePercentages ()
    {
        StartCoroutine(PercentagesAnimationCoroutine());
    }

    IEnumerator PercentagesAnimationCoroutine ()
    {
        // The upper bound is exclusive, so the target is 70 to 98. With 80, the label counts from
        // 50% to 79%, waits one frame's duration per step, holds for a second and then fades out.
        int percentages = randomizer.Next(70, 99);
        percentagesLabel.CrossFadeAlpha(1, 1, true);
        
        for (int i = 50; i < percentages; i++)
        {
            percentagesLabel.text = i + "%";
            yield return new WaitForSeconds(Time.deltaTime);
        }
        yield return new WaitForSeconds(1f);
        percentagesLabel.CrossFadeAlpha(0, 1, true);
    }
}
