// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass): there is no Java VM on this machine, so using it fails.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { throw NoJava(className); }
		protected AndroidJavaObject() { }
		internal static Exception NoJava(string className) => new Exception("AndroidJavaObject " + className + ": there is no Java VM on this platform (" + Application.platform + ")");
		public T GetStatic<T>(string fieldName) { throw NoJava(GetType().Name); }
		public void CallStatic(string methodName, params object[] args) { throw NoJava(GetType().Name); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { throw NoJava(className); }
	}
}
