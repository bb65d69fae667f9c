/*
 * Runs one puppet character as a state machine that turns game events into animation choices, face
 * tracking and a position offset. Public verbs and the bubble callbacks (BubbleCreated,
 * BubbleBlown, BubblePopped) assign State. The State setter calls OnStateDidChange, which starts
 * each state's entry animation. Update then polls the animators each frame, chains in, hold and
 * out clips, and leaves states on completion or timeout. The shared state is the current State,
 * its start time, the face target and the puppet timeout, plus the scene controller's wand and its
 * active bubbles.
 */
using System;
using CalterelEngine;
using CalterelDebug;
using BrivaLix;
using UnityEngine;



namespace Friends.Bubble
{
	//----------------------------------------//
	
	public class BubbleCharacter : MonoBehaviour, IMeshAnimatorDelegate
	{	
		/// <summary>
		/// Signature of GoodbyeCompleteAction; the character passes itself as sender.
		/// </summary>
		public delegate void BubbleCharacterDelegate (BubbleCharacter sender);
		
		//----------------------------------------//
		
		public enum BubbleCharacterState : int
		{
			/// <summary>
			/// Zero is the default value of m_State, so the first assignment of Idle in Awake
			/// counts as a change and plays the idle clip.
			/// </summary>
			Unknown = 0,
			Celebrate,
			Goodbye,
			HighFive,
			Idle,
			Laugh,
			Ooh,
			Puppet,
			PuppetWand,
			PuppetOtherCharacter,
			PuppetBubble,
			Blow,
		}

		/// <summary>
		/// Its position is where distances to bubbles are measured and where the debug box is
		/// placed.
		/// </summary>
		[SerializeField][Tooltip ("The puppet's mouth. An object representing the location of the character's mouth")] 
		protected GameObject m_Mouth;

		[SerializeField][Tooltip ("An object placed where the BlowHold mouth position is")] 
		protected GameObject m_BlowPosition;

		[NonSerialized] protected Collider2D m_Collider;
		[NonSerialized] protected MeshAnimatorDelegate m_MeshAnimatorDelegate;
		[NonSerialized] protected MeshSet m_MeshSet;
		[NonSerialized] protected Transform m_MouthTransform;
		[NonSerialized] protected Transform m_MouthBlowTransform;
		[NonSerialized] protected BubbleCharacterState m_State;
		[NonSerialized] protected Transform m_Transform;
		
		//----------------------------------------//
				public Bounds	Bounds					{	get	
		{ 
			// Builds the union of all child renderer bounds, seeding it from the first renderer so
			// the empty default box at the origin is not included.
			bool hasBounds = false; Bounds result = new Bounds(); foreach (Renderer renderer in GetComponentsInChildren<Renderer> ()) { 
				if (hasBounds) result.Encapsulate (renderer.bounds); 
				else { 
					result = renderer.bounds;	hasBounds = true;
				}
			}
			
			// With no renderers, returns a zero-size box at the object's own position.
			if (!hasBounds) { result = new Bounds (); result.center = GetComponent<Transform> ().position; }
			
			return result;
		}	}
		
		public Collider2D	Collider						{ 	get
		{ 
			// Looked up on first access and cached; the same lazy pattern is used for the other
			// component getters below.
			m_Collider = m_Collider ?? GetComponent<Collider2D> (); 
			return m_Collider;
		}	}
		
		public MeshAnimator	CelebrateAnimator				{ 	get { return MeshSet.FindAnimator ("Celebrate"); } }
		
		/// <summary>
		/// Null when the mesh set has no active element.
		/// </summary>
		public MeshAnimator CurrentAnimator					{	get { return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null;	} }
		
		public BubbleCharacterDelegate GoodbyeCompleteAction{ 	get; set;	}
		
		//----------------------------------------//

		public MeshAnimator BlowInAnimator					{ 	get { return GetAnimator ("BlowIn");			} }

		/// <summary>
		/// The Blow, Goodbye, HighFive and Ooh clips go through GetAnimator, which prefers a Host
		/// or Guest variant; the others are looked up by plain name.
		/// </summary>
		public MeshAnimator BlowHoldAnimator				{ 	get	{ return GetAnimator ("BlowHold");			} }

