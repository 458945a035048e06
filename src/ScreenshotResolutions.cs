/// <summary>
/// A named width and height that Unity serializes inside whatever holds it.
/// </summary>
[System.Serializable]
public class ScreenshotResolutions
{
	public string m_name = "";
	public int m_width;
	public int m_height;
}
