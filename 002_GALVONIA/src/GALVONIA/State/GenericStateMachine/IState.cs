namespace GALVONIA.State.GenericStateMachine
{
  /// <summary>
  /// Interface for a state within the generic state machine
  /// </summary>
  internal interface IState
  {
    /// <summary>
    /// Executes the state
    /// </summary>
    /// <param name="parent">The parent state</param>
    void Execute(IState parent);

    /// <summary>
    /// Is called when the state is entered
    /// </summary>
    /// <param name="context">The state context</param>
    void Enter(IStateContext context);

    /// <summary>
    /// Is called when the state shall be left
    /// </summary>
    void Leave();

    /// <summary>
    /// Gets the state context that contains this state
    /// </summary>
    IStateContext Context { get; }
  }
}
