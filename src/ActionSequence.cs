/// <summary>
/// A chain of actions; its pocket carries the caller's data to the finish handler.
/// </summary>
public class ActionSequence
{
	public object pocket;
}
