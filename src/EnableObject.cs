/*
 * After Start, waits a random delay between timeDelayMin and timeDelayMax, then rewinds every
 * TweenRotation on the listed tweeners' objects and sets their enabled state; it can repeat with a
 * fresh delay each time. It runs in edit mode but does nothing unless the game is playing.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class EnableObject : MonoBehaviour
{
	public float timeDelayMin = 5;
	public float timeDelayMax = 15;

	public List<UITweener> tweenersToEnable;
	public int tweenGroup = -1;
	public bool autoAddObjects = false;
	public int autoAddGroup = -1;
	public bool stateToSet = true;

	public bool repeat = false;
	private float nextEnable;

	void Start()
	{
		if (!Application.isPlaying) return;

		ScheduleEnable();

		// Auto-fill happens only when the list is empty; group -1 takes every UITweener on this
		// object.
		if (autoAddObjects && tweenersToEnable.Count == 0)
		{
			UITweener[] tws = GetComponents<UITweener>();
			foreach (UITweener tw in tws)
			{
				if (autoAddGroup == -1 || tw.tweenGroup == autoAddGroup)
				{
					tweenersToEnable.Add(tw);
				}
			}
		}
	}

	void ScheduleEnable()
	{
		nextEnable = Time.time + UnityEngine.Random.Range(timeDelayMin, timeDelayMax);
	}

	public void PerformAction()
	{
		foreach (UITweener tw in tweenersToEnable)
		{
			if (tw)
			{
				UITweener[] rotTweens = tw.gameObject.GetComponents<TweenRotation>();
				foreach (UITweener rotTw in rotTweens)
				{
					// A tweenGroup of -1 matches every rotation tween.
					if (tweenGroup == -1 || rotTw.tweenGroup == tweenGroup)
					{
						rotTw.ResetToBeginning();
						rotTw.enabled = stateToSet;
					}
				}
			}
		}
	}

	public void SetTweenersEnabledState(bool opt)
	{                
		foreach (UITweener tw in tweenersToEnable)
		{
			if (tw == null)
				continue;            
			
			// Switches only the TweenTransform on each listed tweener's object, not the tweener
			// itself.
			TweenTransform tweenTransform = tw.GetComponent<TweenTransform>();
			tweenTransform.enabled = opt;
		}
	}

	void Update()
	{
		if (!Application.isPlaying) return;

		// The first action fires one delay after Start, then repeats only when repeat is set.
		if (Time.time > nextEnable)
		{
			PerformAction();
			// Without repeat, the schedule moves to float.MaxValue, which Time.time never passes.
			if (repeat)
				ScheduleEnable();
			else
				nextEnable = float.MaxValue;
		}
	}
}
