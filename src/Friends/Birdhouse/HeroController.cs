/*
 * Drives one character's animation state. Public verbs such as Celebrate, HighFive or Puppet set
 * State, and the State setter plays the matching clip through the child MeshSet only when the
 * value actually changes. Update then moves multi-step clips on (intro into loop, transition back
 * to Idle), sends one-shot reactions back to Idle once their clip completes, and ends Puppet after
 * a short idle timeout. Every frame it also eases the local position between the resting offset
 * and a high-five offset, weighted by how far the high-five clip has played. Animators, the
 * birdhouse and the MeshSet are found by component search on each access.
 */
using UnityEngine;
using System.Linq;
using CalterelEngine;

namespace Friends.Birdhouse {
    public class HeroController : MonoBehaviour, IMeshAnimatorDelegate {
        /// <summary>
        /// Backing field for State; it is written only through the State setter, so the change
        /// callbacks always run.
        /// </summary>
        private HeroState m_State = default(HeroState);

        public MeshAnimator CelebrateAnimator {
            get {
                return MeshSet.FindAnimator("Celebrate");
            }
        }

        /// <summary>
        /// Null when the MeshSet has no active element, so comparisons against a specific animator
        /// then simply fail.
        /// </summary>
        public MeshAnimator CurrentAnimator {
            get {
                return MeshSet.ActiveElement != null
                    ? MeshSet.ActiveElement.Animator
                    : null;
            }
        }
        
        /// <summary>
        /// The Goodbye, HighFive and Ooh clips resolve through GetAnimator, so a Host or Guest
        /// variant is preferred when the MeshSet has one.
        /// </summary>
        public MeshAnimator GoodbyeInAnimator {
            get {
                return GetAnimator("GoodbyeIn");
            }
        }

        public MeshAnimator GoodbyeLoopAnimator {
            get {
                return GetAnimator("GoodbyeLoop");
            }
        }

        public MeshAnimator HighFiveAnimator {
            get {
                return GetAnimator("HighFive");
            }
        }

        public MeshAnimator IdleAnimator {
            get {
                return MeshSet.FindAnimator("Idle");
            }
        }

        public MeshAnimator IdleToPuppetAnimator {
            get {
                return MeshSet.FindAnimator("IdleToPuppet");
            }
        }

        public MeshAnimator LaughAnimator {
            get {
                return MeshSet.FindAnimator("Laugh");
            }
        }

        public MeshAnimator OohAnimator {
            get {
                return GetAnimator("Ooh");
            }
        }

        public MeshAnimator PuppetAnimator {
            get {
                return MeshSet.FindAnimator("Puppet");
            }
        }

        public MeshAnimator PuppetToIdleAnimator {
            get {
                return MeshSet.FindAnimator("PuppetToIdle");
            }
        }

        /// <summary>
        /// Searched again on each access: up to the enclosing SceneController, then down to its
        /// first BirdhouseController.
        /// </summary>
        public BirdhouseController Birdhouse {
            get {
                return GetComponentInParent<SceneController>().GetComponentInChildren<BirdhouseController>();
            }
        }

        /// <summary>
        /// World-space union of every child renderer's bounds. With no renderers it falls back to a
        /// zero-size box centred on this transform's position.
        /// </summary>
        public Bounds Bounds {
            get {
                bool hasBounds = false;
                Bounds result = new Bounds();

                foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
                    // The first renderer seeds the box, because encapsulating into a default
                    // Bounds would also stretch it to include the origin.
                    if (!hasBounds) {
                        result = renderer.bounds;
                        hasBounds = true;
                    } else {
                        result.Encapsulate(renderer.bounds);
                    }
                }

                if (!hasBounds) {
                    result = new Bounds();
                    result.center = transform.position;
                }

                return result;
            }
        }

        public TargetTrackingFace Face {get; protected set;}

        public HammerItem Hammer {get; protected set;}

        /// <summary>
        /// Walks from this transform up through its ancestors and returns true if any name starts
        /// with Guest. The loop stops at a transform with no parent, so the topmost object's own
        /// name is not tested.
        /// </summary>
        public bool IsGuest {
            get {
                for (Transform t = transform; t.parent != null; t = t.parent) {
                    if (t.name.StartsWith("Guest")) {
                        return true;
                    }
                }

                return false;
            }
        }
        
