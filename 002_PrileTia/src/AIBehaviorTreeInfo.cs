using PrileTia.Nornelia.AI;

/// <summary>
///     single behavior tree for an AI
/// </summary>
public class AIBehaviorTreeInfo
{
    /// <summary>
    ///     Whether this tree is enabled on start
    /// </summary>
    public bool Enabled;

    /// <summary>
    ///     Restart this tree if it finished without error
    /// </summary>
    public bool AutoRestart = true;

    /// <summary>
    ///     Name
    /// </summary>
    public string Name;

    /// <summary>
    ///     root node for this tree
    /// </summary>
    public AINodeInfo RootNode = new AINodeInfo {ClassName = typeof (AIParallel).Name};
}
