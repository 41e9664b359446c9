/// <summary>
/// One state of an animal's state machine. The states are created fresh for each change, so they
/// may keep their own data.
/// </summary>
public abstract class State<T>
{
    /// <summary>Ids returned by EatingHay, PickUp and the wolf states.</summary>
    public enum StateType
    {
        SheepState_Eating = 2, SheepState_PickUp = 3,
        Wolf_LookForSheep = 20, Wolf_Running = 21, Wolf_Attacksheep = 22, Wolf_Runaway = 23
    }

    public abstract void Enter(T owner);
    public abstract void Execute(T owner);
    public abstract void Exit(T owner);
    public abstract int GetStateType();
}

/// <summary>
/// Runs the current state once per tick. A change is immediate: the old state exits, then the new
/// one becomes current before it enters, so an Enter may itself change state again and the last
/// change wins.
/// </summary>
public class StateMachine<T>
{
    T _owner;
    State<T> _current;
    State<T> _previous;

    public StateMachine(T owner)
    {
        _owner = owner;
    }

    public void ChangeState(State<T> newState)
    {
        _previous = _current;
        if (_current != null) {
            _current.Exit(_owner);
        }
        _current = newState;
        newState.Enter(_owner);
    }

    public void Update()
    {
        if (_current != null) {
            _current.Execute(_owner);
        }
    }

    public State<T> CurrentState() { return _current; }

    public State<T> PreviousState() { return _previous; }

    public bool isInState(int type)
    {
        return _current != null && _current.GetStateType() == type;
    }
}