        /// <summary>
        /// Same ancestor walk as IsGuest, matching the Host prefix. GetAnimator checks IsHost
        /// before IsGuest.
        /// </summary>
        public bool IsHost {
            get {
                for (Transform t = transform; t.parent != null; t = t.parent) {
                    if (t.name.StartsWith("Host")) {
                        return true;
                    }
                }

                return false;
            }
        }

        public MeshSet MeshSet {
            get {
                return GetComponentInChildren<MeshSet>();
            }
        }

        public HeroController OtherHero {get; protected set;}

        public HeroState State {
            get {
                return m_State;
            }

            // The callbacks run only on a real change. Re-entering the current state, for example
            // calling Idle while already Idle, neither restarts nor replays its clip.
            protected set {
                HeroState oldState = m_State;
                HeroState newState = value;

                if (oldState != newState) {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        /// <summary>
        /// Seconds spent in the puppet loop without activity. It is reset when the hammer is
        /// touched, when the birdhouse reports IsHeroOwner, or when the puppet loop starts.
        /// </summary>
        public float TimeoutElapsed {get; protected set;}
        public float TimeoutDuration {get; protected set;}

        private Vector3 DefaultOffset {get; set;}
        private Vector3 HighFiveOffset {get; set;}

        private Vector3 GetOffsetTarget(HeroState state) {
            if (State == HeroState.HighFive) {
                return HighFiveOffset;
            } else {
                return DefaultOffset;
            }
        }

        /// <summary>
        /// Weight from 0 to 1 for the high-five slide, taken from the clip's Progress against
        /// frames 0, 8, 16 and 19 divided by LastIndex. It ramps up to 1 by frame 8, holds until
        /// frame 16 and ramps back to 0 by frame 19. Every other state returns 1.
        /// </summary>
        private float GetOffsetEnvelope(HeroState state) {
            float value = 1.0f;
            
            if (State == HeroState.HighFive) {
                int lastIndex = HighFiveAnimator.LastIndex;
                float progress = HighFiveAnimator.Progress;
                float tBegin = Mathf.Clamp(0.0f / lastIndex, 0, 1);
                float tIn = Mathf.Clamp(8.0f / lastIndex, 0, 1);
                float tOut = Mathf.Clamp(16.0f / lastIndex, 0, 1);
                float tEnd = Mathf.Clamp(19.0f / lastIndex, 0, 1);

                // Example with LastIndex 24: tIn is 0.333, so Progress 0.1667 gives 0.1667 /
                // 0.333 = 0.5 on the way in.
                if (progress < tIn) {
                    value = (progress - tBegin) / (tIn - tBegin);
                }

                // With LastIndex 24, tOut is 0.667 and tEnd is 0.792. Progress 0.729
                // gives 1 - 0.0625 / 0.125 = 0.5 on the way out; later values go negative and are
                // clamped to 0.
                if (progress > tOut) {
                    value = 1.0f - ((progress - tOut) / (tEnd - tOut));
                }
            }

            return Mathf.Clamp(value, 0.0f, 1.0f);
        }

        /// <summary>
        /// Order matters: animators need this delegate and Face must exist before State is set,
        /// because the state callbacks write Face.Enabled and play clips.
        /// </summary>
        void Awake() {
            InitAnimators();
            InitFace();
            InitOffset();
            InitTimeout();
            State = HeroState.Idle;
        }

        /// <summary>
        /// Looked up in Start, after every object's Awake has run.
        /// </summary>
        void Start() {
            Hammer = GetHammer();
            OtherHero = GetOtherHero();
        }

        void Update() {
            if (Hammer && Hammer.Touch != null) {
                TimeoutElapsed = 0;
            }

            if (Birdhouse && Birdhouse.IsHeroOwner) {
                TimeoutElapsed = 0;
            }

            // One-shot reactions (Celebrate, HighFive, Ooh, Laugh) fall back to Idle when their
            // clip completes.
            if (State == HeroState.Celebrate && CelebrateAnimator.IsComplete) {
                Idle();
            }

            // Goodbye plays in two steps: once the intro finishes, the loop clip takes over.
            // SceneController waits for that loop before closing the scene.
            if (State == HeroState.Goodbye && 
                GoodbyeInAnimator == CurrentAnimator && 
                GoodbyeInAnimator.IsComplete) {
                    MeshSet.Play(GoodbyeLoopAnimator.name, 0);
            }

            if (State == HeroState.HighFive && HighFiveAnimator.IsComplete) {
                Idle();
            }

            if (State == HeroState.Idle &&
                CurrentAnimator == PuppetToIdleAnimator && 
                PuppetToIdleAnimator.IsComplete) {
                    MeshSet.Play(IdleAnimator.name, 0);
            }

            if (State == HeroState.Ooh && OohAnimator.IsComplete) {
                Idle();
            }

            if (State == HeroState.Laugh && LaughAnimator.IsComplete) {
                Idle();
            }

            // The face is enabled only after the IdleToPuppet intro completes, and then the
            // 2-second timer runs. When it expires the hero goes Idle, unless the birdhouse
            // reports IsHeroOwner, in which case it keeps waiting.
            if (State == HeroState.Puppet) {
                if (IdleToPuppetAnimator == CurrentAnimator && IdleToPuppetAnimator.IsComplete) {
                    Face.Enabled = true;
                    MeshSet.Play(PuppetAnimator.name, 0);
                    TimeoutElapsed = 0;
                } else if (TimeoutElapsed < TimeoutDuration) {
                    TimeoutElapsed = TimeoutElapsed + Time.deltaTime;
                } else if (!Birdhouse || !Birdhouse.IsHeroOwner) {
                    Idle();
                }
            }

            // Outside a high-five the target is DefaultOffset and the weight is 1, so the hero is
            // held at its resting position.
            transform.localPosition = BrivaLix.Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
        }

        /// <summary>
        /// All three animator callbacks go to a MeshAnimatorDelegate component that is expected on
        /// the same GameObject.
        /// </summary>
        public void OnMeshAnimatorPlay(MeshAnimator animator) {
            // Delegate to a helper.
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorPlay(animator);
        }

        public void OnMeshAnimatorFrame(MeshAnimator animator) {
            // Delegate to a helper.
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);
        }

        public void OnMeshAnimatorStop(MeshAnimator animator) {
            // Delegate to a helper.
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorStop(animator);
        }

        private void OnStateWillChange(HeroState oldState, HeroState newState) {
        }

        /// <summary>
        /// Each state first disables the tracking face and then plays its entry clip from frame 0.
        /// Any state not listed stops the MeshSet.
        /// </summary>
        private void OnStateDidChange(HeroState oldState, HeroState newState) {
            switch (newState) {
                case HeroState.Celebrate:
                    Face.Enabled = false;
                    MeshSet.Play(CelebrateAnimator.name, 0);
                    break;
                case HeroState.Goodbye:
                    Face.Enabled = false;
                    MeshSet.Play(GoodbyeInAnimator.name, 0);
                    break;
                case HeroState.HighFive:
                    Face.Enabled = false;
                    MeshSet.Play(HighFiveAnimator.name, 0);
                    break;
                case HeroState.Idle:
                    Face.Enabled = false;
                    // Leaving the puppet loop plays the PuppetToIdle transition, which Update
                    // later swaps for Idle. Leaving from anywhere else, including the IdleToPuppet
                    // intro, jumps straight to Idle.
                    if (CurrentAnimator == PuppetAnimator) {
                        MeshSet.Play(PuppetToIdleAnimator.name, 0);
                    } else {
                        MeshSet.Play(IdleAnimator.name, 0);
                    }
                    break;
                case HeroState.Laugh:
                    Face.Enabled = false;
                    MeshSet.Play(LaughAnimator.name, 0);
                    break;
                case HeroState.Ooh:
                    Face.Enabled = false;
                    MeshSet.Play(OohAnimator.name, 0);
                    break;
                case HeroState.Puppet:
                    Face.Enabled = false;
                    MeshSet.Play(IdleToPuppetAnimator.name, 0);
                    break;
                default:
                    Face.Enabled = false;
                    MeshSet.Stop("None");
                    break;
            }
        }

        public void Celebrate() {
            State = HeroState.Celebrate;
        }

        public void Goodbye() {
            State = HeroState.Goodbye;
        }

        public void HighFive() {
            State = HeroState.HighFive;
        }

        public void Idle() {
            State = HeroState.Idle;
        }

        public void Laugh() {
            State = HeroState.Laugh;
        }

        public void Ooh() {
            State = HeroState.Ooh;
        }

        public void Puppet() {
            State = HeroState.Puppet;
        }

        /// <summary>
        /// Sets what the face will track once the puppet loop starts; a null or destroyed target
        /// clears it. If the hero is already in Puppet, only the target changes.
        /// </summary>
        public void Puppet(Component target) {
            Face.Target = target ? target.GetComponent<Transform>() : null;
            State = HeroState.Puppet;
        }

        /// <summary>
        /// Flattens the bounds centre to z = 0 and lifts the point to z = 0, so only X and Y decide
        /// the result.
        /// </summary>
        public bool HitTest(Vector2 point) {
            Bounds bounds = Bounds;
            bounds.center = (Vector2)bounds.center;
            return bounds.Contains((Vector3)point);
        }

        /// <summary>
        /// Prefers a Host-suffixed clip for a host and a Guest-suffixed clip for a guest. A host
        /// without its own variant gets the plain clip mirrored by a 180-degree Y rotation,
        /// reapplied on every lookup.
        /// </summary>
        private MeshAnimator GetAnimator(string name) {
            MeshAnimator normal = MeshSet.FindAnimator(name);
            MeshAnimator guest = MeshSet.FindAnimator(name + "Guest");
            MeshAnimator host = MeshSet.FindAnimator(name + "Host");

            if (IsHost && host != null) {
                return host;
            }

            if (IsGuest && guest != null) {
                return guest;
            }

            if (IsHost) {
                normal.GetComponent<Transform>().localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            }

            return normal;
        }

        private HammerItem GetHammer() {
            return GetComponentInParent<SceneController>().GetComponentInChildren<HammerItem>();
        }

        /// <summary>
        /// Returns the first HeroController in the loaded scene that is not this one, or null when
        /// this is the only hero.
        /// </summary>
        private HeroController GetOtherHero() {
            for (int i = 0; i < FindObjectsOfType(typeof(HeroController)).Length; i += 1) {
                var hero = (HeroController)FindObjectsOfType(typeof(HeroController))[i];
                if (hero != this) {
                    return hero;
                }
            }

            return null;
        }

        /// <summary>
        /// Includes inactive children, so clips on hidden elements also report back to this
        /// controller.
        /// </summary>
        private void InitAnimators() {
            foreach (MeshAnimator animator in GetComponentsInChildren<MeshAnimator>(true)) {
                animator.Delegate = this;
            }
        }

        /// <summary>
        /// Precondition: a TargetTrackingFace must exist among the children, since every state
        /// change writes Face.Enabled.
        /// </summary>
        private void InitFace() {
            Face = GetComponentInChildren<TargetTrackingFace>();
            Face.Enabled = false;
        }

        /// <summary>
        /// The high-five point is world x = 1.28 for a host or -1.28 otherwise, at the hero's own
        /// world y and z. It is converted into this transform's local space with
        /// InverseTransformPoint and then raised by 0.35.
        /// </summary>
        private void InitOffset() {
            Vector3 highFiveOffset = (IsHost ? Vector3.right : Vector3.left) * 1.28f;
            highFiveOffset.y = transform.position.y;
            highFiveOffset.z = transform.position.z;
            highFiveOffset = transform.InverseTransformPoint(highFiveOffset);
            Vector3 raiseOffset = Vector3.up * 0.35f;
            
            DefaultOffset = GetComponent<Transform>().localPosition;
            HighFiveOffset = highFiveOffset + raiseOffset;
        }

        private void InitTimeout() {
            TimeoutDuration = 2.0f;
        }
    }
}
