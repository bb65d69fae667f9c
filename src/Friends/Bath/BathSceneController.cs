/*
 * Runs a bath play scene: it spawns one toy at a time, tracks player activity, and after enough
 * inactivity has the guest and then the host say goodbye before leaving through the home button.
 * The enabled instance is published as Current, and the static Interaction reports activity to it
 * from Update and the toy loop. State moves from Playing to Exiting on timeout, back to Playing if
 * anyone interacts during the goodbye, and to Exit when the host's goodbye finishes.
 * OnStateDidChange starts and stops the goodbye coroutine to match.
 */
using System;
using System.Collections;
using UnityEngine;
using CalterelTouch;
 
namespace Friends.Bath {
	public class BathSceneController : MonoBehaviour {
		public enum BathSceneControllerState {
			Unknown,
			Playing,
			Exiting,
			Exit,
		}

        	/// <summary>
        	/// Set in OnEnable and cleared in OnDisable only if it still points at the disabling
        	/// instance, so a newer instance is never cleared.
        	/// </summary>
        	public static BathSceneController Current { get; protected set; }
	
		public virtual Camera Camera {
			get {
	            		m_Camera = m_Camera ?? GetComponentInChildren<Camera>();
		        	return m_Camera;
		     	}
		}

		public virtual Bather Guest {
			get {
	            		// Found once under the object named Guests and cached.
	            		m_Guest = m_Guest ?? GameObject.Find("Guests").GetComponentInChildren<Bather>();
		        	return m_Guest;
		     	}
		}

		public virtual Bather Host {
			get {
	            		m_Host = m_Host ?? GameObject.Find("Hosts").GetComponentInChildren<Bather>();
		        	return m_Host;
		     	}
		}
		
		public virtual Friends.Buttons.HomeButtonFriends HomeButtonFriends {
			get { return FindObjectOfType<Friends.Buttons.HomeButtonFriends>(); }
		}
	
		public float InactivityTimeout {
			get { return m_InactivityTimeout; }
		}

		public int MinimumActionCount {
			get { return m_MinimumActionCount; }
		}

		public BathSponge Sponge {
			get { return BathSponge.Current; }
		}
	
		public virtual BathSceneControllerState State {
			get { return  m_State; }
	        	protected set {
		            	var oldState = m_State;
		            	var newState = value;
		            	if (oldState != newState) {
		                	OnStateWillChange(oldState, newState);
		                	m_State = value;
		                	OnStateDidChange(oldState, newState);
	            		}
			}
		}

		public GameObject ToysRoot {
			get { return m_ToysRoot; }
		}

		public Bounds ToySafeBounds {
			get { return m_ToySafeBounds; }
		}

		public virtual Transform Transform {
			get { 
	            		m_Transform = m_Transform ?? GetComponent<Transform>();
		        	return m_Transform;
		     	}
		}

	      	/// <summary>
	      	/// Does nothing without a Current instance or outside Playing and Exiting. During
	      	/// Exiting any interaction cancels both goodbyes and returns to Playing, whose
	      	/// transition records the time again.
	      	/// </summary>
	      	public static void Interaction (bool major = false) {
	        	if (Current) {
	            		if (Current.State == BathSceneControllerState.Playing) {
	                    			Current.LastInteractionTime = Time.time;
	                    			if (major) {
	                       				Current.ActionCount++;
	                    			}
	               		} else if (Current.State == BathSceneControllerState.Exiting)	{
	                    			Current.Guest.CancelGoodbye();
	                    			Current.Host.CancelGoodbye();
	                    			Current.State = BathSceneControllerState.Playing;
	                		}
	        	}
	    	}

		public virtual void Reset () {
			// Editor defaults: 5 seconds of inactivity, at least one action, and a safe box from
			// -1 to 1 on every axis.
			m_InactivityTimeout = 5.0f;
			m_MinimumActionCount = 1;

			m_ToySafeBounds.SetMinMax(new Vector3(-1.0f, -1.0f, -1.0f), Vector3.one);
		}

		protected virtual void Start () {
			// Only the host's finished goodbye ends the scene.
			Host.GoodbyeCompleteAction = OnActivityComplete; 
			// Created up front so the switch to Playing below, which stops SayGoodbyeCoroutine,
			// has an enumerator to stop.
			SayGoodbyeCoroutine = SayGoodbyeAsync();

			StartCoroutine(ToyManagerLoop());
		
			State = BathSceneControllerState.Playing;
		}

		protected virtual void OnEnable () {
			MakeCurrent(this);
		}

		protected virtual void OnDisable () {
			ResignCurrent(this);
		}

		protected virtual void OnDrawGizmosSelected () {
			Gizmos.color = new Color(0.25f, 0.5f, 0.25f, 0.75f);
			var b = ToySafeBounds;
			// Draws the three edges that meet at the min corner and the three that meet at the max
			// corner.
			Gizmos.DrawLine(b.min, new Vector3(b.min.x, b.min.y, b.max.z));
			Gizmos.DrawLine(b.min, new Vector3(b.min.x, b.max.y, b.min.z));
			Gizmos.DrawLine(b.min, new Vector3(b.max.x, b.min.y, b.min.z));
			Gizmos.DrawLine(b.max, new Vector3(b.max.x, b.max.y, b.min.z));
			Gizmos.DrawLine(b.max, new Vector3(b.max.x, b.min.y, b.max.z));
			Gizmos.DrawLine(b.max, new Vector3(b.min.x, b.max.y, b.max.z));
		}

