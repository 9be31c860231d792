/*
 * On submit, collects every input field's value in list order under the "input" key of a dataset
 * output, or with replaceDataset off writes that key into the existing output and leaves its other
 * keys; with no existing output nothing is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIInputPopup : UIPopup
{
	public List<UIInput> InputList = new List<UIInput>();

	public bool replaceDataset = true;

	protected override bool _onSubmit ()
	{
		List<string> values = new List<string>();
		for(int i=0; i<InputList.Count; ++i) values.Add(InputList[i].value);

		if (replaceDataset) {
			DATASET dataset = new DATASET();
			dataset.Add ("input", values);
			OutputParameter = dataset;
		}
		else {
			//added so we can use an existing outputdataset
			if (OutputParameter != null) 
			{
				((DATASET)OutputParameter)["input"] = values;
			}
		}
		return true;
	}
}
