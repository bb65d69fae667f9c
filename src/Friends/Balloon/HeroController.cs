/*
 * Drives one hero character's animation as a small state machine over named mesh animators. Public
 * calls such as Celebrate or Puppet set State, and the setter plays the matching animation in
 * OnStateDidChange only when the state actually changes. Update watches for finished one-shot
 * animations and either returns to Idle or moves on to a follow-on loop. Host and guest heroes are
 * told apart by the names of their ancestors and may use their own animator variants. Each frame
 * the local position is eased between a default offset and a raised high-five offset.
 */
using UnityEngine;
using CalterelEngine;
 
namespace Friends.Balloon {
 
    public class HeroController : MonoBehaviour, IMeshAnimatorDelegate {
        // Public Getters
 
        public MeshAnimator CelebrateAnimator {
            get { return MeshSet.FindAnimator("Celebrate"); }
        }

        public MeshAnimator CurrentAnimator {
            get { return (MeshSet.ActiveElement == null) ? null : MeshSet.ActiveElement.Animator; }
        }

        public MeshAnimator GoodbyeInAnimator {
            get { return GetAnimator("GoodbyeIn"); }
        }

        public MeshAnimator GoodbyeLoopAnimator {
            get { return GetAnimator("GoodbyeLoop"); }
        }

        public MeshAnimator HighFiveAnimator {
            get { return GetAnimator("HighFive"); }
        }

        public MeshAnimator HighFiveFxAnimator {
            get { return GetAnimator("HighFiveFx"); }
        }

        public MeshAnimator IdleAnimator {
            get { return MeshSet.FindAnimator("Idle"); }
        }

        public MeshAnimator IdleToPuppetAnimator {
            get { return MeshSet.FindAnimator("IdleToPuppet"); }
        }

        public MeshAnimator LaughAnimator {
            get { return MeshSet.FindAnimator("Laugh"); }
        }

        public MeshAnimator OohAnimator {
            get { return GetAnimator("Ooh"); }
        }

        public MeshAnimator PuppetAnimator {
            get { return MeshSet.FindAnimator("Puppet"); }
        }

        public MeshAnimator PuppetToIdleAnimator {
            get { return MeshSet.FindAnimator("PuppetToIdle"); }
        }

        /// <summary>
        /// Union of every child renderer's world bounds; with no renderers it is a zero-size box at
        /// the hero's position.
        /// </summary>
        public Bounds Bounds {
            get {
                var found = false;
                var ret = new Bounds();
                var renderers = GetComponentsInChildren<Renderer>();
				foreach (var renderer in renderers) {
					if (!found) {
						ret = renderer.bounds;
						found = true;
					} else {
						ret.Encapsulate(renderer.bounds);
					}
				}
				
				if (!found) {
					ret = new Bounds();
					ret.center = GetComponent<Transform>().position;
				}
				
				return ret;	
			}
        }

        public TargetTrackingFace Face { get; protected set; }

        public bool IsGuest {
			get {
				var t = GetComponent<Transform>();
				
				// Checks this object and each ancestor except the topmost, because the loop stops
				// before examining a transform with no parent.
				while (t.parent != null) {
					if (t.name.StartsWith("Guest"))
						return true;
					t = t.parent;
				}
				
				return false;
			}
		}

		public bool IsHost {
			get {
				var t = GetComponent<Transform>();
				
				// Same walk as IsGuest, matching names that start with Host.
				while (t.parent != null) {
					if (t.name.StartsWith("Host"))
						return true;
					t = t.parent;
				}
				
				return false;
			}
		}

		public MeshSet MeshSet {
			get { return GetComponentInChildren<MeshSet>(); }
		}

        public HeroController OtherHero { get; protected set; }
 
        private HeroState m_State = HeroState.Unknown;
 
