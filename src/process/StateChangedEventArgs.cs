/*
 * Holds the old and new States of a change, fixed at construction and serializable.
 */
using System;

namespace com.elvanex.process
{
	[Serializable]
	public class StateChangedEventArgs 
	{
		public readonly States FromState;
		public readonly States ToState;
		public StateChangedEventArgs(States fromState, States toState)
		{
			FromState = fromState;
			ToState = toState;
		}
	}

}
