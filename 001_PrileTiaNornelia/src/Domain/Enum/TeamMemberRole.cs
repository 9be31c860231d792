/*
 * Team roles; Leader is 0, so a default value reads as Leader.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum TeamMemberRole
    {
        Leader,
        Member
    }
}
