/// <summary>
/// Hooks a level's optional script gets from Level.
/// </summary>
public interface ILevelScript
{
	void Initialize();
	void Think();
	void FrameUpdate();
	void TransitionToDay();
	void Cleanup();
	void SpecialMessage(string msg, object obj);
}
