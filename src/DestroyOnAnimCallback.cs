/*
 * Removes the Unit found on this object or a parent: a pooled unit leaves the
 * waiting-to-deactivate list and is deactivated, and any other unit is destroyed.
 */
using UnityEngine;


public class DestroyOnAnimCallback : MonoBehaviour
{
	public void DestroyUnit()
    {
        Unit unit = GetComponentInParent<Unit>();
        if (!unit)
        {
            return;
        }
        if (unit.m_poolUnit)
        {
            UnitSystem.Get().RemoveUnitFromWaitingToDeactivateList(unit);
            unit.Deactivate();
        }
        else
        {
            Destroy(unit.gameObject);
        }
    }
}
