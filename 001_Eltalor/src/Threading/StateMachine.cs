/*
 * Runs an integer state machine one step per StateMachineLoop call, asking the caller's delegate
 * for the state it wants next. A state gets one Entry call, then Body calls for as long as the
 * delegate returns the same state. Returning a different state causes a single Exit call before
 * the new state starts at Entry. The state starts at -1 until Reset sets one, and each step
 * reports the timer armed through Timeout.
 */
namespace Eltalor.Threading
{
    /// <summary>
    /// Our delegate that will return the next state.
    /// </summary>
    public delegate int StateMachineCoreDelegate(StateMachine data, int state, SubState substate);

    public enum SubState
    {
        Entry,
        Body,
        Exit,
        Begin = Entry,
        Enter = Entry,
        Execute = Body,
        Running = Body,
        End = Exit
    }

    public sealed class StateMachine
    {
        private SubState substate;
        private int state = -1;
        private int exitState = -1;
        private int nextState = -1;
        private StateMachineCoreDelegate sm;
        private Timeout timer;

        public StateMachine(StateMachineCoreDelegate sm)
        {
            this.timer = new Timeout();
            this.sm = sm;
        }
        
        public bool StateMachineLoop()
        {
            // The delegate always receives the state and sub-state from before this step, so it
            // can tell Entry, Body and Exit apart.
            exitState = sm(this, state, substate);

            // The Exit return value is ignored: from state 2, returning 5 stores nextState 5, the
            // Exit call still sees state 2, and the following call enters state 5.
            if (substate == SubState.Exit)
            {
                substate = SubState.Entry;
                state = nextState;
            }
            else if (exitState != state)
            {
                substate = SubState.Exit;
                nextState = exitState;
            }
            else
            {
                substate = SubState.Body;
            }

            return timer.IsTimeout();
        }

        /// <summary>
        /// Overwrites every pending target so that no stale Exit target survives the reset.
        /// </summary>
        public void Reset(int resetstate)
        {
            timer.Stop();
            substate = SubState.Entry;
            state = resetstate;
            exitState = resetstate;
            nextState = resetstate;
        }

        public int Timeout
        {
            set { timer.Reset(value); }
        }

        public int CurrentState
        {
            get { return state; }
        }
    }
}
