/*
 * Extensions that schedule or cancel Unity Invoke calls from method groups instead of strings,
 * plus a promise wrapper around an Android permission request. The Invoke helpers pass only the
 * delegate's method name and ignore its target, so the method must belong to the component passed
 * as mb.
 */
using System;
using System.Collections;
using UnityEngine;
using RSG;

public static class MonoBehaviourExtensions
{
    public static void InvokeAction(this MonoBehaviour mb, Action method, float delay = 0)
    {
        mb.Invoke(method.Method.Name, delay);
    }

    public static void InvokeAction<T>(this MonoBehaviour mb, Action<T> method, float delay = 0)
    {
        mb.Invoke(method.Method.Name, delay);
    }

    public static void CancelInvokeAction(this MonoBehaviour mb, Action method)
    {
        mb.CancelInvoke(method.Method.Name);
    }

    public static void CancelInvokeAction<T>(this MonoBehaviour mb, Action<T> method)
    {
        mb.CancelInvoke(method.Method.Name);
    }

    public static void InvokeRepeatingAction(this MonoBehaviour mb, Action method, float delay = 0, float repeatRate = 0)
    {
        mb.InvokeRepeating(method.Method.Name, delay, repeatRate);
    }

    private static IEnumerator requestPermissionsCoroutine;
    private static MonoBehaviour monoBeh;
    
    public static IPromise RequestPermissions(this MonoBehaviour mb, AndroidPermission neededPermissions)
    {
        var promise = new Promise();
        
        // StartCoroutine runs up to the first yield at once, so a permission that is already
        // granted resolves the promise before it is returned.
        mb.StartCoroutine(RequestPermissionsCororutine(neededPermissions, promise));
        
        monoBeh = mb;

        return promise;
    }
    
    private static IEnumerator RequestPermissionsCororutine(AndroidPermission permission, IPendingPromise onDone)
    {
        if (UniAndroidPermission.IsPermitted(permission))
        {
            onDone.Resolve();
            yield break;
        }
        
        var answered = false;
        Action answer = () => answered = true;
        // One callback is used for all three results, so any reply only ends the wait, and the
        // granted state is read again below.
        UniAndroidPermission.RequestPermission(permission, answer, answer, answer);

        // The result is checked once the user has answered the dialog, however long that takes.
        yield return new WaitUntil(() => answered);
        
        if (UniAndroidPermission.IsPermitted(permission))
        {
            onDone.Resolve();
        }
        else
        {
            // A refusal rejects the promise with an exception that names the permission.
            onDone.Reject(new Exception("Permission " + permission + " not granted."));
        }
    }
}
