// Stand-in for the Unity engine: the Android Java bridge (there is no Android: calls do nothing and answer default values).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => default(T);
		public T CallStatic<T>(string methodName, params object[] args) => default(T);
		public T GetStatic<T>(string fieldName) => default(T);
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
