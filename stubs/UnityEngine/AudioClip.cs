// Stand-in for the Unity engine: audio clip holder (silent samples).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; set; }
		public int frequency { get; set; } = 44100;

		public bool GetData(float[] data, int offsetSamples)
		{
			Array.Clear(data, 0, data.Length);
			return true;
		}
	}
}
