/*
 * A state driven by a context: Enter stores the context and raises Load, Leave raises Unload and
 * then drops the context, and Execute asks the parent state's context to switch to this state.
 */
using System;


namespace GALVONIA.State.GenericStateMachine
{
	internal class GenericState: IState
	{
		private IStateContext _stateContext;

		#region IState Members

		public event System.EventHandler Load;


		public event System.EventHandler Unload;


		public void Execute(IState parent)
		{
			if (parent is GenericState)
			{
				((GenericState)parent).Context.ExecuteTransition(this);
			}
			else
			{
				throw new Exception("The parent state is not derive from GenericState!");
			}
		}

		public IStateContext Context
		{
			get
			{
				System.Diagnostics.Debug.Assert(_stateContext != null);
				return _stateContext;
			}
		}
		

		public void Enter(IStateContext context)
		{
			System.Diagnostics.Debug.Assert(context != null);
			_stateContext = context;

			OnLoad();
		}

		internal virtual void OnLoad()
		{
			if (Load != null)
				Load(this, new System.EventArgs());
		}

		public void Leave()
		{
			OnUnload();

			// Cleared only after Unload, so Unload handlers can still use Context.
			_stateContext = null;
		}

		internal virtual void OnUnload()
		{
			if (Unload != null)
				Unload(this, new System.EventArgs());
		}
#endregion

	}
}
