/*
 * Sets the attached camera to sort transparent objects by depth along its view axis. Because of
 * ExecuteInEditMode, this also happens in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class Perspective2DSortMode : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
    }
}
