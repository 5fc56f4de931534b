// Stand-in for UnityEngine (Unity engine, run headless): coroutines, yield instructions and async operations.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_ResumeAt;
		internal int m_YieldFrame;
		internal bool m_Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until < 0) m_Until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_Until) return true;
				m_Until = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	// Work done by the loop at the end of a frame (scene loads, resource loads); stays at 0.9 while activation is held back.
	public class AsyncOperation : YieldInstruction
	{
		internal Action m_Work;
		Action<AsyncOperation> m_Completed;

		public bool isDone { get; private set; }
		public float progress { get; private set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}

		internal AsyncOperation() { }
		internal AsyncOperation(Action work) { m_Work = work; Engine.s_PendingOps.Add(this); }

		// returns true once finished
		internal bool Step()
		{
			if (isDone) return true;
			if (!allowSceneActivation) { progress = 0.9f; return false; }
			// The whole job runs inside this one call, so progress goes from 0 straight to 1, or
			// rests at 0.9 while activation is held back; Unity loads over several frames and
			// reports progress in between.
			try { m_Work?.Invoke(); }
			catch (Exception e) { Engine.LogException(e); }
			progress = 1f;
			isDone = true;
			Action<AsyncOperation> done = m_Completed;
			m_Completed = null;
			if (done != null)
			{
				try { done(this); }
				catch (Exception e) { Engine.LogException(e); }
			}
			return true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
		internal ResourceRequest(Func<Object> load) : base() { m_Work = () => m_Asset = load(); Engine.s_PendingOps.Add(this); }
	}

	// The running coroutines, stepped by the loop.
	internal static class Coroutines
	{
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Engine.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			s_All.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_All.ToArray())
				if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			s_All.Remove(c);
		}

		static void Step(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Engine.LogException(e); Finish(c); return; }
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction))
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = y;
				c.m_YieldFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.m_ResumeAt = Time.time + w.m_Seconds;
				return;
			}
		}

		// phases of a frame: 0 after FixedUpdate, 1 after Update, 2 end of frame
		static bool Ready(Coroutine c, int phase)
		{
			object y = c.m_Wait;
			if (y is WaitForEndOfFrame) return phase == 2;
			if (y is WaitForFixedUpdate) return phase == 0 && c.m_YieldFrame < Time.frameCount;
			if (phase != 1 || c.m_YieldFrame >= Time.frameCount) return false;
			switch (y)
			{
				case WaitForSeconds _: return Time.time >= c.m_ResumeAt;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case AsyncOperation op: return op.isDone;
				case Coroutine co: return co.m_Done;
				default: return true;
			}
		}

		internal static void ResumeFixed() { Resume(0); }
		internal static void Resume(bool endOfFrame) { Resume(endOfFrame ? 2 : 1); }

		static void Resume(int phase)
		{
			foreach (Coroutine c in s_All.ToArray())
			{
				if (c.m_Done) continue;
				if (!c.m_Owner || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
				bool ready;
				try { ready = Ready(c, phase); }
				catch (Exception e) { Engine.LogException(e); Finish(c); continue; }
				if (ready) Step(c);
			}
		}
	}

	// Invoke / InvokeRepeating calls waiting for their time.
	internal static class Invokes
	{
		class Entry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Due;
			public float Rate;
		}

		static readonly List<Entry> s_All = new List<Entry>();

		internal static void Clear() { s_All.Clear(); }

		internal static void Add(MonoBehaviour target, string method, float time, float rate)
		{
			s_All.Add(new Entry { Target = target, Method = method, Due = Time.time + time, Rate = rate });
		}

		internal static void Cancel(MonoBehaviour target, string method)
		{
			s_All.RemoveAll(e => e.Target == (object)target && (method == null || e.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return s_All.Exists(e => e.Target == (object)target && (method == null || e.Method == method));
		}

		internal static void Run()
		{
			foreach (Entry e in s_All.ToArray())
			{
				if (!e.Target) { s_All.Remove(e); continue; }
				if (Time.time < e.Due || !s_All.Contains(e)) continue;
				if (e.Rate > 0) e.Due += e.Rate;
				else s_All.Remove(e);
				if (!Engine.CallMessage(e.Target, e.Method, null))
					Engine.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
			}
		}
	}
}
