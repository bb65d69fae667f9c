/*
 * Runs the lifecycle of a bubble-play scene by counting player input as interactions and switching
 * between Playing, Exiting and Exit. When the player has been idle long enough after enough major
 * actions, the scene moves from Playing to Exiting and a coroutine has the guest, then the host,
 * say goodbye. Any interaction during Exiting returns the scene to Playing and stops that goodbye.
 * When the host reports its goodbye finished, the scene moves to Exit, which destroys the bubbles,
 * disables touch areas and fires the home button. The enabled instance is published through the
 * static Current, so other code can report input through the static Interaction method.
 */
using Friends;
using Friends.Buttons;
using CalterelDebug;
using CalterelTouch;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Friends.Bubble
{
	public class BubbleSceneController : MonoBehaviour 
	{
		#region Public and Supporting Definitions

		/// <summary>
		/// Unknown is the default value of m_State until Start moves the scene to Playing.
		/// </summary>
		public enum BubbleSceneControllerState
		{
			Unknown,
			Playing,
			Exiting,
			Exit
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// OnEnable sets this, and OnDisable clears it only if it still points at the instance
		/// being disabled.
		/// </summary>
		public static BubbleSceneController Current
		{
			get;
			protected set;
		}

		public virtual Camera Camera
		{
			get
			{
				m_Camera = m_Camera ?? GetComponentInChildren<Camera>();
				return m_Camera;
			}
		}

		public Transform DefaultAutoMoveTarget
		{
			get
			{
				m_DefaultAutoMoveTargetTransform = m_DefaultAutoMoveTargetTransform ?? m_DefaultAutoMoveTarget.GetComponent<Transform>();
				return m_DefaultAutoMoveTargetTransform;
			}
		}

		public virtual BubbleCharacter Guest
		{
			get
			{
				// Uses the first BubbleCharacter found under the GameObject named "Guests" and
				// caches it after the first lookup.
				m_Guest = m_Guest ?? GameObject.Find("Guests").GetComponentInChildren<BubbleCharacter>();
				return m_Guest;
			}
		}

		public virtual BubbleCharacter Host
		{
			get
			{
				m_Host = m_Host ?? GameObject.Find("Hosts").GetComponentInChildren<BubbleCharacter>();
				return m_Host;
			}
		}

		public virtual HomeButtonFriends HomeButtonFriends
		{
			get
			{
				// Not cached, so each access searches the scene again.
				return UnityEngine.Object.FindObjectOfType<HomeButtonFriends>();
			}
		}

		public float InactivityTimeout
		{
			get
			{
				return m_InactivityTimeout;
			}
			protected set
			{
				m_InactivityTimeout = value;
			}
		}

		public int MinimumActionCount
		{
			get
			{
				return m_MinimumActionCount;
			}
			protected set
			{
				m_MinimumActionCount = value;
			}
		}

		public float OffscreenMinY
		{
			get
			{
				return m_OffscreenMinY;
			}
		}

		/// <summary>
		/// Both hooks run only on a real change. OnStateWillChange runs before the assignment and
		/// OnStateDidChange runs after it, so handlers reading State see the new value.
		/// </summary>
		public virtual BubbleSceneControllerState State
		{
			get
			{
				return m_State;
			}
			protected set
			{
				var oldState = m_State;
				var newState = value;
				
				if (oldState != newState)
				{
					OnStateWillChange(oldState, newState);

					m_State = value;

					OnStateDidChange(oldState, newState);
				}
			}
		}

		public Bounds TableCollisionBounds
		{
			get
			{
				return m_TableCollisionBounds;
			}
		}

		public virtual Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public BubbleWand Wand
		{
			get
			{
				return BubbleWand.Current;
			}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// In Playing this refreshes the idle timer, and a major call also counts an action. In
		/// Exiting any call returns the scene to Playing, and the Playing handler calls this again
		/// to refresh the timer. In other states, or with no Current, the call does nothing.
		/// </summary>
		public static void Interaction(bool major = false)
		{
			if (Current)
			{
				if (Current.State == BubbleSceneControllerState.Playing)
				{
					Current.LastInteractionTime = Time.time;

					if (major)
					{
						Current.ActionCount++;
					}
				}
				else if (Current.State == BubbleSceneControllerState.Exiting)
				{
					Current.State = BubbleSceneControllerState.Playing;
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Editor defaults: a 5-second timeout, one action required, and table bounds that form a
		/// cube from -1 to 1.
		/// </summary>
		public virtual void Reset()
		{
			m_InactivityTimeout = 5;
			m_MinimumActionCount = 1;

			m_TableCollisionBounds.SetMinMax(new Vector3(-1, -1, -1), Vector3.one);
		}

		#endregion

		#region Protected Supporting Fields

		[Tooltip("How long to wait after inactivity before timing out")]
		[SerializeField()]
		protected float m_InactivityTimeout;
		
		/// <summary>
		/// -1 means the scene never times out, because CanTimeout requires a value of at least 0.
		/// </summary>
		[Range(-1, 10)]
		[SerializeField()]
		[Tooltip("The minimum number of actions required before timing out is possible")]
		protected int m_MinimumActionCount;

		[Tooltip("Bubbles in this area are destroyed as if they touched the table")]
		[SerializeField()]
		protected Bounds m_TableCollisionBounds;

		[SerializeField()]
		[Tooltip("GameObject representing the position of where the wand should go on a simple tap")]
		protected GameObject m_DefaultAutoMoveTarget;

		[SerializeField()]
		[Tooltip("Below this the objects are considered gone")]
		protected float m_OffscreenMinY;

		[NonSerialized]
		protected Camera m_Camera;

		[NonSerialized]
		protected Transform m_DefaultAutoMoveTargetTransform;

		[NonSerialized]
		protected BubbleCharacter m_Guest;

		[NonSerialized]
		protected BubbleCharacter m_Host;

		[NonSerialized]
		protected BubbleSceneControllerState m_State;
		
		[NonSerialized]
		protected Transform m_Transform;

		#endregion

		#region Protected Methods

		protected virtual void Start()
		{
			// The coroutine is assigned before the switch to Playing because that transition calls
			// StopCoroutine on it. The transition also calls Interaction, which needs Current, and
			// OnEnable has already set Current.
			Host.GoodbyeCompleteAction = OnActivityComplete;
			SayGoodbyeCoroutine = SayGoodbyeAsync();

			State = BubbleSceneControllerState.Playing;

			DevUI.AddPage("Bubble Scene", this, DevUIPage, null);
		}

		protected virtual void OnEnable()
		{
			MakeCurrent(this);
		}

		protected virtual void OnDisable()
		{
			ResignCurrent(this);
		}

		/// <summary>
		/// Draws only the three box edges that meet at min and the three that meet at max, plus a
		/// line at OffscreenMinY from x -10 to 10.
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(0.25f, 0.5f, 0.25f, 0.75f);

			var tableBounds = TableCollisionBounds;

			Gizmos.DrawLine(tableBounds.min, new Vector3(tableBounds.min.x, tableBounds.min.y, tableBounds.max.z));
			Gizmos.DrawLine(tableBounds.min, new Vector3(tableBounds.min.x, tableBounds.max.y, tableBounds.min.z));
			Gizmos.DrawLine(tableBounds.min, new Vector3(tableBounds.max.x, tableBounds.min.y, tableBounds.min.z));
			Gizmos.DrawLine(tableBounds.max, new Vector3(tableBounds.max.x, tableBounds.max.y, tableBounds.min.z));
			Gizmos.DrawLine(tableBounds.max, new Vector3(tableBounds.max.x, tableBounds.min.y, tableBounds.max.z));
			Gizmos.DrawLine(tableBounds.max, new Vector3(tableBounds.min.x, tableBounds.max.y, tableBounds.max.z));

			Gizmos.color = new Color(0.75f, 1, 0.25f, 0.75f);

			Gizmos.DrawLine(new Vector3(-10, OffscreenMinY, 0), new Vector3(10, OffscreenMinY, 0));
		}

		protected virtual void Update()
		{
			if (Input.touchCount > 0 || Input.GetMouseButton(0))
			{
				// A press is major when the mouse button went down this frame or any touch began.
				// A held button or a moving touch only refreshes the timer.
				var press = Input.GetMouseButtonDown(0);

				foreach (var touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Began)
					{
						press = true;
						break;
					}
				}

				Interaction(press);
			}

			// Only Playing has per-frame work. Exiting waits for either an interaction or the
			// host's goodbye callback.
			switch (State)
			{
				case BubbleSceneControllerState.Playing:
					if (CanTimeout)
					{
						State = BubbleSceneControllerState.Exiting;
					}

					break;

				case BubbleSceneControllerState.Exiting:

					break;

				case BubbleSceneControllerState.Exit:

					break;
			}
		}

		#endregion

		#region Protected Properties

		protected int ActionCount
		{
			get;
			set;
		}

		protected bool CanTimeout
		{
			get
			{
				// Example: with a 5 s timeout, the last interaction at 10.0, one action and a
				// minimum of 1, this is true at 15.1. The comparison is strict, so it is false at
				// exactly 15.0.
				return ((LastInteractionTime + InactivityTimeout) < Time.time) && (ActionCount >= MinimumActionCount) && (MinimumActionCount >= 0);
			}
		}

		protected float LastInteractionTime
		{
			get;
			set;
		}

		protected IEnumerator SayGoodbyeCoroutine
		{
			get;
			set;
		}

		#endregion

		#region Protected Static Methods

		protected static void MakeCurrent(BubbleSceneController instance)
		{
			Current = instance;
		}

		protected static void ResignCurrent(BubbleSceneController instance)
		{
			if (Current == instance)
			{
				Current = null;
			}
		}

		#endregion

		#region Protected Event Handlers

		protected void OnStateDidChange(BubbleSceneControllerState oldState, BubbleSceneControllerState newState)
		{
			switch (newState)
			{
				case BubbleSceneControllerState.Playing:
					// Cancels a goodbye that is in progress, and Interaction restarts the idle
					// period from now.
					StopCoroutine(SayGoodbyeCoroutine);
					Interaction();
					break;

				case BubbleSceneControllerState.Exiting:
					// A new iterator is needed each time because a finished enumerator cannot be
					// run again.
					SayGoodbyeCoroutine = SayGoodbyeAsync();
					StartCoroutine(SayGoodbyeCoroutine);
					break;

				case BubbleSceneControllerState.Exit:
					// Bubbles are removed and all input areas are disabled before the home button
					// action leaves the scene.
					Wand.DestroyAllBubbles();
					DisableAllTouchAreas();

					HomeButtonFriends.Action();

					break;
			}
		}

		protected void OnStateWillChange(BubbleSceneControllerState oldState, BubbleSceneControllerState newState)
		{

		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Registered in Start as the host's goodbye-complete callback, and the only path to Exit.
		/// </summary>
		private void OnActivityComplete(BubbleCharacter sender)
		{
			State = BubbleSceneControllerState.Exit;
		}

		private IEnumerator SayGoodbyeAsync()
		{
			// The guest speaks first, then the host one second later, and the host's completion
			// ends the scene.
			Guest.Goodbye();

			yield return new WaitForSeconds(1);

			Host.Goodbye();
		}

		private void DisableAllTouchAreas()
		{
			TouchArea[] areas = (TouchArea[])GameObject.FindObjectsOfType(typeof(TouchArea));
			foreach (TouchArea area in areas)
			{
				area.enabled = false;
			}
		}

		#endregion

		#region Dev UI

		private void DevUIPage(DevUI.DevUIPage page)
		{
			// A fixed 200-pixel label width keeps the two sliders lined up.
			var minusWidth = GUILayout.Width(200);

			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Format("Timeout ({0:F1}s)", InactivityTimeout), minusWidth);
			InactivityTimeout = GUILayout.HorizontalSlider(InactivityTimeout, 0, 10);
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Format("Min Actions To Timeout: {0}", (MinimumActionCount < 0) ? "Infinite" : MinimumActionCount.ToString()), minusWidth);
			// The slider value is rounded to a whole count, and -1 is labelled Infinite above.
			MinimumActionCount = Mathf.RoundToInt(GUILayout.HorizontalSlider(MinimumActionCount, -1, 10));
			GUILayout.EndHorizontal();

			GUILayout.Label(string.Format("Current Action Count: {0}", ActionCount));
			// The seconds shown are measured against the same timestamp that CanTimeout compares
			// with InactivityTimeout.
			GUILayout.Label(string.Format("Time Since Last Action: {0:F1}s", (Time.time - LastInteractionTime)));
		}

		#endregion
	}
}