		public MeshAnimator BlowOutAnimator					{ 	get	{ return GetAnimator ("BlowOut");			} }
		
	    public MeshAnimator GoodbyeInAnimator				{ 	get	{ return GetAnimator ("GoodbyeIn");			} }
	    
	    public MeshAnimator GoodbyeLoopAnimator				{ 	get	{ return GetAnimator ("GoodbyeLoop");		} }
		
		public MeshAnimator HighFiveAnimator				{ 	get	{ return GetAnimator ("HighFive");			} }
		
		public MeshAnimator HighFiveFxAnimator				{ 	get	{ return GetAnimator ("HighFiveFx");		} }
	  
		public MeshAnimator	IdleAnimator					{ 	get	{ return MeshSet.FindAnimator ("Idle");		} }

	    public MeshAnimator	IdleToPuppetAnimator			{ 	get	{ return MeshSet.FindAnimator ("IdleToPuppet");	} }
		
		public MeshAnimator LaughAnimator					{ 	get	{ return MeshSet.FindAnimator ("Laugh");	} }
	    
	    public MeshAnimator	OohAnimator						{ 	get	{ return GetAnimator ("Ooh");				} }
	    
	    public MeshAnimator	PuppetAnimator					{ 	get	{ return MeshSet.FindAnimator ("Puppet");	} }
	    
	    public MeshAnimator	PuppetToIdleAnimator			{ 	get	{ return MeshSet.FindAnimator ("PuppetToIdle");	} }
	    
		//----------------------------------------//
		
		public TargetTrackingFace Face						{ 	get; protected set; 		}
		
		/// <summary>
		/// Set only in Start, so during Awake it is still false and IsHost reads true.
		/// </summary>
		public bool IsGuest									{	get; protected set;			}
		
		public bool IsHost									{	get { return !IsGuest;		} }
		
		public bool IsStatePuppet							{ 	get
		{ 
			return 
				(State == BubbleCharacterState.Puppet )           ||
			   	(State == BubbleCharacterState.PuppetWand)        ||
			   	(State == BubbleCharacterState.PuppetOtherCharacter) ||
			   	(State == BubbleCharacterState.PuppetBubble)      ;
		}	}
		
		/// <summary>
		/// True only during the hold phase of a blow, not during its in or out clips.
		/// </summary>
		public bool IsBlowing								{	get	{ return (State == BubbleCharacterState.Blow) && (CurrentAnimator == BlowHoldAnimator); }}
		
		public MeshAnimatorDelegate MeshAnimatorDelegate	{	get
		{ 
			m_MeshAnimatorDelegate = m_MeshAnimatorDelegate ?? GetComponent<MeshAnimatorDelegate> ();
			return m_MeshAnimatorDelegate;
		}	}
		
		public MeshSet MeshSet								{	get
		{
			m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet> ();
			return m_MeshSet;
		}	}
		
		public Transform MouthTransform						{	get
		{
			m_MouthTransform = m_MouthTransform ?? m_Mouth.GetComponent<Transform> ();
			return m_MouthTransform;
		}	}

		public Transform MouthBlowTransform					{	get
		{
			m_MouthBlowTransform = m_MouthBlowTransform ?? m_BlowPosition.GetComponent<Transform> ();
			return m_MouthBlowTransform;
		}	}
		
		/// <summary>
		/// Returns the scene controller's opposite slot: Host for a guest, Guest for a host.
		/// </summary>
		public BubbleCharacter OtherHero					{ 	get
		{ 
			if (IsGuest)
				return BubbleSceneController.Current.Host;
			else
				return BubbleSceneController.Current.Guest;
		}	}
		
		public virtual BubbleCharacterState State						
		{ 
			get { return m_State; }
			protected set
			{ 
				// Assigning the current state again does nothing, so calling Puppet again while
				// already puppeting only changes the face target and does not restart the intro
				// clip.
				BubbleCharacterState oldState = m_State;
				BubbleCharacterState newState = value;
			
				if (oldState != newState)
				{
					OnStateWillChange (oldState, newState);
				
					// The start time is reset before the new state is stored, so StateElapsedTime
					// is already zero when OnStateDidChange and later Update calls read it.
					StateStartTime = Time.time;
					m_State = value;
				
					OnStateDidChange (oldState, newState);
				}
			}
		}
		
