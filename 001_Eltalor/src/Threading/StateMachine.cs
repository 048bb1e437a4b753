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
}
