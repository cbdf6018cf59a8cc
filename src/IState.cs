/// <summary>
/// One state of an AI agent's StateMachine.
/// </summary>
public interface IState
{
    void Tick();
    void OnEnter();
    void OnExit();
}
