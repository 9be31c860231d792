/*
 * Collects the text of every UIInput in InputList, in list order, into a string list that goes
 * under "input" of the output DATASET.
 */
using System.Collections.Generic;

public class UIInputFieldsGroup : UIBase
{
	public bool replaceDataset = true;

	public List<UIInput> InputList = new List<UIInput>();

	protected override bool _onSubmit()
	{
		List<string> inputList = new List<string>();
		for( int i = 0; i < InputList.Count; ++i ) {
			inputList.Add( InputList[i].value );
		}

		// When replaceDataset is false, an existing output is updated in place and keeps its other
		// keys. With no output, nothing is written, but submit still succeeds.
		if( replaceDataset ) {
			DATASET outputData = new DATASET();
			outputData.Add( "input", inputList );

			OutputParameter = outputData;
		}
		else if( OutputParameter != null ) {
			( (DATASET)OutputParameter )["input"] = inputList;
		}

		return true;
	}
}
