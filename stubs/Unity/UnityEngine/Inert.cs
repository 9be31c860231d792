// Stand-in for Unity's rendering, animation, particles, lights, physics, input, screen and device info: members keep what is set
// and otherwise do nothing (UnityEngine: Camera, Renderer, Material, Shader, Texture, Mesh, Animator, ParticleSystem, Light, Collider, Physics, Input...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum FontStyle { Normal = 0, Bold = 1 }
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode { Escape = 27 }

	public class Camera : Behaviour
	{
		// The enabled camera tagged MainCamera, or null.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine._objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>
		/// This is read once, from the screen size when the camera is made, so a later
		/// Screen.SetResolution leaves it unchanged; Unity keeps the default aspect in step with
		/// the screen until it is set.
		/// </summary>
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		// Nothing is drawn: points pass through unchanged.
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 WorldToViewportPoint(Vector3 position) { return position; }
		public Vector3 ViewportToWorldPoint(Vector3 position) { return position; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// This stub always returns a new shader with that name; Unity's Shader.Find gives null
		/// when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { return Animator.StringToHash(name); }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>
		/// This gives an empty array instead of PNG bytes. PackTextures below packs nothing and
		/// returns one all-zero rect per texture, where Unity fills the atlas and returns each
		/// texture's UV rect.
		/// </summary>
		public byte[] EncodeToPNG() { return new byte[0]; }
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable = false)
		{
			return new Rect[textures.Length];
		}
	}

	public class AudioClip : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// This is always true here, and a colour that was never set reads as white; Unity answers
		/// HasProperty from the material's shader.
		/// </summary>
		public bool HasProperty(string name) { return true; }
		public void SetColor(string name, Color value) { _values[name] = value; }
		public Color GetColor(string name) { return _values.TryGetValue(name, out object v) ? (Color)v : Color.white; }
		public void SetTexture(string name, Texture value) { _values[name] = value; }
		public Texture GetTexture(string name) { return _values.TryGetValue(name, out object v) ? (Texture)v : null; }
		public void SetVector(int nameID, Vector4 value) { _values[nameID.ToString()] = value; }
	}

	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int vertexCount { get { return vertices.Length; } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public int subMeshCount { get { return 1; } }

		/// <summary>
		/// Tangents, bind poses and bone weights keep their arrays here, while Unity's Mesh.Clear
		/// drops all vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
		public void MarkDynamic() { }
		public int[] GetTriangles(int submesh) { return triangles; }
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
	}

	public class Renderer : Component
	{
		Material[] _materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public Material[] materials { get { return _materials; } set { _materials = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return _materials; } set { materials = value; } }
		public Material material
		{
			// The material and sharedMaterial properties give the same object in this stub.
			// Unity's material makes a copy of the shared material on first access, so changes to
			// it reach only this renderer.
			get { if (_materials.Length == 0) _materials = new[] { new Material(null) }; return _materials[0]; }
			set { _materials = new[] { value }; }
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
	}

	public class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;
		public bool enableEmission { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear(bool withChildren = true) { }
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class MeshCollider : Collider { }

	public class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	// No colliders are simulated: nothing is ever hit.
	public static class Physics
	{
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { hitInfo = default(RaycastHit); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			return new RaycastHit[0];
		}
	}

	public class AnimationCurve
	{
		// No keys are set from code: the curve is the straight line from (0,0) to (1,1).
		public float Evaluate(float time) { return time; }
	}

	public struct AnimatorStateInfo
	{
		public int nameHash { get; internal set; }
		public bool IsName(string name) { return Animator.StringToHash(name) == nameHash; }
	}

	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		public AnimatorCullingMode cullingMode { get; set; }

		// A stable hash of the name (FNV-1a).
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			return (int)h;
		}

		public void SetTrigger(string name) { }
		public void SetTrigger(int id) { }
		public void ResetTrigger(string name) { }
		public void Play(string stateName, int layer, float normalizedTime) { }
		public void Play(int stateNameHash, int layer, float normalizedTime) { }
		/// <summary>
		/// Triggers and Play calls are dropped, so this always returns a state with nameHash 0, and
		/// IsName is false for any name whose hash is not 0; Unity reports the state the controller
		/// is actually in.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
	}

	public class Animation : Behaviour
	{
		public bool Play() { return false; }
		public void Stop() { }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public FontStyle fontStyle { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	// No input device: no touches, keys, buttons or axes.
	public static class Input
	{
		public static int touchCount { get { return 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Touch GetTouch(int index) { return default(Touch); }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi { get { return 96f; } }
		public static Resolution[] resolutions { get { return new[] { new Resolution { width = width, height = height } }; } }
		/// <summary>
		/// The new size shows at once in this stub; Unity applies a resolution change at the end of
		/// the frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// This returns the machine name, which machines can share; Unity gives an identifier
		/// derived from the device itself.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return "CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 4096; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
	}
}