		public float StateElapsedTime						{ 	get { return Time.time - StateStartTime; } }
		
		public float StateStartTime							{	get; protected set; }
		
		/// <summary>
		/// Seconds spent in a puppet state without a live target; it is compared with
		/// TimeoutDuration in Update.
		/// </summary>
		public float TimeoutElapsed							{ 	get; protected set; 		}
		
		public float TimeoutDuration						{ 	get; protected set; 		}
		
		public float IdleLookTimeout						{ 	get; protected set; 		}
	
		public virtual Transform Transform					{ 	get
		{
			// setup the transform, which is usually the container that centers the object in the scene
			m_Transform = m_Transform ?? GetComponent<Transform> ();
			return m_Transform;
		}	}
		
		public BubbleWand Wand								{ 	get { return BubbleSceneController.Current.Wand; } }
		    		
		//----------------------------------------//
		
		public void Blow 							()							
					{ State = BubbleCharacterState.Blow;							}
		
		/// <summary>
		/// Celebrate, Laugh and Ooh are ignored while in Blow, so a blow always finishes its clip
		/// sequence.
		/// </summary>
		public void Celebrate 						()							
					{ if (State != BubbleCharacterState.Blow) State = BubbleCharacterState.Celebrate;	}
		
		public void Goodbye 						()							
					{ State = BubbleCharacterState.Goodbye;							}
		
		public void HighFive 						()							
					{ State = BubbleCharacterState.HighFive;						}
		
		public void Idle 							()							
					{ State = BubbleCharacterState.Idle;							}
		
		public void Laugh 							()							
					{ if (State != BubbleCharacterState.Blow) State = BubbleCharacterState.Laugh;		}
		
		/// <summary>
		/// The target is set before the state change so that Update can move on to watching this
		/// transform once the Ooh clip completes.
		/// </summary>
		public void Ooh (Transform watchAfterOooh)
		{
			if (State != BubbleCharacterState.Blow)
			{
				Face.Target = watchAfterOooh;
				State = BubbleCharacterState.Ooh;
			}
		}
		
		public void Puppet 							()							
					{ State = BubbleCharacterState.Puppet;							}
		
		/// <summary>
		/// A null or destroyed component clears the face target rather than throwing.
		/// </summary>
		public void Puppet 							(Component target)			
		{ 
			Face.Target = target ? target.GetComponent<Transform> () : null;
			State = BubbleCharacterState.Puppet;
		}
		
		public void PuppetBubble 					(Transform target)			
		{ 
			Face.Target =target;
			State = BubbleCharacterState.PuppetBubble;								
		}
		
		public void PuppetWand 						(Transform target)			
		{ 
			Face.Target = target;
			State = BubbleCharacterState.PuppetWand;								
		}
		
		public void PuppetOtherCharacter			(Transform target)			
		{ 
			Face.Target = target;
			State = BubbleCharacterState.PuppetOtherCharacter;						
		}
		//----------------------------------------//
		
		public void BubbleCreated					(Bubble bubble)
		{
			// Only switches to the new bubble from Idle or from watching the wand or a bubble;
			// other states keep their current animation.
			if ((State == BubbleCharacterState.Idle) || 
				(State == BubbleCharacterState.PuppetWand) || 
				(State == BubbleCharacterState.PuppetBubble))
				PuppetBubble (bubble.Transform);
		}
		
		/// <summary>
		/// The blower stays in Blow and only swaps to its BlowOut clip; Update ends the Blow state
		/// when that clip completes. The other character reacts with Ooh while watching the new
		/// bubble.
		/// </summary>
		public void BubbleBlown						(BubbleCharacter blower, Bubble bubble)
		{
			if (blower == this)
			{
				Face.Target = bubble.Transform;
				MeshSet.Play (BlowOutAnimator.name);
			}
			else 
			{
				Ooh (bubble.Transform);
			}
		}
		
