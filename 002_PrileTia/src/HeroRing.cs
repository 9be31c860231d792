/*
 * Colored square quad whose mesh is built lazily on the first setColor call. BuildMesh writes four
 * vertices, UVs, two triangles and per-vertex colors into the MeshFilter's mesh. After that only
 * vertex colors change, so setColor and ChangeAlpha just rewrite the cached color array and assign
 * it again.
 */
using UnityEngine;

public class HeroRing : MonoBehaviour {

	private Mesh _mesh;
	private Color _curColor = Color.clear;
	private Color32[] _cols;

	public float Size;

	#region PROPERTIES
	public	Color CurColor{
		get{return _curColor;}
	}
	#endregion

	void Awake () {
	
	}

	void BuildMesh(){
		float minU = 0;
		float minV = 0;
		float maxU = 1;
		float maxV = 1;
		
		//-----------------------------
		
		float minX = -Size/2;
		float minY = -Size/2;
		float maxX = Size/2;
		float maxY = Size/2;
		
		Vector3[] vertices = new Vector3[4];
		vertices[0] = new Vector3(maxX, minY);
		vertices[1] = new Vector3(maxX, maxY);
		vertices[2] = new Vector3(minX, maxY);
		vertices[3] = new Vector3(minX, minY);
		
		//-----------------------------
		
		Vector2[] uvs = new Vector2[4];
		// V runs opposite to Y, so the bottom-right vertex gets UV (1,1).
		uvs[0] = new Vector2(maxU, maxV);
		uvs[1] = new Vector2(maxU, minV);
		uvs[2] = new Vector2(minU, minV);
		uvs[3] = new Vector2(minU, maxV);
		
		//-----------------------------
		
		int vertCount = vertices.Length;
		// Four vertices give (4>>1)*3 = 6 indices. The loop, stepping 4 per quad, writes triangles
		// (0,1,2) and (2,3,0).
		int triangleCount = (vertCount>>1) * 3;
		int[] triangles = new int[triangleCount];
		
		int idx = 0;
		
		for(int i=0; i<vertCount; i+=4){
			triangles[idx++] = i;
			triangles[idx++] = i+1;
			triangles[idx++] = i+2;
			triangles[idx++] = i+2;
			triangles[idx++] = i+3;
			triangles[idx++] = i;
		}
		
		_cols = new Color32[4];
		_cols[0] = _curColor;
		_cols[1] = _curColor;
		_cols[2] = _curColor;
		_cols[3] = _curColor;
		
		_mesh.vertices = vertices;
		_mesh.uv = uvs;
		_mesh.triangles = triangles;
		_mesh.colors32 = _cols;
	}
	
	public void ChangeAlpha(float a){
		Color c = _curColor;
		// Keeps the current RGB. Before any setColor that RGB is black, because the color starts
		// as Color.clear.
		c.a = a;
		setColor(c);
	}
	
	public void setColor(Color col){
		// Size is read only here, so changing it later does not resize the quad. MeshFilter.mesh
		// returns this object's own mesh instance.
		if(_mesh == null){
			MeshFilter filter = GetComponent<MeshFilter>();
			_mesh = filter.mesh;
			BuildMesh();
		}
		
		_curColor = col;
		for (int i=0; i<_cols.Length; i++) {
			_cols[i] = col;
		}
		_mesh.colors32 = _cols;
	}
}
