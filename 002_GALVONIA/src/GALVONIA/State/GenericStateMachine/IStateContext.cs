namespace GALVONIA.State.GenericStateMachine
{
  /// <summary>
  /// Interface defining a state context. It contains the states and controls the execution of the different states
  /// </summary>
  internal interface IStateContext
  {
    /// <summary>
    /// Sets or gets an arbitrary object attached to the context
    /// </summary>
    object Tag { get; set; }

    /// <summary>
    /// Executes a state transition – switches from one state to the next one which is given as parameter.
    /// </summary>
    /// <param name="newState"></param>
    void ExecuteTransition(IState newState);
  }
}
