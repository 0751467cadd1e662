/*
 * Records continuously from the first microphone into a looping clip while enabled, and each frame
 * stores a loudness estimate from the most recent 128 samples in MicLoudness.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MicrophoneInput : MonoBehaviour {
    public float MicLoudness;
	string _device;
	AudioClip _clipRecord = new AudioClip();
	int _sampleWindow = 128;
	bool _isInitialized;
 
	void InitMic() {
		// Starts only when no recording is running and a device exists, using a looping 999-second
		// clip at 44100 Hz.
		if((_device == null || !Microphone.IsRecording(_device)) && Microphone.devices.Length > 0) 
		{
			_device = Microphone.devices[0];
			_clipRecord = Microphone.Start(_device, true, 999, 44100);
		}
	}
 
	void StopMicrophone()
	{
		Microphone.End(_device);
	}
 
	float LevelMax() {
		float[] waveData = new float[_sampleWindow];
		// Reads a window ending just behind the write position; when this is zero or less, as
		// early on or just after the loop wraps, the window stays zeros and loudness is 0.
		int micPosition = Microphone.GetPosition(_device) - (_sampleWindow + 1);
		try 
		{ 
        	if (micPosition > 0) 
			{
				_clipRecord.GetData(waveData, micPosition);
			}
			else 
			{
				Debug.Log("Microphone not ready yet");	
			}
		} 
		catch (System.Exception ex)
		{
			Debug.Log(ex.Message);
		}
	
        float levelMax = 0;
        for (int i = 0; i < _sampleWindow; ++i) {
            float wavePeak = waveData[i] * waveData[i];
            if (levelMax < wavePeak) {
                levelMax = wavePeak;
            }
        }
        // Two square roots of the squared peak give the square root of the absolute peak; for
        // example, a peak of 0.25 squares to 0.0625 and returns 0.5.
        float loudness = Mathf.Sqrt(Mathf.Sqrt(levelMax));
        return loudness;
    }
 
	void Update() 
	{
		MicLoudness = LevelMax();
	}
 
	void OnEnable()
	{
		InitMic();
		_isInitialized = true;
	}
 
	void OnDisable()
	{
		StopMicrophone();
	}
 
	void OnDestroy()
	{
		StopMicrophone();
	}
}
