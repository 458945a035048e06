/*
 * Adds only a RawImage reference to UIControl, with no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMovie : UIControl {

	public RawImage m_rawImageComponent;

}
