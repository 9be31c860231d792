/*
 * Edits the given dataset in place, copying, renaming or deleting the keys named by the inspector
 * fields. Nothing is put in OutputParameter, so the changes reach only those that hold this same
 * dataset.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataTransform : UINode
{
	public string RenameFromKey = "renamefromkey";
	public string RenameToKey = "renametokey";
	
	public string CopyFromKey = "copyfromkey";
	public string CopyToKey = "copytokey";
	
	public string DeleteFromKey = "deletefromkey";
	
	public void CopyKey(object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET dataset = (DATASET)data;
			_copyKey(dataset, CopyFromKey, CopyToKey);
		}
	}

	public void RenameKey(object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET dataset = (DATASET)data;
			// A rename is a copy followed by a delete. If the from key is missing, nothing
			// changes. If both names are the same, the copy is a no-op and the delete then removes
			// the value.
			_copyKey(dataset, RenameFromKey, RenameToKey);
			_deleteKey(dataset, RenameFromKey);
		}
	}

	public void DeleteKey(object data)
	{
		if(data != null && data is DATASET)
		{
			DATASET dataset = (DATASET)data;
			_deleteKey(dataset, DeleteFromKey);
		}
	}

	private void _copyKey(DATASET dataset, string KeyToCopyFrom, string KeyToCopyTo)
	{
		if(dataset.ContainsKey(KeyToCopyFrom))
		{
			// Overwrites any value already under the target key.
			dataset[KeyToCopyTo] = dataset[KeyToCopyFrom];
		}
	}

	private void _deleteKey(DATASET dataset, string KeyToDelete)
	{
		if(dataset.ContainsKey(KeyToDelete))
		{
			dataset.Remove(KeyToDelete);
		}
	}
}
