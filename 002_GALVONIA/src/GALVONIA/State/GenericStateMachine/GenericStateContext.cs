/*
 * Holds the current state and switches it: ExecuteTransition leaves the old state, calls the
 * OnStateLeft hook, stores the new state and enters it with itself as context. Tag carries data
 * that states read through their context.
 */
using System;

namespace GALVONIA.State.GenericStateMachine
{
	internal class GenericStateContext : IStateContext
	{
		protected IState _curState = null;
		
		private object _contextData = null;

		
		#region Property
		/// <summary>
		/// Gets or sets the <see cref="Tag"/> property.
		/// </summary>
		public object Tag
		{
			get
			{
				return _contextData;
			}

			set
			{
				_contextData = value;
			}
		}
#endregion

		/// <summary>
		/// Constructor for no argument.
		/// </summary>
		public GenericStateContext()
		{
		}

		/// <summary>
		/// Constructor with argument.
		/// </summary>
		public GenericStateContext(IState initialState)
		{
			ExecuteTransition(initialState);
		}

#region protected virtual methods
		protected virtual void OnStateLeft(IState oldState, IState nextState)
		{
		}
#endregion



#region public virtual methods
		public virtual void ExecuteTransition(IState newState)
		{
			if (newState == null) throw new ArgumentNullException("newState");
			if (_curState != null)
			{
				if (_curState != null)
					_curState.Leave();
			}
			// Runs after the old state's Leave and before the new state's Enter; oldState is null
			// on the first transition.
			OnStateLeft(_curState, newState);
			_curState = newState;
			if (_curState != null)
				_curState.Enter(this);
		}
#endregion
	}
}
