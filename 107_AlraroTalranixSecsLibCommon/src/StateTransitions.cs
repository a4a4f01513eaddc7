/*
 * Records the permitted changes between states of type T and tells whether a given change is
 * permitted, while StateChangedEventArgs carries an old and a new state to handlers. Add appends a
 * Transition holding both states and a number, without rejecting duplicates. Contains scans the
 * list and compares both states with Equals, ignoring the number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Common
{
  public class StateChangedEventArgs<T>: EventArgs
  {
    public T OldState{get; private set;}
    public T NewState { get; private set; }

    public StateChangedEventArgs(T oldState, T newState)
    {
      OldState = oldState;
      NewState = newState;
    }

  }

  public class StateTransitions<T>
  {
    private TransitionList transitions = new TransitionList();

    public void Add(T currentState, T newState, int nr)
    {
      transitions.Add(new Transition(currentState, newState, nr));
    }

    public bool Contains(T currentState, T newState)
    {
      return transitions.Any(p => p.CurrentState.Equals(currentState) &&
                           p.NewState.Equals(newState));
    }

    private class TransitionList:List<Transition>
    {
      /// <summary>
      /// Single throws when no transition or more than one matches, and the catch turns both cases
      /// into null.
      /// </summary>
      public Transition this[T currentState, T newState]
      {
        get
        {
          try
          {
            return this.Single(p => p.CurrentState.Equals(currentState) &&
                                  p.NewState.Equals(newState));
          }
          catch
          {
            return null;
          }
        }
      }
    }

    private class Transition
    {
      public T CurrentState { get; private set; }
      public T NewState { get; private set; }
      public int Number { get; private set; }

      public Transition(T currentState, T newState, int nr)
      {
        CurrentState = currentState;
        NewState = newState;
        Number = nr;
      }

      /// <summary>
      /// Sums both state hashes, matching Equals, which compares both states and ignores Number.
      /// </summary>
      public override int GetHashCode()
      {
        return CurrentState.GetHashCode() + NewState.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        Transition item = obj as Transition;

        if (item == null) return false;

        if (CurrentState.Equals(item.CurrentState))
          return NewState.Equals(item.NewState);
        else return false;
      }
    }
  }
}
