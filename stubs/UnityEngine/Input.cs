// Stand-in for UnityEngine (Unity engine, run headless): Input (touches, mouse, keys) fed by simulated events, one a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		struct Event
		{
			public bool isTouch;
			public Vector2 position;
			public TouchPhase phase;
			public KeyCode key;
		}

		static readonly Queue<Event> queue = new Queue<Event>();
		static readonly List<Touch> current = new List<Touch>();
		static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		static float lastTouchTime;

		public static int touchCount => current.Count;
		public static Touch[] touches => current.ToArray();
		public static Touch GetTouch(int index) => current[index];
		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int button) => mouseHeld[button];
		public static bool GetMouseButtonDown(int button) => mouseDown[button];
		public static bool GetMouseButtonUp(int button) => mouseUp[button];
		public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

		// Stand-in only: queues a touch of finger 0 (and the same with mouse button 0), delivered on a later frame.
		public static void SimulateTouch(Vector2 screenPosition, TouchPhase phase)
		{
			lock (queue)
				queue.Enqueue(new Event { isTouch = true, position = screenPosition, phase = phase });
		}

		// Stand-in only: queues a key press: GetKeyDown is true for one frame, GetKeyUp on the next.
		public static void SimulateKey(KeyCode key)
		{
			lock (queue)
				queue.Enqueue(new Event { key = key });
		}

		// Stand-in only: true while simulated events wait for their frame.
		public static bool HasPendingEvents { get { lock (queue) return queue.Count > 0; } }

		// Stand-in only: called by the engine loop at the start of each frame; moves the next queued event into this frame.
		public static void BeginFrame()
		{
			for (int i = current.Count - 1; i >= 0; i--)
			{
				var t = current[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					current.RemoveAt(i);
				else
				{
					t.phase = TouchPhase.Stationary;
					t.deltaPosition = Vector2.zero;
					current[i] = t;
				}
			}
			for (int b = 0; b < 3; b++)
			{
				mouseDown[b] = false;
				mouseUp[b] = false;
			}
			keysUp.Clear();
			keysUp.UnionWith(keysDown);
			keysHeld.ExceptWith(keysDown);
			keysDown.Clear();

			Event e;
			lock (queue)
			{
				if (queue.Count == 0)
					return;
				e = queue.Dequeue();
			}
			if (e.isTouch)
				ApplyTouch(e.position, e.phase);
			else
			{
				keysDown.Add(e.key);
				keysHeld.Add(e.key);
			}
		}

		static void ApplyTouch(Vector2 position, TouchPhase phase)
		{
			int index = current.FindIndex(t => t.fingerId == 0);
			var touch = index >= 0 ? current[index] : new Touch { fingerId = 0, position = position, tapCount = 1 };
			touch.deltaPosition = phase == TouchPhase.Began ? Vector2.zero : position - touch.position;
			touch.deltaTime = Time.time - lastTouchTime;
			touch.position = position;
			touch.rawPosition = position;
			touch.phase = phase;
			lastTouchTime = Time.time;
			if (index >= 0)
				current[index] = touch;
			else
				current.Add(touch);

			mousePosition = new Vector3(position.x, position.y, 0f);
			bool held = phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
			mouseDown[0] = phase == TouchPhase.Began;
			mouseUp[0] = mouseHeld[0] && !held;
			mouseHeld[0] = held;
		}
	}
}
