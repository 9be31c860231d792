/*
 * Match lobby actions, running from creating and inviting through responding to leaving.
 */
namespace PrileTia.Nornelia.Domain
{
    public enum MatchAction
    {
        Create,
        Invite,
        Join,
        Accept,
        Decline,
        Leave
    }
}
