// Stand-in for NGUI: TweenTransform (position, rotation and scale from one transform to another).
using UnityEngine;

public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	bool mCaptured;
	Vector3 mPos, mScale;
	Quaternion mRot;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null) return;
		Transform t = transform;
		if (from == null && !mCaptured)
		{
			mCaptured = true;
			mPos = t.position;
			mRot = t.rotation;
			mScale = t.localScale;
		}
		Vector3 p0 = from != null ? from.position : mPos;
		Quaternion r0 = from != null ? from.rotation : mRot;
		Vector3 s0 = from != null ? from.localScale : mScale;
		t.position = p0 * (1f - factor) + to.position * factor;
		t.rotation = Quaternion.Slerp(r0, to.rotation, factor);
		t.localScale = s0 * (1f - factor) + to.localScale * factor;
	}
}
