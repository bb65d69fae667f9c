/*
 * A plant that grows in three stages as water drops hit it. Each Water call counts one hit. At 20,
 * 60 and 100 hits it plays its active animation and, after 0.3 seconds, tells every PlantWatcher
 * found in the scene to react. Stage changes go through ActivateState, which has the MeshSet show
 * the element keyed by the stage name and registers this plant as that animator's delegate, so
 * frame and stop callbacks reach it. In Large the sparkle child is shown with its sound, and the
 * animation loops from LoopFrame.
 */
using UnityEngine;
using System.Collections;
using CalterelEngine;

public class Plant : MonoBehaviour, IMeshAnimatorDelegate
{
    /// <summary>
    /// Frame index the animator restarts from each time it stops while the plant is Large.
    /// </summary>
    public int LoopFrame;

    #region States

    public enum States
    {
        Small,
        Medium,
        Large
    }
    
    #endregion
    
    #region Park
    
    private CalterelEngine.MeshAnimator m_Sparkle;
    public  CalterelEngine.MeshAnimator Sparkle { get { return m_Sparkle = m_Sparkle ?? Transform.Find("Sparkle").GetComponent<CalterelEngine.MeshAnimator>(); } }

    private BoxCollider2D m_Collider;
    public  BoxCollider2D Collider { get { return m_Collider = m_Collider ?? GetComponent<BoxCollider2D>(); } }
    
    private CalterelEngine.MeshSet m_MeshSet;
    public  CalterelEngine.MeshSet MeshSet { get { return m_MeshSet = m_MeshSet ?? GetComponentInChildren<CalterelEngine.MeshSet>(); } }
    
    /// <summary>
    /// Not cached: follows whichever MeshSet element is active, so after a stage change it returns
    /// the new stage's animator.
    /// </summary>
    public CalterelEngine.MeshAnimator Animator { get { return MeshSet.ActiveElement.Animator; } }

    private SoundSet m_SoundSet;
    public  SoundSet SoundSet { get { return m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>(); } }
    
    private Transform m_Transform;
    public  Transform Transform { get { return m_Transform = m_Transform ?? GetComponent<Transform>(); } }

    private PlantWatcher[] m_Watchers;
    /// <summary>
    /// Gathered once, on first use.
    /// </summary>
    public  PlantWatcher[] Watchers { get { return m_Watchers = m_Watchers ?? FindObjectsOfType<PlantWatcher>(); } }

    #endregion
    
    #region Runtime
    
    public int HitCount { get; private set; }
    
    #endregion
    
    private States m_State;
    /// <summary>
    /// Assigning goes through ActivateState without force, so setting the current stage again does
    /// nothing.
    /// </summary>
    public  States State { get { return m_State; } set { ActivateState(value, false); } } 
    
    #region System
    
    void OnEnable()
    {
        // Forced because m_State already defaults to Small, the enum's first member, so an
        // unforced call would skip showing the element and wiring the delegate.
        ActivateState(States.Small, true);
    }

    #endregion
    
    #region IMeshAnimatorDelegate
    
    public void OnMeshAnimatorFrame(MeshAnimator animator)
    {
        PlayMeshAudio(animator);
    }
    
    public void OnMeshAnimatorPlay(MeshAnimator animator)
    {
        
    }

    public void OnMeshAnimatorStop(MeshAnimator animator)
    {
        if (State == States.Large) Animator.Play(LoopFrame);
    }
    
    #endregion

    #region State Activation
    
    private void ActivateState(States state, bool force)
    {
        if (State != state || force) {
            // The enum name, e.g. "Medium", is the key passed to Activate; blockOn shows a
            // renderer and makes this plant its animator's delegate, and blockOff hides a
            // renderer.
            var blockOn  = new MeshSet.Block(element => { element.Renderer.gameObject.SetActive(true); element.Animator.Delegate = this; });
            var blockOff = new MeshSet.Block(element => { element.Renderer.gameObject.SetActive(false); });

            MeshSet.Activate(state.ToString(), blockOn, blockOff);
            m_State = state;

            OnActivateState(state);
        }
    }
    
    private void OnActivateState(States state)
    {
        Sparkle.AutoPlay = true;
        // Sparkle shows only in Large; other stages hide it.
        Sparkle.gameObject.SetActive(state == States.Large);
        if (state == States.Large) this.SoundSet.Play("Sparkle");
    }
    
    #endregion

    #region Sound
    
    private void PlayMeshAudio(MeshAnimator animator)
    {
        AudioClip[] audio = null;
        // Clips belong to the animator's current frame; with no Animation or no Audio, nothing
        // plays.
        if (animator.Animation != null && animator.Animation.Audio != null) audio = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
        if (audio != null) foreach (var clip in audio) CalterelAudio.AudioManager.Instance.Play(clip, transform);
    }
    
    #endregion
    
    #region Watchers
    
    private void AttentionWatchers()
    {
        StartCoroutine(RunAttentionWatchers(0.3f));
    }
    
    private IEnumerator RunAttentionWatchers(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (var watcher in Watchers) watcher.ReactToPlant(this);
    }
    
    #endregion

    #region Growth

    public void Water(PlantWaterDrop drop)
    {
        // Pre-increment, so the first drop makes HitCount 1. Example: the 20th drop only replays
        // the Small animation; the 60th sets Medium before calling Animator, so the Medium
        // animator plays. Counts between or past the thresholds trigger nothing.
        switch (++HitCount) {
            case 20: Animator.Play(); AttentionWatchers(); break;
            case 60: State = States.Medium; Animator.Play(); AttentionWatchers(); break;
            case 100: State = States.Large; Animator.Play(); AttentionWatchers(); break;
        }
    }
    
    #endregion
}