		/// <summary>
		/// Celebrates only if it was puppeting while facing that exact bubble; any other pop makes
		/// it laugh. Both calls are ignored while blowing.
		/// </summary>
		public void BubblePopped					(Bubble bubble)
		{
			if (IsStatePuppet && (Face.Target == bubble.Transform))
				Celebrate ();
			else
				Laugh ();
		}
		
		public bool HitTest 						(Vector2 point) 
		{
			// The collider box centre has its z set to 0 and the point is given z 0, so the test
			// compares x and y only.
			var bounds = Collider.bounds; bounds.center = (Vector2) bounds.center; return bounds.Contains((Vector3)point); 
		}
		
		//----------------------------------------//
		
		public virtual void OnMeshAnimatorPlay		(MeshAnimator animator)		
		{ 
			MeshAnimatorDelegate.OnMeshAnimatorPlay (animator); 
		}

		/// <summary>
		/// Forwards the frame first, then, on the host only, reveals the high-five effect and plays
		/// it from frame 0 when the HighFive clip reaches frame 11.
		/// </summary>
		public virtual void OnMeshAnimatorFrame		(MeshAnimator animator)		
		{	
			MeshAnimatorDelegate.OnMeshAnimatorFrame (animator);

			// secret sauce : make the highfive fx appear
			if (IsHost 
			    && (animator == HighFiveAnimator) 
				&& (animator.CurrentIndex == 11) 
				&& (HighFiveFxAnimator != null))
			{
				HighFiveFxAnimator.GetComponent<Renderer>().enabled = true;
				HighFiveFxAnimator.Play(0);
			}
		}
		
		public virtual void OnMeshAnimatorStop		(MeshAnimator animator)		
		{ 
			MeshAnimatorDelegate.OnMeshAnimatorStop (animator); 
		}
		
		//----------------------------------------//
		
		protected virtual void Awake 				()
		{			
			// Face must exist before the Idle state is entered, because OnStateDidChange writes
			// Face.Enabled. The offset is recorded before any Update moves the transform.
			InitAnimators ();
			InitFace ();
			InitOffset ();
			InitTimeout ();
			
			// always start in Idle state
			State = BubbleCharacterState.Idle;
		}

		protected virtual void Start 				()
		{			
			// Requires an ActivateChildByHeroName in a parent; the same result picks the Host or
			// Guest label for the debug overlay registered below.
			IsGuest = GetComponentInParent<ActivateChildByHeroName>().HeroType == ActivateChildByHeroName.HeroTypes.Guest;
			DevUI.AddDebugOnGUI (IsGuest?"Guest":"Host", this, DebugOnGUI);
		}
		
