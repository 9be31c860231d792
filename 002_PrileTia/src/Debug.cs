using UnityEngine;

/// <summary>
/// Replaces UnityEngine.Debug in this project; only the plain LogError and LogErrorFormat overloads
/// forward to Unity, and every other call does nothing.
/// </summary>
public static class Debug {

	/**	<summary>Logs message to the Unity Console</summary> */
	public static void Log(object message){
		
	}
	public static void LogFormat(string format, params object[] args){
		
	}
	/** <summary>A variant of Debug.Log that logs a warning message to the console.</summary> */
	public static void LogWarning(object message){
		
	}
	
	public static void LogWarning(object message, Object context){
		
	}
	
	public static void LogWarningFormat(string format, params object[] args){
		
	}
	
	/**	<summary>A variant of Debug.Log that logs an error message to the console.</summary> */
	public static void LogError(object message){
		
		UnityEngine.Debug.LogError(message);
	}
	
	public static void LogErrorFormat(string format, params object[] args){
		
		UnityEngine.Debug.LogErrorFormat(format,args);
	}
	
	
	/// <summary>
	/// This overload with a context does not log, unlike the one-argument LogError.
	/// </summary>
	public static void LogError(object message, Object context){
		
	}
	
	/**	<summary>A variant of Debug.Log that logs an exception message to the console.</summary> */
	public static void LogException(System.Exception e){
		
	}
	

	
	/**	<summary>Draws a line in the scene view between point start and end with color.</summary> */
	public static void DrawLine(Vector3 start, Vector3 end, Color color){
		
	}
	
	/**	<summary>Asserts</summary> */
	public static void Assert(bool start){
		
	}
	/**	<summary>Asserts with message</summary> */
	public static void Assert(bool start,string msg){
		
	}
	
	
}