        public HeroState State {
 
            get { return m_State; }
 
            protected set {
                var oldState = m_State;
                var newState = value;
                // Setting the current state again does nothing, so calling Laugh while already
                // laughing does not restart the animation.
                if (oldState != newState) {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        public float TimeoutElapsed { get; protected set; }

        public float TimeoutDuration { get; protected set; }

        // Private getters

        private Vector3 DefaultOffset { get; set; }

        private Vector3 HighFiveOffset { get; set; }

        // Support
       
        private Vector3 GetOffsetTarget (HeroState state) {
           	// Only the HighFive state has a raised target; every other state eases toward
           	// DefaultOffset itself.
           	if (State == HeroState.HighFive) {
                		return HighFiveOffset;
            	}

            	return DefaultOffset;
        }

        private float GetOffsetEnvelope (HeroState state) {
            	// In HighFive the weight follows a trapezoid built from frame marks 0, 8, 16 and
            	// 19 divided by LastIndex; other states give 1. Example with LastIndex 20: the
            	// marks are 0, 0.4, 0.8 and 0.95. Progress 0.2 gives 0.5, and 0.9 gives about
            	// 0.33. Past 0.95 the weight goes negative and is clamped to 0.
            	var envelope = 1.0f;

            	if (State == HeroState.HighFive) {
                		var lastIndex = HighFiveAnimator.LastIndex;
                		var progress = HighFiveAnimator.Progress;
                		var tBegin = Mathf.Clamp(0.0f / lastIndex, 0.0f, 1.0f);
                		var tIn = Mathf.Clamp(8.0f / lastIndex, 0.0f, 1.0f);
                		var tOut = Mathf.Clamp(16.0f / lastIndex, 0.0f, 1.0f);
                		var tEnd = Mathf.Clamp(19.0f / lastIndex, 0.0f, 1.0f);
                		if (progress < tIn) {
                    			envelope = (progress - tBegin) / (tIn - tBegin);
                		}
                		if (progress > tOut) {
                    			envelope = 1.0f - ((progress - tOut) / (tEnd - tOut));
                		}
            		}

            	return Mathf.Clamp(envelope, 0.0f, 1.0f);
        }

        /// <summary>
        /// Animators get their delegate, Face is found and DefaultOffset is captured before State
        /// is set, because the switch to Idle plays an animation and disables Face.
        /// </summary>
        void Awake () {
            InitAnimators();
            InitFace();
            InitOffset();
            InitTimeout();
            State = HeroState.Idle;
        }

        void Start() {
            // Start runs after the Awake of the scene's objects, so the other hero exists by then.
            // If there are more than two heroes, which one is picked is not defined.
            OtherHero = GetOtherHero();
        }
 
        void Update () {
            // One-shot animations return to Idle when complete; Goodbye and the Puppet-to-Idle
            // transition instead hand over to a looping animator.
            if (State == HeroState.Celebrate && CelebrateAnimator.IsComplete == true) {
                Idle();
            }
            if (State == HeroState.Goodbye && GoodbyeInAnimator == CurrentAnimator && GoodbyeInAnimator.IsComplete == true) {
                MeshSet.Play(GoodbyeLoopAnimator.name);
            }
            if (State == HeroState.HighFive && HighFiveAnimator.IsComplete == true) {
                Idle();
            }
            if (State == HeroState.Idle && CurrentAnimator == PuppetToIdleAnimator && PuppetToIdleAnimator.IsComplete == true) {
                MeshSet.Play(IdleAnimator.name);
            }
            if (State == HeroState.Laugh && LaughAnimator.IsComplete == true) {
                Idle();
            }
            if (State == HeroState.Ooh && OohAnimator.IsComplete == true) {
                Idle();
            }

            if (State == HeroState.Puppet) {
                // Puppet runs in two phases. Once the IdleToPuppet intro finishes, face tracking
                // turns on and the Puppet loop plays. After that a face target keeps resetting the
                // timer, and with no target the hero returns to Idle after TimeoutDuration (2
                // seconds) of accumulated frame time.
                if (IdleToPuppetAnimator == CurrentAnimator && IdleToPuppetAnimator.IsComplete == true) {
                	Face.Enabled = true;
                    MeshSet.Play(PuppetAnimator.name);

                    TimeoutElapsed = 0.0f;
                } else if (Face.Target != null) {
                    TimeoutElapsed = 0.0f;
                } else if (TimeoutElapsed < TimeoutDuration) {
                    TimeoutElapsed += Time.deltaTime;
                } else {
                    Idle();
                }
            }

            // Outside HighFive both ends of the ease are DefaultOffset; in HighFive the envelope
            // weights the move toward the offset 0.35 higher.
            GetComponent<Transform>().localPosition = BrivaLix.Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
        }

        // IMeshAnimatorDelegate

        public void OnMeshAnimatorPlay(MeshAnimator animator) {
            // Each callback is forwarded to a MeshAnimatorDelegate component on the same object,
            // which must exist or the call throws.
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorPlay(animator);
        }
	    
        public void OnMeshAnimatorFrame(MeshAnimator animator) {
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);
            // On the host only, frame 11 of the high five shows the effect animator's renderer and
            // plays it; HighFiveFxAnimator resolves to a host-specific variant when one exists.
            if (IsHost && (animator == HighFiveAnimator) && (animator.CurrentIndex == 11) && (HighFiveFxAnimator != null)) {
                HighFiveFxAnimator.GetComponent<Renderer>().enabled = true;
				HighFiveFxAnimator.Play();
			}
        }

        public void OnMeshAnimatorStop(MeshAnimator animator) {
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorStop(animator);
        }
 
        // Callbacks
 
        void OnStateWillChange (HeroState oldState, HeroState newState) {
        }
 
        void OnStateDidChange (HeroState oldState, HeroState newState) {
            // Every state turns face tracking off; Puppet turns it back on only after its intro
            // animation, in Update.
            switch (newState) {
                case HeroState.Celebrate:
                    Face.Enabled = false;
                    MeshSet.Play(CelebrateAnimator.name);
                    break;
                case HeroState.Goodbye:
                    Face.Enabled = false;
                    MeshSet.Play(GoodbyeInAnimator.name);
                    break;
                case HeroState.HighFive:
                    Face.Enabled = false;
                    MeshSet.Play(HighFiveAnimator.name);
                    break;
                case HeroState.Idle:
                    Face.Enabled = false;
                    // Leaving the Puppet loop plays PuppetToIdle first, and Update switches to the
                    // Idle animator once that completes.
                    if (CurrentAnimator == PuppetAnimator) {
                        MeshSet.Play(PuppetToIdleAnimator.name);
                    } else {
                        MeshSet.Play(IdleAnimator.name);
                    }
                    break;
                case HeroState.Laugh:
                    Face.Enabled = false;
                    MeshSet.Play(LaughAnimator.name);
                    break;
                case HeroState.Ooh:
                    Face.Enabled = false;
                    MeshSet.Play(OohAnimator.name);
                    break;
                case HeroState.Puppet:
                    Face.Enabled = false;
                    // Reset so each entry into Puppet starts a full timeout.
                    TimeoutElapsed = 0.0f;
                    MeshSet.Play(IdleToPuppetAnimator.name);
                    break;
                default:
                    // Unknown or any unlisted state asks MeshSet to stop playback.
                    Face.Enabled = false;
                    MeshSet.Stop("None");
                    break;
            }
        }
 
        // Public Interface
 
        public void Celebrate () {
            State = HeroState.Celebrate;
        }

        public void Goodbye () {
            State = HeroState.Goodbye;
        }

        public void HighFive () {
            State = HeroState.HighFive;
        }
        public void Idle () {
            State = HeroState.Idle;
        }

        public void Laugh () {
            State = HeroState.Laugh;
        }

        public void Ooh () {
            State = HeroState.Ooh;
        }
        public void Puppet () {
            State = HeroState.Puppet;
        }

        public void Puppet (Component target) {
            // A null or destroyed target clears Face.Target, so the puppet times out. If the hero
            // is already in Puppet, the target still changes but the state setter does nothing.
            Face.Target = (target) ? target.GetComponent<Transform>() : null;
            State = HeroState.Puppet;
        }

        public bool HitTest (Vector2 point) {
       		var b = Bounds;
        		// Moves the box center to z = 0 so the point, which converts to z = 0, is tested
        		// only against the x and y extent.
        		b.center = (Vector2) b.center;
        		return b.Contains(point);  
        	}
 
        // Hero Support
 
        private MeshAnimator GetAnimator (string name) {
		// Prefers a variant whose name has a Host or Guest suffix matching this hero's role. A
		// host that falls back to the plain animator has it turned 180 degrees about y, and this
		// rotation is reapplied on every lookup.
		var normal = MeshSet.FindAnimator(name);
		var guest = MeshSet.FindAnimator(name + "Guest");
		var host = MeshSet.FindAnimator(name + "Host");
		if ((IsHost) && (host != null))
			return host;
		if ((IsGuest) && (guest != null))
			return guest;
		if ((IsHost) && (normal != null)) {
			normal.GetComponent<Transform>().localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
		}
		return normal;
        }

        private HeroController GetOtherHero () {
            foreach (var controller in FindObjectsOfType(typeof(HeroController))) {
                if (controller != this) {
                    return (HeroController) controller;
                }
            }
 
            return null;
        }
 
        private void InitAnimators () {
            // Includes inactive children, so animators on hidden objects also report back.
            foreach (var animator in GetComponentsInChildren<MeshAnimator>(true)) {
                animator.Delegate = this;
            }
        }
 
        private void InitFace () {
            Face = GetComponentInChildren<TargetTrackingFace>();
            Face.Enabled = false;
        }
 
        private void InitOffset () {
            DefaultOffset = GetComponent<Transform>().localPosition;
		// The high-five pose sits 0.35 units above the starting local position.
		HighFiveOffset = DefaultOffset + Vector3.up * 0.35f;
        }
 
        private void InitTimeout () {
            TimeoutDuration = 2.0f;
        }
    }
}