		protected virtual void Update 				()
		{
			// Each case polls for clip completion instead of using stop callbacks, and moves to
			// the next clip or state.
			switch (State)
			{
				case BubbleCharacterState.Celebrate:
				{
					if (CelebrateAnimator.IsComplete)
					{
						FindBubbleToWatchOrIdle ();
					}
				} 
				break;
				
				case BubbleCharacterState.Goodbye:
				{
					if ((GoodbyeInAnimator == CurrentAnimator) && GoodbyeInAnimator.IsComplete)
					{
						// After this call CurrentAnimator is the loop clip, so the GoodbyeIn check
						// fails on later frames and GoodbyeCompleteAction fires once.
						MeshSet.Play (GoodbyeLoopAnimator.name);
						
						// goodbye process complete
						if (GoodbyeCompleteAction!=null) 
							GoodbyeCompleteAction (this);
					}
				} 
				break;

				case BubbleCharacterState.HighFive:
				{
					if (HighFiveAnimator.IsComplete)
					{
						Idle ();
					}
				}
				break;
				
				case BubbleCharacterState.Idle:
				{	  
					// Idle is entered through a PuppetToIdle or BlowOut transition clip, chosen by
					// OnStateDidChange; when that clip ends, the idle loop replaces it.
					if ((CurrentAnimator == PuppetToIdleAnimator) && PuppetToIdleAnimator.IsComplete)
					{
						MeshSet.Play (IdleAnimator.name);
					}
					else if ((CurrentAnimator == BlowOutAnimator) && BlowOutAnimator.IsComplete)
					{
						MeshSet.Play (IdleAnimator.name);
					}

					// After more than 5 seconds idle with no active bubbles, the character starts
					// watching the wand's loop centre.
					if (StateElapsedTime > 5f && Wand.ActiveBubbles.Count == 0)
					{
						PuppetWand (Wand.LoopCenter);
					}
				} 
				break;
				
				case BubbleCharacterState.Laugh:
				{
					if (LaughAnimator.IsComplete)
					{
						FindBubbleToWatchOrIdle ();
					}
				} 
				break;

				case BubbleCharacterState.Ooh:
				{
					if (OohAnimator.IsComplete)
					{
						if (Face.IsTargeting)
						{
							PuppetBubble (Face.Target);
						}
						else 
						{
							FindBubbleToWatchOrIdle ();
						}
					}
				} 
				break;

				case BubbleCharacterState.Puppet:
				case BubbleCharacterState.PuppetWand:
				case BubbleCharacterState.PuppetOtherCharacter:
				case BubbleCharacterState.PuppetBubble:
				{
					// The face stays disabled during the IdleToPuppet clip and is turned on only
					// when the looping Puppet clip starts.
					if ((IdleToPuppetAnimator == CurrentAnimator) && IdleToPuppetAnimator.IsComplete)
					{
						Face.Enabled = true;
						MeshSet.Play (PuppetAnimator.name);
						TimeoutElapsed = 0f;
					}
					else if (Face.IsTargeting && Face.Target.gameObject.activeInHierarchy)
					{
						// A target that is still active in the hierarchy keeps the timeout at
						// zero.
						TimeoutElapsed = 0f;
					}
					else if (TimeoutElapsed < TimeoutDuration)
					{
						// Without a live target the timeout grows by frame time. In PuppetBubble
						// each such frame also tries to pick another free bubble, which may drop
						// to Idle straight away if none exists.
						TimeoutElapsed += Time.deltaTime;
						
						if (State == BubbleCharacterState.PuppetBubble)
							FindBubbleToWatchOrIdle ();
					}
					else
					{
						// Reached once TimeoutElapsed reaches TimeoutDuration, which is 2 seconds,
						// with no live target.
						Idle ();
					}
				} 
				break;

				case BubbleCharacterState.Blow:
				{					
					// Blow runs BlowIn, then BlowHold until BubbleBlown plays BlowOut, then leaves
					// the state once BlowOut completes.
					if ((BlowInAnimator == CurrentAnimator) && BlowInAnimator.IsComplete)
					{
						MeshSet.Play (BlowHoldAnimator.name);
					}
					else if ((BlowOutAnimator == CurrentAnimator) && BlowOutAnimator.IsComplete)
					{
						// puppet in case the target still exists, so the player doesnt
						// have to guess what to do next
						if (Face.IsTargeting)
						{
							State = BubbleCharacterState.PuppetBubble;
						}
						else
						{
							State = BubbleCharacterState.Idle;
						}
					}
				} 
				break;
			}
			
			// Outside HighFive both ends are DefaultOffset, so the envelope has no effect. In
			// HighFive the character eases toward HighFiveOffset and back.
			Transform.localPosition  = Cubic.EaseInOut
				(DefaultOffset, 
				 GetOffsetTarget   (State),
				 GetOffsetEnvelope (State));
		}
		
		//----------------------------------------//
		
		protected Vector3	DefaultOffset				{	get; set;			}
		
		/// <summary>
		/// Set once in InitOffset as 0.35 units straight up, in local space.
		/// </summary>
		protected Vector3	HighFiveOffset				{	get; set;			}

		//----------------------------------------//
		
		protected void OnStateWillChange (BubbleCharacterState oldState, BubbleCharacterState newState)
		{	
		}
		
