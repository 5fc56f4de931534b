/*
 * Plays sparks when a body spinning faster than 140 degrees per second hits the flipper, and
 * records the last object entering its trigger as prize.
 */
using UnityEngine;
using TaldaRio;

public class FlipperWidget : Node
{
    public ParticleSystem sparks;

    [HideInInspector]
    public GameObject prize;

    protected override void OnAwake()
    {
        base.OnAwake();

        sparks.GetComponent<Renderer>().sortingLayerName = "Game popups";
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.GetComponent<Rigidbody2D>().angularVelocity > 140)
        {
            sparks.Play();
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        prize = other.gameObject;
    }
}
