// Stand-in for UnityEngine's coroutines: yield instructions and the scheduler Engine.Frame drives. A coroutine runs to its first
// yield inside StartCoroutine; yielded IEnumerators (CustomYieldInstruction and WWW included) run nested; null and other values
// wait a frame, WaitForSeconds scaled time, WaitForEndOfFrame the frame's end, a Coroutine its end.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly double m_seconds;
		double m_until = -1;

		public WaitForSecondsRealtime(float time) { m_seconds = time; }

		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0)
				{
					m_until = Time.s_unscaled + m_seconds;
				}
				bool wait = Time.s_unscaled < m_until;
				if (!wait)
				{
					m_until = -1;
				}
				return wait;
			}
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, Routine }

		internal MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
		internal Wait m_wait;
		internal double m_until;
		internal int m_stamp;
		internal bool m_done;
	}

	public static partial class Engine
	{
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static int s_endOfFramePass;

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_owner = owner };
			c.m_stack.Push(routine ?? throw new NullReferenceException("routine is null"));
			owner.m_coroutines.Add(c);
			s_coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			c.m_done = true;
			RemoveRef(c.m_owner.m_coroutines, c);
		}

		static void Step(Coroutine c)
		{
			while (!c.m_done)
			{
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					StopCoroutine(c);
					return;
				}
				if (c.m_done)
				{
					return;
				}
				if (!more)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0)
					{
						StopCoroutine(c);
						foreach (Coroutine w in c.m_waiters)
						{
							Step(w);
						}
						return;
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					c.m_stack.Push(nested);
					continue;
				}
				c.m_stamp = Time.s_frame;
				c.m_wait = Coroutine.Wait.Frame;
				switch (yielded)
				{
					case WaitForSeconds w:
						c.m_wait = Coroutine.Wait.Seconds;
						c.m_until = Time.s_time + w.m_seconds;
						break;
					case WaitForEndOfFrame _:
						c.m_wait = Coroutine.Wait.EndOfFrame;
						c.m_stamp = s_endOfFramePass;
						break;
					case Coroutine other when !other.m_done:
						c.m_wait = Coroutine.Wait.Routine;
						other.m_waiters.Add(c);
						break;
				}
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			int pass = s_endOfFramePass;
			if (endOfFrame)
			{
				s_endOfFramePass++;
			}
			int count = s_coroutines.Count;
			for (int i = 0; i < count; i++)
			{
				Coroutine c = s_coroutines[i];
				if (c.m_done)
				{
					continue;
				}
				if (!c.m_owner.gameObject.activeInHierarchy)
				{
					StopCoroutine(c);
					continue;
				}
				bool ready = endOfFrame ? c.m_wait == Coroutine.Wait.EndOfFrame && c.m_stamp <= pass
					: c.m_wait == Coroutine.Wait.Frame ? c.m_stamp < Time.s_frame
					: c.m_wait == Coroutine.Wait.Seconds && c.m_stamp < Time.s_frame && Time.s_time >= c.m_until;
				if (ready)
				{
					Step(c);
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}
	}
}