		/// <summary>
		/// Plays each state's entry clip. Face tracking is always switched off here; only Update
		/// turns it back on, once a puppet state's intro clip ends.
		/// </summary>
		protected void OnStateDidChange (BubbleCharacterState oldState, BubbleCharacterState newState)
		{	
			switch (newState)
			{
				case BubbleCharacterState.Celebrate:
				{								
					Face.Enabled = false;
					MeshSet.Play (CelebrateAnimator.name);
				} break;

				case BubbleCharacterState.Goodbye:
				{								
					Face.Enabled = false;
					MeshSet.Play (GoodbyeInAnimator.name);
				} break;

				case BubbleCharacterState.HighFive:
				{								
					Face.Enabled = false;
					MeshSet.Play (HighFiveAnimator.name);
				} break;

			
				case BubbleCharacterState.Idle:
				{							
					Face.Enabled = false;
					// Picks the transition out of the previous pose: the puppet loop goes through
					// PuppetToIdle, a held blow goes through BlowOut, and anything else plays the
					// idle loop directly.
					if (CurrentAnimator == PuppetAnimator)
					{
						MeshSet.Play (PuppetToIdleAnimator.name);
					}
					else if (CurrentAnimator == BlowHoldAnimator)
					{
						MeshSet.Play (BlowOutAnimator.name);
					}
					else 
					{
						MeshSet.Play (IdleAnimator.name);
					}
				} break;

				case BubbleCharacterState.Laugh:
				{					
					Face.Enabled = false;
					MeshSet.Play (LaughAnimator.name);
				} break;

				case BubbleCharacterState.Ooh:
				{					
					Face.Enabled = false;
					MeshSet.Play (OohAnimator.name);
				} break;

				case BubbleCharacterState.Puppet:
				case BubbleCharacterState.PuppetWand:
				case BubbleCharacterState.PuppetOtherCharacter:
				case BubbleCharacterState.PuppetBubble:
				{
					// Clears the timeout so a new puppet state gets the full 2 seconds.
					TimeoutElapsed = 0f;
					Face.Enabled = false;
					MeshSet.Play (IdleToPuppetAnimator.name);
				} break;
				
				case BubbleCharacterState.Blow:
				{					
					Face.Enabled = false; 
					MeshSet.Play (BlowInAnimator.name);
				} break;
				
				// Covers Unknown, which is only the value before Awake.
				default:
				{					   
					Face.Enabled = false; 
					MeshSet.Stop ("None");
				} break;
			}
		}		
				
		/// <summary>
		/// Scores each free bubble as radius squared over its distance from the mouth and keeps the
		/// highest. For example, radius 1 at distance 4 scores 0.25, while radius 2 at distance 10
		/// scores 0.4, so the larger, farther bubble wins.
		/// </summary>
		protected void FindBubbleToWatchOrIdle ()
		{
			Bubble bubble = null;

			// find the closest bubble, factoring in size forgiveness...
			//
			if (Wand.ActiveBubbles.Count > 0)
			{
				// Starting below zero lets the first scorable bubble win. A score of NaN, from
				// zero radius at zero distance, never beats it.
				float bestScore = -1f;
				Vector2 mouth = MouthTransform.position;
				foreach (var candidate in Wand.ActiveBubbles)
				{
					if(!candidate.IsFree)
					{
						continue;
					}
					
					float score = (candidate.TargetRadius * candidate.TargetRadius) / (((Vector2)candidate.Transform.position) - mouth).magnitude;
					if (score > bestScore)
					{
						bestScore = score;
						bubble = candidate;
					}
				}
			}
			
			// With no free bubble, the character goes idle.
			if (bubble)
				PuppetBubble (bubble.Transform);
			else
				Idle ();
		}
		
		/// <summary>
		/// Returns HighFiveOffset while the character is in HighFive and DefaultOffset otherwise.
		/// </summary>
		protected Vector3 GetOffsetTarget (BubbleCharacterState state)
		{	
			Vector3 result = DefaultOffset;

			if (State == BubbleCharacterState.HighFive)
				result = HighFiveOffset;
				
			return result;
		}
		
