/// <summary>
/// The symbol a Reel is to stop on, by the symbol's object name.
/// </summary>
public class ReelOutcome
{
	public string symbolName;

	public ReelOutcome(string symbolName)
	{
		this.symbolName = symbolName;
	}
}
