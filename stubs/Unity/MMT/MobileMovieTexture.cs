// Stand-in for the MobileMovieTexture video player (namespace MMT), written from the game's calls: no video is
// decoded; the decoding context reports ready at once and Play/Stop do nothing.
using UnityEngine;

namespace MMT
{
	public class MobileMovieTexture : MonoBehaviour
	{
		public string Path;
		public bool AbsolutePath;

		public bool HaveContext { get { return true; } }

		public void Play() { }

		public void Stop() { }
	}
}