		/// <summary>
		/// Ramps from 0 to 1 over frames 0 to 8 of the HighFive clip, holds at 1, then falls back
		/// to 0 over frames 16 to 19. Frame positions become fractions of LastIndex so they can be
		/// compared with Progress.
		/// </summary>
		protected float	GetOffsetEnvelope (BubbleCharacterState state)
		{
			float result = 1f;
			
			if (State == BubbleCharacterState.HighFive)
			{
				// With LastIndex 24, tIn is 0.333, tOut is 0.667 and tEnd is 0.792. Progress 0.167
				// gives 0.5, and Progress 0.729 gives 1 minus 0.0625/0.125, which is 0.5.
				var lastIndex = HighFiveAnimator.LastIndex;
				var progress = HighFiveAnimator.Progress;
				var tBegin = Mathf.Clamp (0f/lastIndex, 0f, 1f);
				var tIn = Mathf.Clamp (8f/lastIndex, 0f, 1f);
				var tOut = Mathf.Clamp (16f/lastIndex, 0f, 1f);
				var tEnd = Mathf.Clamp (19f/lastIndex, 0f, 1f);
				if (progress < tIn) result = (progress - tBegin) / (tIn - tBegin);
				if (progress > tOut) result = 1f - (progress - tOut) / (tEnd - tOut);
			}
			
			return Mathf.Clamp (result, 0f, 1f);
		}
		
		/// <summary>
		/// Tries the name with a Host or Guest suffix that matches this character, then falls back
		/// to the plain name.
		/// </summary>
		protected MeshAnimator GetAnimator			(string name)
		{
			if (IsHost)
			{
				var host = MeshSet.FindAnimator (name + "Host");
				if (host != null)
					return host;
			}
			else
			{
				var guest = MeshSet.FindAnimator (name + "Guest");
				
				if (guest != null)
					return guest;
			}
			
			// A host that falls back to the shared clip turns that animator 180 degrees about y
			// each time it is fetched.
			var normal = MeshSet.FindAnimator (name);
			
			// h4x! some animations (esp blowin and blowout) were checked in incorrectly, fix them up here!
			if (IsHost)  normal.GetComponent<Transform>().localEulerAngles = new Vector3 (0f, 180f, 0f);
			
			return normal;
		}
		
		/// <summary>
		/// The true argument includes inactive children, so animators that are enabled later also
		/// report frames and stops to this character.
		/// </summary>
		protected void InitAnimators				()			
		{
			// set the delegate for all mesh animators
			foreach (var animator in GetComponentsInChildren<MeshAnimator> (true))	
				animator.Delegate = this;
		}
		
		/// <summary>
		/// Assumes a TargetTrackingFace child exists; tracking starts disabled.
		/// </summary>
		protected void InitFace						()			
		{
			Face = GetComponentInChildren<TargetTrackingFace> ();
			Face.Enabled = false;
		}
		
		/// <summary>
		/// The localPosition captured here is the rest position that Update eases back to.
		/// </summary>
		protected void InitOffset					()			
		{
			DefaultOffset = Transform.localPosition;
			HighFiveOffset = Vector3.up * 0.35f;
 		}
		
		/// <summary>
		/// Number of seconds a puppet state may go without a live target before it returns to Idle.
		/// </summary>
		protected void InitTimeout					()		
		{
			TimeoutDuration = 2f;
		}
		
		/// <summary>
		/// Shows the state and the face target, with its active flag, in a box under the mouth.
		/// </summary>
		protected void DebugOnGUI 					() 
		{	
			var camera = BubbleSceneController.Current.Camera;
			// WorldToScreenPoint measures y from the bottom of the screen, while GUI areas measure
			// y from the top, so y is flipped. The 200 by 50 box is centred under the mouth, 50
			// pixels below it.
			var position = (Vector2)camera.WorldToScreenPoint (MouthTransform.position);	position.y = Screen.height - position.y;
			var area = new Rect (position.x - 100f, position.y + 50f, 200f, 50f);
			
			GUILayout.BeginArea (area, GUI.skin.box);
			
			GUILayout.Label (State.ToString());
			if (Face.IsTargeting)
			{
				GUILayout.Label (string.Format ("{0} {1}", Face.Target.name, Face.Target.gameObject.activeInHierarchy));
			}
			else
			{
				GUILayout.Label ("No target");
			}
			GUILayout.EndArea ();
		}
	}
}
