// Stand-in for the maker's touch library: turns the engine's touches into Touch objects and hands them out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalterelTouch {
	public class Touch {
		internal readonly List<object> Holders = new List<object>();
		internal TouchPhase Phase;

		public Vector2 Position { get; internal set; }
		public bool IsCancelledOrEnded { get { return Phase == TouchPhase.Ended || Phase == TouchPhase.Canceled; } }
	}

	public interface ISingleTouchObserver {
		bool OnTouchBegan(Touch touch);   // true takes the touch
		void OnTouchMoved(Touch touch);
		void OnTouchEnded(Touch touch);
		void OnTouchCancelled(Touch touch);
	}

	// Offered the touches nobody holds; true takes the touch.
	public interface IUnboundSingleTouchObserver {
		bool OnUnboundTouchBegan(Touch touch);
		bool OnUnboundTouchMoved(Touch touch);
		bool OnUnboundTouchEnded(Touch touch);
		bool OnUnboundTouchCancelled(Touch touch);
	}

	// A touchable box: the bounds of the renderers beneath (UseRendererBounds) or Center/Extents, in local space.
	public class TouchArea : MonoBehaviour {
		public Camera Camera;
		public int Priority;
		public bool TouchAnywhere;
		public bool UseRendererBounds = true;
		public Vector3 Center;
		public Vector3 Extents;
		public bool UseUnboundTouches;

		public Bounds LocalBounds {
			get {
				if (!UseRendererBounds) return new Bounds(Center, 2 * Extents);
				Bounds? local = null;
				foreach (var r in GetComponentsInChildren<Renderer>()) {
					var b = Map(r.localBounds, p => transform.InverseTransformPoint(r.transform.TransformPoint(p)));
					if (local == null) local = b;
					else { var u = local.Value; u.Encapsulate(b); local = u; }
				}
				return local ?? new Bounds(Vector3.zero, Vector3.zero);
			}
		}

		public Bounds Bounds { get { return Map(LocalBounds, transform.TransformPoint); } }

		internal bool Contains(Touch touch) {
			if (TouchAnywhere) return true;
			var point = (Camera ? Camera : Camera.main).ScreenToWorldPoint(touch.Position);
			var b = Bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}

		internal void TouchDown(Touch touch) {
			foreach (var observer in GetComponents<TouchAreaObserver>()) {
				if (observer.TouchDownDelegate != null) observer.TouchDownDelegate(this, touch);
			}
		}

		// The box around the eight corners of b carried by f.
		private static Bounds Map(Bounds b, Func<Vector3, Vector3> f) {
			var result = new Bounds(f(b.min), Vector3.zero);
			for (int i = 1; i < 8; i++) {
				result.Encapsulate(f(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z)));
			}
			return result;
		}
	}

	// Tells its object's scripts when the TouchArea beside it takes a touch.
	public class TouchAreaObserver : MonoBehaviour {
		public Action<TouchArea, Touch> TouchDownDelegate { get; set; }
	}

	// One in the scene. Each frame it offers each new touch to the observers and the enabled touch areas,
	// highest priority first (the nearer one first on a tie), until one takes it.
	public class TouchDispatcher : MonoBehaviour {
		private class Entry {
			public ISingleTouchObserver Observer;
			public int Priority;
			public bool Swallow;
		}

		private static TouchDispatcher s_Instance;
		private readonly List<Entry> m_Observers = new List<Entry>();
		private readonly Dictionary<int, Touch> m_Touches = new Dictionary<int, Touch>();

		public static TouchDispatcher Instance {
			get {
				if (!s_Instance) s_Instance = FindObjectOfType<TouchDispatcher>();
				return s_Instance;
			}
		}

		public void Add(ISingleTouchObserver observer, int priority, bool swallow) {
			Remove(observer);
			m_Observers.Add(new Entry { Observer = observer, Priority = priority, Swallow = swallow });
		}

		public void Remove(ISingleTouchObserver observer) {
			m_Observers.RemoveAll(entry => entry.Observer == observer);
		}

		void Update() {
			var seen = new List<int>();
			foreach (var t in Input.touches) {
				seen.Add(t.fingerId);
				Feed(t.fingerId, t.position, t.phase);
			}
			foreach (var id in new List<int>(m_Touches.Keys)) {
				if (!seen.Contains(id)) Feed(id, m_Touches[id].Position, TouchPhase.Canceled);
			}
		}

		private void Feed(int id, Vector2 position, TouchPhase phase) {
			Touch touch;
			if (phase == TouchPhase.Began || !m_Touches.TryGetValue(id, out touch)) m_Touches[id] = touch = new Touch();
			touch.Position = position;
			touch.Phase = phase;
			if (touch.IsCancelledOrEnded) {
				m_Touches.Remove(id);
				var ended = phase == TouchPhase.Ended;
				if (touch.Holders.Count == 0) Offer(touch, u => ended ? u.OnUnboundTouchEnded(touch) : u.OnUnboundTouchCancelled(touch), false);
				else foreach (var holder in touch.Holders) {
					var observer = holder as ISingleTouchObserver;
					if (observer == null || !Alive(observer)) continue;
					if (ended) observer.OnTouchEnded(touch);
					else observer.OnTouchCancelled(touch);
				}
			} else if (phase == TouchPhase.Began) {
				if (!Offer(touch, null, true)) Offer(touch, u => u.OnUnboundTouchBegan(touch), false);
			} else if (touch.Holders.Count == 0) {
				if (phase == TouchPhase.Moved) Offer(touch, u => u.OnUnboundTouchMoved(touch), true);
			} else if (phase == TouchPhase.Moved) {
				foreach (var holder in touch.Holders) {
					var observer = holder as ISingleTouchObserver;
					if (observer != null && Alive(observer)) observer.OnTouchMoved(touch);
				}
			}
		}

		// Offers a touch, highest priority first, until one swallows it: to the observers (OnTouchBegan, or the
		// unbound call when given) and, when withAreas, to the enabled areas it hits (for an unbound touch only
		// those with UseUnboundTouches). Returns whether one took it.
		private bool Offer(Touch touch, Func<IUnboundSingleTouchObserver, bool> unbound, bool withAreas) {
			var candidates = new List<KeyValuePair<object, int>>();
			foreach (var entry in m_Observers) {
				if (Alive(entry.Observer) && (unbound == null || entry.Observer is IUnboundSingleTouchObserver)) {
					candidates.Add(new KeyValuePair<object, int>(entry, entry.Priority));
				}
			}
			if (withAreas) {
				foreach (var area in FindObjectsOfType<TouchArea>()) {
					if (area.enabled && (unbound == null || area.UseUnboundTouches)) candidates.Add(new KeyValuePair<object, int>(area, area.Priority));
				}
			}
			var taken = false;
			foreach (var candidate in candidates.OrderByDescending(c => c.Value).ThenBy(c => Depth(c.Key))) {
				var entry = candidate.Key as Entry;
				if (entry != null) {
					var unboundObserver = entry.Observer as IUnboundSingleTouchObserver;
					if (unbound == null ? !entry.Observer.OnTouchBegan(touch) : !unbound(unboundObserver)) continue;
					taken = true;
					touch.Holders.Add(entry.Observer);
					if (entry.Swallow) break;
				} else {
					var area = (TouchArea)candidate.Key;
					if (!area.Contains(touch)) continue;
					taken = true;
					touch.Holders.Add(area);
					area.TouchDown(touch);
					break;
				}
			}
			return taken;
		}

		private static bool Alive(object observer) {
			var o = observer as UnityEngine.Object;
			return !ReferenceEquals(o, null) ? (bool)o : observer != null;
		}

		private static float Depth(object candidate) {
			var entry = candidate as Entry;
			var component = (entry != null ? entry.Observer : candidate) as Component;
			return component ? component.transform.position.z : 0f;
		}
	}
}
