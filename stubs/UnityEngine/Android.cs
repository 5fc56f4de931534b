// Stand-in for UnityEngine (Unity engine, run headless): the Android Java bridge, which a desktop player does not have.
// Most callers do not guard these calls, so each call logs and returns the default; an object result is an inert bridge object.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		protected T Unavailable<T>(string call)
		{
			Debug.Log(GetType().Name + "(" + className + ")." + call + ": Android Java not available on this player");
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + call) : default(T);
		}

		public void Call(string methodName, params object[] args) => Unavailable<object>(methodName);
		public T Call<T>(string methodName, params object[] args) => Unavailable<T>(methodName);
		public void CallStatic(string methodName, params object[] args) => Unavailable<object>(methodName);
		public T CallStatic<T>(string methodName, params object[] args) => Unavailable<T>(methodName);
		public T Get<T>(string fieldName) => Unavailable<T>(fieldName);
		public void Set<T>(string fieldName, T value) => Unavailable<object>(fieldName);
		public T GetStatic<T>(string fieldName) => Unavailable<T>(fieldName);
		public void SetStatic<T>(string fieldName, T value) => Unavailable<object>(fieldName);
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
