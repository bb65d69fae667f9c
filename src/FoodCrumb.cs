/*
 * A pooled crumb particle. Each frame it falls under constant gravity, moves by its velocity and
 * shrinks. It hands itself back to its stash once its size hits zero or it leaves view.
 */
using UnityEngine;

public class FoodCrumb : MonoBehaviour
{
    private Renderer m_Renderer;
    private Transform m_Transform;

    public Color Color
    {
        get
        {
            return Renderer.material.color;
        }
        set
        {
            Renderer.material.color = value;
        }
    }

    public Vector3 Position
    {
        get
        {
            return Transform.position;
        }
        set
        {
            Transform.position = value;
        }
    }

    public Renderer Renderer
    {
        get
        {
            m_Renderer = m_Renderer ?? GetComponent<Renderer>();
            return m_Renderer;
        }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    public float Size
    {
        get
        {
            return Transform.localScale.x;
        }
        set
        {
            // Negative sizes clamp to 0, which is what lets Shrink's exact zero check succeed.
            Transform.localScale = Mathf.Max(0, value) * Vector3.one;
        }
    }

    public FoodCrumbStash Stash { get; set; }

    public Vector3 Velocity { get; set; }

    private void Update()
    {
        this.ApplyGravity();
        this.ApplyVelocity();
        this.Shrink();
    }

    private void ApplyGravity()
    {
        Velocity += 0.25f * Vector3.down;
    }

    private void ApplyVelocity()
    {
        Position += Velocity;
    }

    private void Shrink()
    {
        // Shrinks by 0.2 per frame, so a crumb spawned at size 4 lasts about 20 frames. Stash must
        // already be set, as GetCrumb does.
        Size -= 0.2f;
        if (Size == 0 || !Renderer.isVisible)
        {
            Stash.OnCrumbFinished(this);
        }
    }
}
