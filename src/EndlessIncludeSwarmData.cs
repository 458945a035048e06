/// <summary>
/// Holds an id with a minimum and maximum STR pair, defaulting to empty and zero, and returns
/// field-by-field copies.
/// </summary>
public class EndlessIncludeSwarmData
{
	public string id;
	public int minSTR;
	public int maxSTR;
	
	public EndlessIncludeSwarmData()
	{
		id = "";
		minSTR = 0;
		maxSTR = 0;
	}
	
	public EndlessIncludeSwarmData Copy()
	{
		return new EndlessIncludeSwarmData
		{
			id = id,
			minSTR = minSTR,
			maxSTR = maxSTR
		};
	}
}
