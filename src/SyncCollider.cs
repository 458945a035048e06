/*
 * Empty base component; the box and circle collider components derive from it.
 */
using UnityEngine;

public class SyncCollider : MonoBehaviour
{

}
