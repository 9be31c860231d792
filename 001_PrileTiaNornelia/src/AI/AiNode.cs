/*
 * Defines a behaviour tree. AINodeInfo is the plain description a tree is built from, and AINode
 * is the base class of every runnable node. AiController creates each node from its description,
 * calls Init, then attaches the children, and later calls Execute on the root each tick with the
 * elapsed time. Composite nodes run their children in Nodes and combine the statuses Success, Fail
 * and OnGoing; most of them remember the child that reported OnGoing and resume there on the next
 * call. Destroy tears the tree down from the leaves up.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PrileTia.Nornelia.AI
{
  /// <summary>
  /// Description of one node: ClassName picks the AINode subclass, Data holds its string settings,
  /// and Children are built beneath it in order.
  /// </summary>
  public class AINodeInfo
  {
    /// <summary>
    /// Defaults to false, so a description that omits it yields a disabled node.
    /// </summary>
    public bool Enabled = false;
    public string ClassName = null;
    public Dictionary<string, string> Data = new Dictionary<string, string>();
    public List<AINodeInfo> Children = new List<AINodeInfo>();
  }

  public abstract class AINode
  {
    /// <summary>
    /// AiController.Simulate checks this flag on the root; the composites in this file run their
    /// children without reading it.
    /// </summary>
    public bool Enabled = false;
    /// <summary>
    /// Children in execution order; the random composites reorder this list in place.
    /// </summary>
    protected readonly List<AINode> Nodes = new List<AINode>();
    protected AiController Controller { get; private set; }
    protected AINode Parent { get; private set; }
    private Dictionary<string, string> _data;

    protected abstract void DoInit(Dictionary<string, string> data);
    protected abstract void DoDestroy();
    public abstract AiNodeStatus Execute(float delta);

    /// <summary>
    /// Controller and Parent are set before DoInit so a subclass can already use them while reading
    /// its data.
    /// </summary>
    public void Init(AiController controller, AINode parent, Dictionary<string, string> data)
    {
      _data = data;
      Controller = controller;
      Parent = parent;
      DoInit(data);
    }

    public void AddChild(AINode childNode)
    {
      // Null children are skipped.
      if (childNode != null) Nodes.Add(childNode);
    }

    /// <summary>
    /// Children are destroyed before this node's own DoDestroy, after which Controller, Parent and
    /// the data are null.
    /// </summary>
    public void Destroy()
    {
      foreach (AINode node in Nodes)
      {
        node.Destroy();
      }

      DoDestroy();

      _data = null;
      Parent = null;
      Controller = null;
    }
  }

  public class AIParallel : AINode
  {
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }

    /// <summary>
    /// Runs every child in order on each call, including children that already succeeded. The first
    /// Fail is returned at once and leaves later children unrun for that call. Otherwise the result
    /// is OnGoing if any child was still going, else Success; with no children it is Success.
    /// </summary>
    public override AiNodeStatus Execute(float delta)
    {
      AiNodeStatus returnStatus = AiNodeStatus.Success;
      foreach (AINode child in Nodes)
      {
        AiNodeStatus childStatus = child.Execute(delta);
        if (childStatus == AiNodeStatus.Fail) return AiNodeStatus.Fail;
        if (childStatus == AiNodeStatus.OnGoing) returnStatus = AiNodeStatus.OnGoing;
      }
      return returnStatus;
    }
  }

  public class AIRunAll : AINode
  {
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }

    /// <summary>
    /// Results are ignored, so this node always reports Success.
    /// </summary>
    public override AiNodeStatus Execute(float delta)
    {
      foreach (AINode child in Nodes)
      {
        child.Execute(delta);
      }

      return AiNodeStatus.Success;
    }
  }

  public class AIRandomSelector : AINode
  {
    private int _runningChild = 0;
    private bool _childOnGoing = false;
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }
    /// <summary>
    /// Fisher–Yates shuffle of Nodes in place using the controller's generator: each step swaps
    /// position n with a random index from 0 to n.
    /// </summary>
    private void Shuffle()
    {
      var n = Nodes.Count;
      while (n > 1)
      {
        n--;
        var k = Controller.Rand.Next(n + 1);
        var value = Nodes[k];
        Nodes[k] = Nodes[n];
        Nodes[n] = value;
      }
    }

    public override AiNodeStatus Execute(float delta)
    {
      // The order is kept while a child is going, so _runningChild still points at that child; a
      // fresh shuffle happens only after a call that ended without OnGoing.
      if (!_childOnGoing) Shuffle();

      // The first Success ends the call, OnGoing returns and resumes at this child next call, and
      // Fail moves on. If every child fails, or there are none, the result is Fail.
      for (int i = _runningChild; i < Nodes.Count; i++)
      {
        AINode child = Nodes[i];
        AiNodeStatus status = child.Execute(delta);
        _childOnGoing = status == AiNodeStatus.OnGoing;
        if (status == AiNodeStatus.Success)
        {
          _runningChild = 0;
          return status;
        }
        else if (status == AiNodeStatus.OnGoing)
        {
          _runningChild = i;
          return AiNodeStatus.OnGoing;
        }
      }

      _runningChild = 0;
      return AiNodeStatus.Fail;
    }
  }

  public class AISelector2 : AINode
  {
    private int _runningChild = 0;
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }

    public override AiNodeStatus Execute(float delta)
    {
      // Same rule as AIRandomSelector in fixed child order.
      for (int i = _runningChild; i < Nodes.Count; i++)
      {
        AINode child = Nodes[i];
        AiNodeStatus status = child.Execute(delta);
        if (status == AiNodeStatus.Success)
        {
          _runningChild = 0;
          return status;
        }
        else if (status == AiNodeStatus.OnGoing)
        {
          _runningChild = i;
          return AiNodeStatus.OnGoing;
        }
      }

      _runningChild = 0;
      return AiNodeStatus.Fail;
    }
  }

  public class AISelector : AINode
  {
    private int _runningChild = 0;

    /// <summary>
    /// Wait before the next loop pass: a fixed loopdelay, or with randomloopdelay a value from
    /// minloopdelay up to maxloopdelay.
    /// </summary>
    private float _loopDelay = 0;
    private float _minLoopDelay = 0;
    private float _maxLoopDelay = 0;
    private bool _randomLoopDelay = false;

    /// <summary>
    /// Pass count settings: loop is the base, raised by loopincrement per finished cycle up to
    /// maxloopincrement, plus a random extra from minvarincrement up to but excluding
    /// maxvarincrement.
    /// </summary>
    private int _loop = 0;
    private int _loopIncrement = 0;
    private int _maxLoopIncrement = 0;
    private int _minVarIncrement = 0;
    private int _maxVarIncrement = 0;

    private bool _randomize = false;
    /// <summary>
    /// _curLoopCount counts passes in the current loop, _executeCount counts finished cycles over
    /// the node's life, and _targetLoopCount is the pass total chosen when a loop begins.
    /// </summary>
    private int _curLoopCount = 0;
    private int _executeCount = 0;
    private int _targetLoopCount = 0;

    private float _delayDuration = 0;
    private bool _isDelaying = false;
    private float _currentDelay = 0;
    private List<AINode> _candidates = new List<AINode>();
    
    protected override void DoInit(Dictionary<string, string> data) 
    {
      // Every key is optional. A missing key keeps the field default and an empty value gives 0 or
      // false, but a value that does not parse makes the Convert call throw.
      if (data.ContainsKey("randomize")) _randomize = (!string.IsNullOrEmpty(data["randomize"])) ? System.Convert.ToBoolean(data["randomize"]) : false;

      if (data.ContainsKey("loopdelay")) _loopDelay = (string.IsNullOrEmpty(data["loopdelay"])) ? 0 : System.Convert.ToSingle(data["loopdelay"]);
      if (data.ContainsKey("minloopdelay")) _minLoopDelay = (string.IsNullOrEmpty(data["minloopdelay"])) ? 0 : System.Convert.ToSingle(data["minloopdelay"]);
      if (data.ContainsKey("maxloopdelay")) _maxLoopDelay = (string.IsNullOrEmpty(data["maxloopdelay"])) ? 0 : System.Convert.ToSingle(data["maxloopdelay"]);
      if (data.ContainsKey("randomloopdelay")) _randomLoopDelay = (!string.IsNullOrEmpty(data["randomloopdelay"])) ? System.Convert.ToBoolean(data["randomloopdelay"]) : false;

      if (data.ContainsKey("loop")) _loop = (string.IsNullOrEmpty(data["loop"])) ? 0 : System.Convert.ToInt32(data["loop"]);
      if (data.ContainsKey("loopincrement")) _loopIncrement = (string.IsNullOrEmpty(data["loopincrement"])) ? 0 : System.Convert.ToInt32(data["loopincrement"]);
      // An empty maximum gives int.MaxValue, unlike the zero defaults.
      if (data.ContainsKey("maxloopincrement")) _maxLoopIncrement = (string.IsNullOrEmpty(data["maxloopincrement"])) ? int.MaxValue : System.Convert.ToInt32(data["maxloopincrement"]);
      if (data.ContainsKey("minvarincrement")) _minVarIncrement = (string.IsNullOrEmpty(data["minvarincrement"])) ? 0 : System.Convert.ToInt32(data["minvarincrement"]);
      if (data.ContainsKey("maxvarincrement")) _maxVarIncrement = (string.IsNullOrEmpty(data["maxvarincrement"])) ? int.MaxValue : System.Convert.ToInt32(data["maxvarincrement"]);

      if (!_randomize)
      {
        _candidates.AddRange(Nodes);
      }
    }

    protected override void DoDestroy() { }

    /// <summary>
    /// Ends one pass over the candidates. It counts the pass and restarts from the first candidate,
    /// and with randomize it replaces the candidates with one child picked at random.
    /// </summary>
    private void FinishCycle()
    {
      _executeCount++;
      _runningChild = 0;
      if (_randomize)
      {
        _candidates.Clear();
        // Rand.Next(0, Count) yields an index from 0 to Count - 1.
        _candidates.Add(Nodes[Controller.Rand.Next(0, Nodes.Count)]);
      }
    }

    public override AiNodeStatus Execute(float delta)
    {
      if (_isDelaying)
      {
        // Delta accumulates while the node reports OnGoing; once the delay is reached, the
        // children run in this same call.
        _currentDelay += delta;

        if (_currentDelay >= _delayDuration)
        {
          _isDelaying = false;
        }
        else
        {
          return AiNodeStatus.OnGoing;
        }
      }

      // Children are added after initialization, so take them on first use
      if (!_randomize && _candidates.Count == 0) _candidates.AddRange(Nodes);

      // With randomize the list starts empty, so the first pass runs no child and goes straight to
      // FinishCycle and DoLoop with Fail.
      for (int i = _runningChild; i < _candidates.Count; i++)
      {
        AINode child = _candidates[i];
        AiNodeStatus status = child.Execute(delta);
        if (status == AiNodeStatus.Success)
        {        
          FinishCycle();
           return DoLoop(status);
        }
        else if (status == AiNodeStatus.OnGoing)
        {
          _runningChild = i;
          return AiNodeStatus.OnGoing;
        }
      }
      
      FinishCycle();
      
      return DoLoop(AiNodeStatus.Fail);
    }

    /// <summary>
    /// Decides whether a finished pass ends the node or starts another. At the start of a loop the
    /// target is loop plus min(maxloopincrement, cycles done × loopincrement), floored at 0, plus
    /// the random extra. Example: loop 2, loopincrement 1, both variation bounds 0, first cycle
    /// done gives 2 + 1 + 0 = 3, so OnGoing comes back on passes one and two and the result on pass
    /// three. If minvarincrement exceeds maxvarincrement, Rand.Next throws.
    /// </summary>
    public AiNodeStatus DoLoop(AiNodeStatus lastResult)
    {
        // Check loopcount
      if (_curLoopCount <= 0)
        _targetLoopCount = System.Math.Max(0, _loop + System.Math.Min(_maxLoopIncrement, _executeCount * _loopIncrement)) + Controller.Rand.Next(_minVarIncrement, _maxVarIncrement);
      _curLoopCount++;

      // With loop at 0 or below, the pass result returns after a single pass.
      if (_loop <= 0 || _curLoopCount >= _targetLoopCount)
      {
        _curLoopCount = 0;
        return lastResult;
      }
      else
      {
        // Handle loopdelay
        if (_randomLoopDelay || _loopDelay > 0)
        {
          // Example: min 1, max 3 and NextDouble 0.5 give 1 + 2 × 0.5 = 2.
          _delayDuration = (_randomLoopDelay) ? _minLoopDelay + (_maxLoopDelay - _minLoopDelay) * (float)Controller.Rand.NextDouble() : _loopDelay;
          _isDelaying = true;
          _currentDelay = 0;
        }

        // OnGoing keeps the parent calling this node; the next call starts a fresh pass from the
        // first candidate once any delay has run out.
        return AiNodeStatus.OnGoing;
      }
    }
  }

  public class AIRandomSequence : AINode
  {
    private int _runningChild = 0;
    private bool _childOnGoing = false;
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }

    /// <summary>
    /// Same in-place shuffle as AIRandomSelector.
    /// </summary>
    private void Shuffle()
    {
      var n = Nodes.Count;
      while (n > 1)
      {
        n--;
        var k = Controller.Rand.Next(n + 1);
        var value = Nodes[k];
        Nodes[k] = Nodes[n];
        Nodes[n] = value;
      }
    }

    public override AiNodeStatus Execute(float delta)
    {
      if (!_childOnGoing) Shuffle();

      // The first Fail ends the call, OnGoing returns and resumes at this child next call, and
      // Success moves on. If every child succeeds, or there are none, the result is Success.
      for (int i = _runningChild; i < Nodes.Count; i++)
      {
        AINode child = Nodes[i];
        AiNodeStatus status = child.Execute(delta);
        _childOnGoing = status == AiNodeStatus.OnGoing;
        if (status == AiNodeStatus.Fail)
        {
          _runningChild = 0;
          return status;
        }
        else if (status == AiNodeStatus.OnGoing)
        {
          _runningChild = i;
          return AiNodeStatus.OnGoing;
        }
      }

      _runningChild = 0;
      return AiNodeStatus.Success;
    }
  }

  public class AISequence2 : AINode
  {
    private int _runningChild = 0;
    protected override void DoInit(Dictionary<string, string> data) { }
    protected override void DoDestroy() { }

    public override AiNodeStatus Execute(float delta)
    {
      // Same rule as AIRandomSequence in fixed child order.
      for (int i = _runningChild; i < Nodes.Count; i++)
      {
        AINode child = Nodes[i];
        AiNodeStatus status = child.Execute(delta);
        if (status == AiNodeStatus.Fail)
        {
          _runningChild = 0;
          return status;
        }
        else if (status == AiNodeStatus.OnGoing)
        {
          _runningChild = i;
          return AiNodeStatus.OnGoing;
        }
      }

      _runningChild = 0;
      return AiNodeStatus.Success;
    }
  }
}
