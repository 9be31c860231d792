/*
 * Result of a node's Execute. OnGoing means the node is not finished and should run again.
 */
namespace PrileTia.Nornelia.AI
{
    public enum AiNodeStatus
    {
        Fail,
        Success,
        OnGoing
    }
}
