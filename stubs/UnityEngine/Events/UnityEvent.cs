// Stand-in for UnityEngine.Events: UnityAction and UnityEvent, with listeners added in code (Assets wires the scenes with AddListener).
// Each listener is kept in a serialised list with its target Object, so Instantiate copies it and, as with Unity's
// persistent calls, a listener whose target lies inside a cloned hierarchy calls the clone's copy; a destroyed target is skipped.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	class PersistentCall
	{
		[SerializeField] Object m_Target;
		[SerializeField] Delegate m_Call;

		internal static PersistentCall Of(Delegate call) => new PersistentCall { m_Call = call, m_Target = call.Target as Object };

		internal Delegate Get()
		{
			if (!ReferenceEquals(m_Target, null) && !ReferenceEquals(m_Target, m_Call.Target))
				m_Call = Delegate.CreateDelegate(m_Call.GetType(), m_Target, m_Call.Method);
			return m_Call;
		}

		internal bool Live => ReferenceEquals(m_Target, null) || m_Target != null;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

		internal void Add(Delegate call) { m_Calls.Add(PersistentCall.Of(call)); }
		internal void Remove(Delegate call) { m_Calls.RemoveAll(c => c.Get().Equals(call)); }
		public void RemoveAllListeners() { m_Calls.Clear(); }

		internal List<Delegate> Calls()
		{
			List<Delegate> calls = new List<Delegate>();
			foreach (PersistentCall c in m_Calls)
				if (c.Live)
					calls.Add(c.Get());
			return calls;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { foreach (Delegate c in Calls()) ((UnityAction)c)(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (Delegate c in Calls()) ((UnityAction<T0>)c)(arg0); }
	}
}
