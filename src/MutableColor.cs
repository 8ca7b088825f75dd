/*
 * Declares two UnityEvent types, one passing a Color and one passing three floats.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{ }
public class HSVChangedEvent : UnityEvent<float, float, float>
{ }
