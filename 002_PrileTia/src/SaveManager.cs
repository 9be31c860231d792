/*
 * Writes any serializable object to a file with BinaryFormatter and reads it back, behind a
 * singleton kept across scenes. Save creates or overwrites the file at savePath. Load replaces
 * toLoad only when the file exists, so callers keep their default value otherwise.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class SaveManager : MonoBehaviour 
{
	
	public static SaveManager Instance
	{
		get
		{
			return _instance;
		}
		
	}
	
	private static SaveManager _instance;

   void Awake()
    {
        if (Instance != null)    return;//[Note] comment DontDestroyOnLoad for managers for debugging purpose.
        DontDestroyOnLoad(this);
        _instance = this;
    }
	
	 void OnApplicationPause ( bool paused ) {
     }
	
	/// <summary>
	/// Every type in the object graph must be serializable, or Serialize throws.
	/// </summary>
	public static void Save(object toSave, string savePath)
	{
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Create(savePath);
		bf.Serialize(file, toSave);
		file.Close();
		Debug.Log("save to : " + savePath);
	}
	
	public static void Load(ref object toLoad, string loadPath)
	{
		if (File.Exists(loadPath))
		{
			BinaryFormatter bf = new BinaryFormatter();
			FileStream file = File.Open(loadPath, FileMode.Open);
			toLoad = bf.Deserialize(file);
			file.Close();
			Debug.Log("loaded from : " + loadPath);
			
		}
		
	}
}
