/// <summary>
/// Checks one UIInput on submit and refuses it if the input is missing or, unless AllowEmptyInput
/// is set, empty. Otherwise it publishes the text as a DATASET under "input".
/// </summary>
public class UIInputField : UIBase
{
	public UIInput Input;

	public bool AllowEmptyInput;

	protected override bool _onSubmit()
	{
		if( Input == null ) {
			return false;
		}

		if( !AllowEmptyInput && string.IsNullOrEmpty( Input.value ) ) {
			return false;
		}

		DATASET outputData = new DATASET();
		outputData.Add( "input", Input.value );

		OutputParameter = outputData;

		return true;
	}

	public void SetEmpty()
	{
		if( Input != null ) {
			Input.value = string.Empty;
		}
	}
}
