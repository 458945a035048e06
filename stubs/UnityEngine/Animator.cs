// Stand-in for UnityEngine's Animator (one layer, instant transitions) and the controller/clip description Assets build in C#:
// RuntimeAnimatorController.AddParameter/AddState/AddAnyStateTransition, AnimatorState.AddTransition, AnimatorStateTransition.AddCondition
// (names as in UnityEditor.Animations), AnimationClip (length, isLooping, AddEvent). The first state added is the default state.
// Animation events call the named method on every MonoBehaviour of the animator's GameObject, passing the parameter its signature asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
	public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		internal float Default => type == AnimatorControllerParameterType.Float ? defaultFloat : type == AnimatorControllerParameterType.Int ? defaultInt : defaultBool ? 1 : 0;
	}

	public class AnimationEvent
	{
		public float time, floatParameter;
		public string functionName, stringParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}

	public class AnimationClip : Object
	{
		public float length;
		public bool isLooping;
		public AnimationEvent[] events = new AnimationEvent[0];

		public void AddEvent(AnimationEvent evt) => events = events.Append(evt).OrderBy(e => e.time).ToArray();
	}

	public struct AnimatorCondition
	{
		public AnimatorConditionMode mode;
		public string parameter;
		public float threshold;
	}

	public class AnimatorStateTransition
	{
		public AnimatorState destinationState;
		public bool hasExitTime, canTransitionToSelf = true;
		public float exitTime = 1f;
		public readonly List<AnimatorCondition> conditions = new List<AnimatorCondition>();

		public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter) =>
			conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
	}

	public class AnimatorState
	{
		public string name;
		public AnimationClip motion;
		public float speed = 1f;
		public readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();

		public AnimatorStateTransition AddTransition(AnimatorState destinationState)
		{
			AnimatorStateTransition t = new AnimatorStateTransition { destinationState = destinationState };
			transitions.Add(t);
			return t;
		}

		internal float Length => motion != null && motion.length > 0 ? motion.length : 1f;
	}

	public class RuntimeAnimatorController : Object
	{
		public readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
		public readonly List<AnimatorState> states = new List<AnimatorState>();
		public readonly List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();
		public AnimatorState defaultState;

		public AnimationClip[] animationClips => states.Where(s => s.motion != null).Select(s => s.motion).Distinct().ToArray();

		public void AddParameter(string name, AnimatorControllerParameterType type) => parameters.Add(new AnimatorControllerParameter { name = name, type = type });

		public AnimatorState AddState(string name, AnimationClip motion = null)
		{
			AnimatorState s = new AnimatorState { name = name, motion = motion };
			states.Add(s);
			defaultState ??= s;
			return s;
		}

		public AnimatorStateTransition AddAnyStateTransition(AnimatorState destinationState)
		{
			AnimatorStateTransition t = new AnimatorStateTransition { destinationState = destinationState };
			anyStateTransitions.Add(t);
			return t;
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash, fullPathHash;
		public float normalizedTime, length;

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == shortNameHash || h == fullPathHash;
		}
	}

	public class Animator : Behaviour
	{
		static readonly List<Animator> s_enabled = new List<Animator>();
		static readonly Dictionary<(Type, string), MethodInfo> s_receivers = new Dictionary<(Type, string), MethodInfo>();

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		RuntimeAnimatorController m_live;
		Dictionary<string, float> m_values;
		AnimatorState m_state;
		float m_time;
		bool m_fresh;

		public static int StringToHash(string name) => (int)Texture2D.Crc32(Encoding.UTF8.GetBytes(name));

		public AnimatorControllerParameter[] parameters => runtimeAnimatorController ? runtimeAnimatorController.parameters.ToArray() : new AnimatorControllerParameter[0];
		public int parameterCount => runtimeAnimatorController ? runtimeAnimatorController.parameters.Count : 0;

		void OnEnable() => s_enabled.Add(this);

		void OnDisable()
		{
			s_enabled.Remove(this);
			m_live = null;
		}

		bool Ensure()
		{
			if (!ReferenceEquals(m_live, runtimeAnimatorController))
			{
				m_live = runtimeAnimatorController;
				m_values = m_live == null ? null : m_live.parameters.ToDictionary(p => p.name, p => p.Default);
				Enter(m_live?.defaultState, 0);
			}
			return m_live != null;
		}

		void Enter(AnimatorState state, float normalizedTime)
		{
			m_state = state;
			m_time = state == null ? 0 : normalizedTime * state.Length;
			m_fresh = true;
		}

		void Set(string name, float value)
		{
			if (!Ensure())
			{
				Debug.LogWarning("Animator is not playing an AnimatorController");
			}
			else if (m_values.ContainsKey(name))
			{
				m_values[name] = value;
			}
			else
			{
				Debug.LogWarning("Parameter '" + name + "' does not exist.");
			}
		}

		float Get(string name) => Ensure() && m_values.TryGetValue(name, out float v) ? v : 0;

		public void SetBool(string name, bool value) => Set(name, value ? 1 : 0);
		public void SetInteger(string name, int value) => Set(name, value);
		public void SetFloat(string name, float value) => Set(name, value);
		public void SetTrigger(string name) => Set(name, 1);
		public void ResetTrigger(string name) => Set(name, 0);
		public bool GetBool(string name) => Get(name) != 0;
		public int GetInteger(string name) => (int)Get(name);
		public float GetFloat(string name) => Get(name);

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			AnimatorState s = Ensure() ? m_live.states.Find(x => StringToHash(x.name) == stateNameHash || StringToHash("Base Layer." + x.name) == stateNameHash) : null;
			if (s == null)
			{
				Debug.LogWarning("Animator.GotoState: State could not be found");
			}
			else if (s != m_state || !float.IsNegativeInfinity(normalizedTime))
			{
				Enter(s, float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime);
			}
		}

		/// <summary>
		/// layerIndex is ignored and the single layer is read, whereas Unity reads the layer given.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => !Ensure() || m_state == null ? default : new AnimatorStateInfo
		{
			shortNameHash = StringToHash(m_state.name),
			fullPathHash = StringToHash("Base Layer." + m_state.name),
			normalizedTime = m_time / m_state.Length,
			length = m_state.Length,
		};

		/// <summary>
		/// Every animator advances by the scaled delta that Engine.Frame passes, whereas Unity's
		/// Animator also has an update mode for unscaled time or the physics step, which this stub
		/// lacks.
		/// </summary>
		internal static void UpdateAll(float dt)
		{
			foreach (Animator a in s_enabled.ToArray())
			{
				if (a && a.enabled && a.gameObject.activeInHierarchy && a.Ensure() && a.m_state != null)
				{
					a.Step(dt);
				}
			}
		}

		void Step(float dt)
		{
			AnimatorState state = m_state;
			float len = state.Length, t0 = m_time, t1 = m_time + dt * speed * state.speed;
			bool fresh = m_fresh;
			m_time = t1;
			m_fresh = false;
			if (state.motion != null && t1 >= t0)
			{
				bool loop = state.motion.isLooping;
				List<AnimationEvent> crossed = new List<AnimationEvent>();
				for (int k = loop ? (int)Math.Floor(t0 / len) : 0; k <= (loop ? (int)Math.Floor(t1 / len) : 0); k++)
				{
					crossed.AddRange(state.motion.events.Where(e => k * len + e.time <= t1 && (fresh ? k * len + e.time >= t0 : k * len + e.time > t0)));
				}
				crossed.ForEach(e => Send(e, state.motion));
			}
			if (m_state != state || m_live == null)
			{
				return;
			}
			AnimatorStateTransition tr = m_live.anyStateTransitions.Find(x => (x.canTransitionToSelf || x.destinationState != m_state) && Ready(x)) ?? m_state.transitions.Find(Ready);
			if (tr != null)
			{
				foreach (AnimatorCondition c in tr.conditions)
				{
					if (m_live.parameters.Find(p => p.name == c.parameter)?.type == AnimatorControllerParameterType.Trigger)
					{
						m_values[c.parameter] = 0;
					}
				}
				Enter(tr.destinationState, 0);
			}
		}

		bool Ready(AnimatorStateTransition tr) => (tr.hasExitTime || tr.conditions.Count > 0) && (!tr.hasExitTime || m_time / m_state.Length >= tr.exitTime)
			&& tr.conditions.TrueForAll(c => Holds(c, m_values.TryGetValue(c.parameter, out float v) ? v : 0));

		static bool Holds(AnimatorCondition c, float v) => c.mode switch
		{
			AnimatorConditionMode.If => v != 0,
			AnimatorConditionMode.IfNot => v == 0,
			AnimatorConditionMode.Greater => v > c.threshold,
			AnimatorConditionMode.Less => v < c.threshold,
			AnimatorConditionMode.Equals => v == c.threshold,
			_ => v != c.threshold,
		};

		void Send(AnimationEvent e, AnimationClip clip)
		{
			bool received = false;
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				MethodInfo m = Receiver(mb.GetType(), e.functionName);
				if (m == null)
				{
					continue;
				}
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				try
				{
					m.Invoke(mb, ps.Length == 0 ? null : new[] { Argument(ps[0].ParameterType, e) });
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException);
				}
			}
			if (!received)
			{
				Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
			}
		}

		static object Argument(Type t, AnimationEvent e) =>
			t == typeof(string) ? e.stringParameter : t == typeof(int) ? e.intParameter : t == typeof(float) ? e.floatParameter :
			t == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;

		static MethodInfo Receiver(Type type, string name)
		{
			if (!s_receivers.TryGetValue((type, name), out MethodInfo found))
			{
				for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
				}
				s_receivers[(type, name)] = found;
			}
			return found;
		}
	}
}
