/// <summary>
/// Base of the UI commands for an outside sign-in service (Facebook, Google Play).
/// </summary>
public abstract class UIActionThirdPartyCommand : UICommands
{
	public abstract void Login();
	public abstract void Register();
	public abstract void Bind();
	public abstract void UnBind();
}
