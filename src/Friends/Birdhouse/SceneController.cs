/*
 * Ends the scene once the birdhouse and its bird are both complete. Update steps through Running,
 * Timeout, Goodbye and Complete: it waits two seconds with no mouse button held, has both heroes
 * wave goodbye, then draws the curtain to WorldScene once every hero is in its goodbye loop.
 */
using UnityEngine;

namespace Friends.Birdhouse {
	public class SceneController : MonoBehaviour {

		public BirdhouseController Birdhouse {get; protected set;}

        public HeroController Guest { get; protected set; }
		
		public HammerItem Hammer { get; set; }
		
		public HeroController Host { get; protected set; }
		
		public SceneState State { get; protected set; }
		
		public float TimeoutDuration { get; set; }
		
		public float TimeoutElapsed { get; set; }
		
		private void Awake() {
			this.Birdhouse = GetComponentInChildren<BirdhouseController>();
            this.Guest = GetComponent<Transform>().Find("Guests").GetComponentInChildren<HeroController>();
			this.Hammer = GetComponentInChildren<HammerItem>();
			this.Host = GetComponent<Transform>().Find("Hosts").GetComponentInChildren<HeroController>();
			this.TimeoutDuration = 2.0f;
			this.TimeoutElapsed = 0.0f;
			this.State = SceneState.Running;

		}		
		
		private void Update() {
			switch(this.State) {
				case SceneState.Running:
					if(this.CheckRunningComplete()) {
						this.TimeoutElapsed = 0.0f;
						this.State = SceneState.Timeout;
					}
				break;
				
				case SceneState.Timeout:
					this.TimeoutElapsed += Time.deltaTime;
					// Pressing again, or losing completion, returns to Running; the timer restarts
					// only when Timeout is entered again.
					if(!this.CheckRunningComplete()) {
						this.State = SceneState.Running;
					}
					else if(this.CheckTimeoutComplete()) {
                        Guest.Goodbye();
						// The host waves one second after the guest; that pending call is
						// cancelled if the scene goes back to Running.
						this.Host.Invoke("Goodbye", 1.0f);
						this.State = SceneState.Goodbye;
					}
				break;
				
				case SceneState.Goodbye:
					// Going back to Running returns any waving hero to Idle.
					if(!this.CheckRunningComplete()) {
                        if(Guest.State == HeroState.Goodbye) {
							Guest.Idle();
						}
						
						if(Host.State == HeroState.Goodbye) {
							Host.Idle();
						}
						
						Host.CancelInvoke("Goodbye");
						this.State = SceneState.Running;
					}
					else if(this.CheckGoodbyeComplete()) {
						// Complete has no case, so Update does nothing further once the curtain
						// starts.
						FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
						this.State = SceneState.Complete;
					}
				break;
			}
		}
		
		private bool CheckRunningComplete() {
			// Holding mouse button 0 keeps the scene from counting as done.
			return this.Birdhouse.State == BirdhouseState.Complete && this.Birdhouse.Bird.State == BirdState.Complete && !Input.GetMouseButton(0);
		}
		
		private bool CheckTimeoutComplete() {
			return this.TimeoutElapsed > this.TimeoutDuration;
		}
		
		private bool CheckGoodbyeComplete() {
			foreach(HeroController hero in GetComponentsInChildren<HeroController>()) {
				if(hero.State != HeroState.Goodbye || hero.CurrentAnimator != hero.GoodbyeLoopAnimator) {
					return false;
				}
			}
			
			return true;
		}
	}
}
