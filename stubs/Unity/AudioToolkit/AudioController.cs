// Stand-in for the audio toolkit (AudioController, AudioObject, AudioCategory, AudioItem, AudioSubItem), written
// from the game's calls: nothing is heard; no sound is ever playing and Play returns no audio object.
using UnityEngine;

public class AudioController : MonoBehaviour
{
	public AudioCategory[] AudioCategories = new AudioCategory[0];

	public static AudioObject Play(string audioID) { return null; }

	public static AudioObject PlayMusic(string audioID) { return null; }

	public static bool IsPlaying(string audioID) { return false; }

	public static void Stop(string audioID) { }

	public static int GetPlayingAudioObjectsCount(string audioID, bool includePausedAudio) { return 0; }

	public static void SetGlobalVolume(float volume) { }

	public static void SetCategoryVolume(string name, float volume) { }
}

public class AudioObject : MonoBehaviour
{
	public void FadeOut(float fadeOutLength) { }
}

public class AudioCategory
{
	public string Name;
	public AudioItem[] AudioItems = new AudioItem[0];
}

public class AudioItem
{
	public string Name;
	public AudioSubItem[] subItems = new AudioSubItem[0];
}

public class AudioSubItem
{
	public float FadeIn;
	public float FadeOut;
}
