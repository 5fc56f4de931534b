// Stand-in for UnityEngine (Unity engine, run headless): the Android Java bridge, which a desktop player does not have.
// Most callers do not guard these calls, so each call logs and returns the default; an object result is an inert bridge object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		// A test playing the native side answers a call here: "class.method" -> result from the call's arguments.
		public static readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		protected T Unavailable<T>(string call, object[] args = null)
		{
			Func<object[], object> answer;
			if (Answers.TryGetValue(className + "." + call, out answer))
				return (T)answer(args);
			Debug.Log(GetType().Name + "(" + className + ")." + call + ": Android Java not available on this player");
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + call) : default(T);
		}

		public void Call(string methodName, params object[] args) => Unavailable<object>(methodName, args);
		public T Call<T>(string methodName, params object[] args) => Unavailable<T>(methodName, args);
		public void CallStatic(string methodName, params object[] args) => Unavailable<object>(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => Unavailable<T>(methodName, args);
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
