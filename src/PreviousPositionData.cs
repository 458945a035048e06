/// <summary>
/// A point back along an enemy's route (EnemyUnit.EstimatePreviousPositionUsingDistance), with the
/// waypoint index and direction the enemy should resume with there.
/// </summary>
public class PreviousPositionData
{
	public FVector2 position;
	public int destinationIndex;
	public bool movingForward;
}
