/*
 * Lets an animation event ask the enemy unit on this object or a parent to spawn spice.
 */
using UnityEngine;

public class SpawnSpiceFromAnim : MonoBehaviour 
{
	public void SpawnSpice() 
	{
		EnemyUnit parent = GetComponentInParent<EnemyUnit> ();
		if (parent)
		{
			parent.SpawnSpice ();
		}
	}
}
