/*
 * Entity whose looks come from UIBasicSprite components in its children rather than skinned
 * meshes. The sprite list is cached in _onAwake, and the layer, color and scale overrides act only
 * on those sprites, so particle systems keep their own layer.
 */
using UnityEngine;

public class Entity2D : Entity {

	protected UIBasicSprite[] _sprite;

	#region implemented abstract members of Entity

	protected override void _onAwake(){
		_sprite = GetComponentsInChildren<UIBasicSprite>();
	}

	public override void SetSkinMeshLayer(int layer){
		for (int i=0; i<_sprite.Length; i++) {
			_sprite[i].gameObject.layer = layer;
		}
	}
	
	public override void SetSkinMeshColor(Color color){
		for (int i=0; i<_sprite.Length; i++) {
			_sprite[i].color = color;
		}
	}
	
	public override void SetSkinMeshScale(Vector3 scale){
		for (int i=0; i<_sprite.Length; i++) {
			_sprite[i].gameObject.transform.localScale = scale;
		}
	}

	#endregion
}
