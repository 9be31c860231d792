using UnityEngine;
/// <summary>
/// Casts from this object toward fog meshes on FogOfWarLayer and clears vertex colors within
/// Radius, fading to shroud over FalloffRange.
/// </summary>
public class UIActionClearFogOfWar : UIAction
{
	public LayerMask FogOfWarLayer; // 안개 전용 LayerMask
	public float Radius = 1;
	public float FalloffRange = 1;
	public Vector3 CastDirection = Vector3.up;

	protected override bool _onInit(object data)
	{
		if (InitOnce && _doneInit)
		{
			return false;
		}

		RaycastHit hit;
		// With no direct hit, nothing is cleared but the action still counts as done.
		if (Physics.Raycast(_transform.position, CastDirection, out hit, float.PositiveInfinity, FogOfWarLayer))
		{
			Vector3 middle = hit.point;
            
			RaycastHit[] r =
				Physics.SphereCastAll(_transform.position, Radius + FalloffRange, CastDirection, float.PositiveInfinity, FogOfWarLayer);

			foreach (RaycastHit rHit in r)
			{
				Transform objectHit = rHit.transform;
				MeshCollider meshCollider = rHit.collider.gameObject.GetComponent<MeshCollider>();

				if (meshCollider != null)
				{
					//---------------------------------------//
					// Get the mesh of the game object we hit //
					//---------------------------------------//
					Mesh mesh = meshCollider.gameObject.GetComponent<MeshFilter>().mesh;

					//-----------------------------//
					// Initialize variables we need //
					//-----------------------------//
					Vector3[] vertices = mesh.vertices;
					Color32[] colors = new Color32[vertices.Length];

					// Existing colors are kept beyond the falloff, so earlier clears add up.
					int numColorVerts = mesh.colors32.Length;
					bool meshHasColors = (numColorVerts > 0);

					// Define the colors to lerp between
					Color32 shroudedColor = new Color32(0, 0, 0, 255);
					Color32 clearColor = new Color32(1, 1, 1, 0);


					float compDistance = 0;
					float falloffStrider = 0;
					for (int i = 0; i < vertices.Length; i++)
					{
						//--------------------------------------//
						// vertices[i] is in the local coordinate 
						// of the game object, but we need to 
						// know the world position of the 
						// vertex so convert coordinates
						//--------------------------------------//
						compDistance =
							Vector3.Distance(middle, objectHit.TransformPoint(vertices[i]));

						// Example: Radius 1, FalloffRange 1, distance 1.5 gives 0.5. A
						// FalloffRange of 0 makes this divide by zero.
						falloffStrider = Mathf.Clamp((compDistance - Radius) / FalloffRange, 0, 1);
						//-----------------//
						// Set vert colors //
						//-----------------//

						if (compDistance <= Radius)
						{
							colors[i] = clearColor;
						}
						else
						{
							if (meshHasColors && i < numColorVerts)
							{
								colors[i] = Color32.Lerp(clearColor, mesh.colors32[i], falloffStrider);
							}
							else
							{
								colors[i] = Color32.Lerp(clearColor, shroudedColor, falloffStrider);
							}
						}
					}
					//-----------------------//
					// Assign colors to mesh //
					//-----------------------//
					mesh.colors32 = colors;
				}
			}
		}
		_doneInit = true;

		return true;
	}
}
