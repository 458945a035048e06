// Blank art: sprites cut from one small blank texture, silent clips, and the animator controllers the UI plays, named plainly.
using UnityEngine;

public static class Art
{
	static Texture2D s_texture;

	public static Sprite Sprite(string name)
	{
		s_texture = s_texture ?? new Texture2D(4, 4, TextureFormat.ARGB32, false) { name = "Blank" };
		Sprite sprite = UnityEngine.Sprite.Create(s_texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	public static AudioData Sound(string name, float seconds = 0.5f, bool music = false)
	{
		AudioData data = ScriptableObject.CreateInstance<AudioData>();
		data.name = name;
		data.sources = new[] { AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false) };
		data.loop = data.music = music;
		return data;
	}

	// The ready button: day, glowing when all is ready, night; ReadyDefendButton lets a click through in Day and ReadyGlow.
	public static RuntimeAnimatorController ReadyButton()
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController { name = "ReadyButton" };
		foreach (AnimParams p in new[] { AnimParams.readyGlow, AnimParams.transitionToDay, AnimParams.transitionToNight })
		{
			c.AddParameter(p.ToString(), AnimatorControllerParameterType.Bool);
		}
		AnimatorState day = c.AddState(AnimStates.Day.ToString()), glow = c.AddState(AnimStates.ReadyGlow.ToString()), night = c.AddState("Night");
		day.AddTransition(glow).AddCondition(AnimatorConditionMode.If, 0, "readyGlow");
		glow.AddTransition(day).AddCondition(AnimatorConditionMode.IfNot, 0, "readyGlow");
		c.AddAnyStateTransition(night).AddCondition(AnimatorConditionMode.If, 0, "transitionToNight");
		c.anyStateTransitions[0].canTransitionToSelf = false;
		night.AddTransition(day).AddCondition(AnimatorConditionMode.If, 0, "transitionToDay");
		return c;
	}
}
