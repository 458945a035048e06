/*
 * Turns named layers into single-bit masks once, when the class is initialised, and sums them into
 * group masks for structures and clickable objects.
 */
using UnityEngine;

public class Layers{

	public static int grid = 1 << LayerMask.NameToLayer("Grid");
	public static int ui = 1 << LayerMask.NameToLayer ("UI");
	public static int projectile = 1 << LayerMask.NameToLayer ("Projectile");
	public static int wall = 1 << LayerMask.NameToLayer ("Wall");
	public static int structure = 1 << LayerMask.NameToLayer ("Structure");
	public static int rollingPin = 1 << LayerMask.NameToLayer ("RollingPin");
	public static int cake = 1 << LayerMask.NameToLayer ("Cake");
	public static int worker = 1 << LayerMask.NameToLayer ("Worker");
	public static int spice = 1 << LayerMask.NameToLayer ("Spice");
	/// <summary>
	/// Adding masks equals OR-ing them only while each layer name maps to a different layer; two
	/// names on the same layer would carry into another bit.
	/// </summary>
	public static int allStructures = wall + structure + rollingPin + cake;
	public static int playerClickable = wall + structure + rollingPin + cake + worker + spice;
}
