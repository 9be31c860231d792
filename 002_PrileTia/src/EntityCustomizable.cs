/*
 * Animated entity that stores one part id per PART_ID slot plus a list of attachments, and
 * announces part and animation changes through static events. The entity only stores ids.
 * PartRefresh, PartRefreshBake and BakeParts only raise events, passing either a dictionary from
 * the caller or the entity's own. PlayAnim also broadcasts the animation name after setting its
 * trigger.
 */
using UnityEngine;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;

public class EntityCustomizable : EntityAnimated {
	public delegate void EntityCustomizableEventHandler(EntityCustomizable sender, object parm);

	public static event EntityCustomizableEventHandler EntityRefreshBakeEvent;
	public static event EntityCustomizableEventHandler EntityRefreshPartsEvent;
	public static event EntityCustomizableEventHandler EntityBakePartsEvent;
	
	//Broadcast animation change so others can react to it
	public static event EntityCustomizableEventHandler EntityAnimChange;
	
	protected Dictionary<PART_ID, int> _partIDDict = new Dictionary<PART_ID, int>();

	protected List<Attachment> _attachments = new List<Attachment>();

	#region implemented abstract members of EntityAnimated
	protected override void _onAwake (){
		base._onAwake();
		
		// Keys are made by casting 0 to n-1, which matches PART_ID only if its values run from 0
		// without gaps. For example, three names give keys 0, 1 and 2, each starting at id 0.
		int n = System.Enum.GetNames(typeof(PART_ID)).Length;
		
		for(int i=0; i<n; ++i){
			_partIDDict.Add((PART_ID)i, 0);
		}
	}
	
	public void AddAttachment(List<Attachment> attachment){
		_attachments.Clear();
		// Replaces the contents with a copy of the given entries. A null list just clears them.
		if(attachment != null){ _attachments.AddRange(attachment.ToArray()); }

	}
	
	public List<Attachment> GetAttachments(){
		// Returns the live list, so changes made by the caller affect the entity.
		return _attachments;
	}
	

	public void PartRefreshBake(Dictionary<PART_ID, int> partIDDict = null){
		if(EntityRefreshBakeEvent!=null){ EntityRefreshBakeEvent(this, partIDDict !=null ? partIDDict : _partIDDict); }
	}
	
	public void PartRefresh(Dictionary<PART_ID, int> partIDDict = null){
		if(EntityRefreshPartsEvent!=null){ EntityRefreshPartsEvent(this, partIDDict !=null ? partIDDict : _partIDDict); }
	}
	
	public void SetPartID(PART_ID partType, int partID){
		_partIDDict[partType] = partID;
	}
	
	public int GetPartID(PART_ID partType){
		if(_partIDDict.ContainsKey(partType)){
			return _partIDDict[partType];
		}else{
			return 0;
		}
	}

	public void BakeParts(){ if(EntityBakePartsEvent != null){ EntityBakePartsEvent(this, null); } }

	protected void _onPartChange(params object[] parm){
		// parm[0] is unboxed as an int and cast to PART_ID, and parm[1] is converted to an int.
		// The dictionary is written only when the id differs from the stored one.
		PART_ID partType = (PART_ID)((int)(parm[0]));
		int partID = System.Convert.ToInt32(parm[1]);
		if(partID != _getPartID(partType)){ SetPartID(partType, partID); }
	}
	
	protected int _getPartID(PART_ID partType){
		if(_partIDDict.ContainsKey(partType)){
			return _partIDDict[partType];
		}else{
			return 0;
		}
	}
	
	public override void PlayAnim(string anim){
		// The name is hashed once and the same hash is used for every Animator. Subscribers to
		// EntityAnimChange still receive the name.
		int hash = Animator.StringToHash(anim);
		for(int i=0; i<Animators.Count; ++i){
			Animators[i].SetTrigger(hash);
		}
		
		if(EntityAnimChange!=null){ EntityAnimChange(this, anim); }
	}
	#endregion
}
