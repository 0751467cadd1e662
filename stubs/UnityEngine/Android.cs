// Stand-in for the Unity engine: the Android Java bridge. There is no Android: the device's public folders are folders under
// the data folder, the activity takes what it is sent (the media scanner's broadcast), other calls do nothing and answer default values.
using System;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		private readonly string _className;
		private readonly object[] _args;

		public AndroidJavaObject(string className, params object[] args) { _className = className; _args = args; }

		public void Call(string methodName, params object[] args) { }
		// A java.io.File answers getPath with the path it was made with.
		public T Call<T>(string methodName, params object[] args) => _className == "java.io.File" && methodName == "getPath" ? (T)_args[0] : default(T);
		// Environment.getExternalStoragePublicDirectory(type): the folder of that name under the data folder, there as on a device.
		public T CallStatic<T>(string methodName, params object[] args) => _className == "android.os.Environment" && methodName == "getExternalStoragePublicDirectory"
			? (T)(object)new AndroidJavaObject("java.io.File", Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, (string)args[0])).FullName) : default(T);
		// UnityPlayer.currentActivity: the running activity.
		public T GetStatic<T>(string fieldName) => _className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? (T)(object)new AndroidJavaObject("android.app.Activity") : default(T);
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public delegate void AndroidJavaRunnable();

	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name) => IntPtr.Zero;
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
		public static string GetStaticStringField(IntPtr clazz, IntPtr fieldID) => null;
	}
}
