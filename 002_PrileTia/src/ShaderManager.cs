/*
 * Looks up shaders from a list filled in the inspector, by name or by index, through a singleton
 * kept across scenes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderManager : MonoBehaviour {
	
	
	private static ShaderManager _instance;
	public static ShaderManager Instance { get { return _instance; } }
	
	public List<Shader> Shaders = new List<Shader>();
	
	void Awake() {
		if (Instance != null)	return;//[Note] comment DontDestroyOnLoad for managers for debugging purpose.
		DontDestroyOnLoad(this);
		_instance = this;
	}
	
	public static Shader GetShader(string name) {
		// The static lookups return null while no instance exists.
		if(Instance != null) return Instance.GetShaderByName(name);
		return null;
	}
	public static Shader GetShader(int index) {
		if(Instance != null) return Instance.GetShaderByIndex(index);
		return null;
	}
	
	/// <summary>
	/// Linear search returning the first match, so with repeated names the earlier entry wins; an
	/// unknown name gives null.
	/// </summary>
	public Shader GetShaderByName(string name) {
		for(int i = 0; i < Shaders.Count; i++) {
			if(Shaders[i].name == name)	return Shaders[i];
		}
		return null;
	}
	public Shader GetShaderByIndex(int index) {
		if(index >= 0 && index < Shaders.Count)	return Shaders[index];
		return null;
	}
	
}