		protected int ActionCount { get; set; }

		protected bool CanTimeout {
			// Example with the defaults: after at least one major action, 5 seconds without
			// interaction allows a timeout. A MinimumActionCount of 0 or -1 turns timing out off.
			get { return ((LastInteractionTime + InactivityTimeout) < Time.time) && ((ActionCount >= MinimumActionCount) && (MinimumActionCount > 0)); }
		}

		protected float LastInteractionTime { get; set; }

		protected IEnumerator SayGoodbyeCoroutine{ get; set; }

		protected static void MakeCurrent (BathSceneController instance) {
			Current = instance;
		}

		protected static void ResignCurrent (BathSceneController instance) {
			if (Current == instance) {
				Current = null;
			}
		}

		protected IEnumerator ToyManagerLoop () {
			var root = ToysRoot.GetComponent<Transform>();

			// Template toys stay hidden; only clones are shown.
			foreach (Transform toy in root) {
				toy.gameObject.SetActive(false);
			}

			// ToysRoot needs at least one child, or the modulo below divides by zero. The first
			// clone is the child after the random start index, and the toys then cycle in order.
			var toyIdx = UnityEngine.Random.Range(0, root.childCount);

			while (true) {
				toyIdx = (toyIdx + 1) % root.childCount; 
				var go = Instantiate(root.GetChild(toyIdx).gameObject, root.position, Quaternion.identity);
				go.GetComponent<Transform>().parent = Transform;

			go.SetActive(true);

				// A spawn counts as non-major activity: it resets the idle timer without adding to
				// ActionCount.
				Interaction();

				// Waits until something destroys the clone, since a destroyed object compares as
				// false.
				while (go) {
					yield return null;
				}

				Interaction();
			}
		}

        	protected virtual void Update () {
			// This is how we track activity
			if ((Input.touchCount > 0) || Input.GetMouseButton(0)) {
                		// A held press keeps the scene awake, but only a new mouse press or a
                		// touch that began this frame counts as a major action.
                		var isDown = Input.GetMouseButtonDown(0);
                		foreach (var touch in Input.touches) {
                    			if (touch.phase == TouchPhase.Began) {
                       				isDown = true;
                        				break;
                    			}
                		}
                		Interaction(isDown);
			}
		
	       	switch (State) {
	            	case BathSceneControllerState.Playing:
	                		// See if there's been a lack of interaction, and if so time out
	                		if (CanTimeout) {
	                    			State = BathSceneControllerState.Exiting;
	                		}
	                		break;
	            	case BathSceneControllerState.Exiting:
	                		// No CPU here, but SayGoodbyeCoroutine will be running
	                		break;
	            	case BathSceneControllerState.Exit:
				// Nothing to see here, but derived classes may pull triggers
	                		break;
	        	}
		}

		private void OnActivityComplete ()
		{
			State = BathSceneControllerState.Exit;
		}

	    protected void OnStateDidChange (BathSceneControllerState oldState, BathSceneControllerState newState) {
	        	switch (newState) {
	            		case BathSceneControllerState.Playing:
	                			// Stops any goodbye in progress; the Interaction call then resets
	                			// the idle timer, because State already reads Playing.
	                			StopCoroutine(SayGoodbyeCoroutine);
					Interaction();
	                			break;
	            		case BathSceneControllerState.Exiting:
	                			// A fresh enumerator each time, so the goodbye always begins with
	                			// the guest rather than resuming a stopped one.
	                			SayGoodbyeCoroutine = SayGoodbyeAsync();
	                			StartCoroutine(SayGoodbyeCoroutine);
	                			break;
	            		case BathSceneControllerState.Exit:
						// Touch input is switched off everywhere before control passes to the home
						// button.
						DisableAllTouchAreas();
	                			HomeButtonFriends.Action();
	               			break;
					}
		}

		private void DisableAllTouchAreas()
		{
			TouchArea[] areas = (TouchArea[])GameObject.FindObjectsOfType(typeof(TouchArea));
			foreach (TouchArea area in areas) {
				area.enabled = false;
			}
		}
		
		protected void OnStateWillChange (BathSceneControllerState oldState, BathSceneControllerState newState) {
	    	}

		private IEnumerator SayGoodbyeAsync()
		{
			// Guest first, then the host one second later; returning to Playing within that second
			// stops the coroutine before the host starts.
			Guest.StartGoodbye();

			yield return new WaitForSeconds(1.0f);

			Host.StartGoodbye();
		}

		[SerializeField]
		[Tooltip("How long to wait after inactivity before timing out")]
		protected float m_InactivityTimeout;

		/// <summary>
		/// Values of 0 or -1 disable timing out; see CanTimeout.
		/// </summary>
		[Range(-1,10)]
		[SerializeField]
		[Tooltip("The minimum number of actions required before timing out is possible")]
		protected int m_MinimumActionCount;

	       	[SerializeField]
	       	[Tooltip("The various bath toys are children of this.  Copies will be spawned as needed.")]
		protected GameObject m_ToysRoot;

	       	[SerializeField]
	       	[Tooltip("Toys in or above this area are safe")]
		protected Bounds m_ToySafeBounds;

		[NonSerialized]
		protected Camera m_Camera;

		[NonSerialized]
		protected Bather m_Guest;

		[NonSerialized]
		protected Bather m_Host;

		[NonSerialized]
		protected BathSceneControllerState m_State;

		[NonSerialized]
		protected Transform m_Transform;
	}
}
