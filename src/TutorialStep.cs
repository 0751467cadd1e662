/*
 * Serializable data for one tutorial step: message, display objects, input requirement, skipping
 * and encouragement flags.
 */
using UnityEngine;
using System;
using SmartLocalization;
using ArabicSupport;

[System.Serializable]
public class TutorialStep
{
    public string message;
    public bool skippable;
	public GameObject[] displayItems;
    public bool needsInput;
    public string inputType;
    public bool sameTextAsPrevious;
    public bool givesEncouragement;
}
