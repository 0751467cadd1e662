/*
 * Plays or pauses the avatar's Animator and mirrors that state in umaData.umaGenerator's
 * animatorPlaying flag. currentAnimation keeps the clip name Play uses, so SwitchAnimation with
 * play false only stores a name for a later Play.
 */
using UnityEngine;

/// <summary>
/// The character's animation: which clip plays and whether it is playing.
/// </summary>
public class AvatarAnimation
{
	public bool animationWasPlaying;

	public string currentAnimation = "Idle";

	public void SwitchAnimation(bool play, string animationName)
	{
		if (!string.IsNullOrEmpty(animationName))
		{
			currentAnimation = animationName;
		}
		if (play)
		{
			Play();
		}
	}

	public void Play()
	{
		Animator animator = GetAnimator();
		if (animator == null)
		{
			return;
		}
		animator.enabled = true;
		animator.Play(currentAnimation);
		Controller.Instance.umaData.umaGenerator.animatorPlaying = true;
		animationWasPlaying = false;
	}

	public void Pause()
	{
		Animator animator = GetAnimator();
		if (animator == null)
		{
			return;
		}
		animator.enabled = false;
		Controller.Instance.umaData.umaGenerator.animatorPlaying = false;
	}

	private static Animator GetAnimator()
	{
		GameObject avatar = Controller.Instance.GetAvatar();
		// Yields null when there is no avatar or no umaData, which makes Play and Pause return
		// without doing anything.
		return (avatar != null && Controller.Instance.umaData != null) ? avatar.GetComponent<Animator>() : null;
	}
}
