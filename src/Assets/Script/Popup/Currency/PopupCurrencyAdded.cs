/*
 * Base popup for a currency reward. Init shows a rising "+amount" label and schedules Close after
 * one particle-system duration. Each frame a timer advances, and once it passes a threshold every
 * live particle is pulled toward destinationPos. Subclasses fill destinationPos in
 * InitDestinationPos, which runs lazily on the first frame past that threshold. The particle
 * system is looked up in OnAwake from a child named Particles, and Init and OnUpdate read it
 * without a null check.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupCurrencyAdded : Popup
{
    protected ParticleSystem particles;
    protected float particlesSpeed = 600;
    protected Vector3 destinationPos = Vector3.zero;
    protected float timer = 0;
    protected float particleLoopDuration = 0;

    bool positionsInitiated = false;

    protected override void OnAwake()
    {
        base.OnAwake();

        GetParticleReferences();
    }

    protected virtual void GetParticleReferences()
    {
        var particleGo = GetChildGameObject("Particles");
        if (particleGo)
        {
            particles = particleGo.GetComponent<ParticleSystem>();
            particleLoopDuration = particles.main.duration;
        }
    }

    protected virtual void InitDestinationPos()
    {
        positionsInitiated = true;
    }

    protected override void AddDim()
    {
        //Some popups dont want dim, dont add it here
    }

    public override void IntroTween()
    {
        //Currency popups dont need intro tween, they
        //are moving gameObjects
    }

    public virtual void Init(int amount = 0)
    {
        var outroButtonShowAfter = "Close";
        var duration = particles.main.duration;
        Invoke(outroButtonShowAfter, duration);

        var label = GetChildLabel("AmountAddedLabel");
        if (label)
        {
            label.text = "+" + amount.ToString();

            var moveAction = new NodeActionMoveTo(2f, new Vector2(0, 500));
            var node = label.GetOrAddComponent<Node>();
            node.RunAction(moveAction);
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        timer += Time.deltaTime;
        // The threshold is the loop duration scaled by OutroAnimationDuration; e.g. a 2 s loop and
        // a 0.5 duration start the pull after 1 s.
        if (timer > particleLoopDuration * OutroAnimationDuration)
        {
            if (!positionsInitiated)
                InitDestinationPos();

            MoveParticles();
        }
    }

    protected virtual void MoveParticles()
    {
        // Copies out only the live particles, moves each at most particlesSpeed units per second,
        // and writes them back.
        var particlesArray = new ParticleSystem.Particle[particles.particleCount];
        particles.GetParticles(particlesArray);

        for (var i = 0; i < particlesArray.Length; ++i)
        {
            particlesArray[i].position = Vector3.MoveTowards(
                particlesArray[i].position, destinationPos, particlesSpeed * Time.deltaTime);
        }

        particles.SetParticles(particlesArray, particles.particleCount);
    }

}
