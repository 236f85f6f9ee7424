/*
 * Pulls the live particles of this object's particle system toward a target object each frame. In
 * Start the attractor can be replaced by a top HUD currency display. The emitter is moved to the
 * attractor's depth, and the starting offset is recorded as a reference. In Update each particle's
 * velocity blends toward the attractor. Its size and alpha can follow curves of its squared
 * distance divided by that reference.
 */
using UnityEngine;
 
public class ParticleAttractor : MonoBehaviour {
 
    public enum ParticleType {
        NONE,
        TICKETS,
        COINS,
        POWERUPS,
        KEYS
    }
 
    /// <summary>
    /// Any value other than NONE replaces the inspector's attractor with the matching HUD display.
    /// With NONE the inspector value is used.
    /// </summary>
    public ParticleType particleType;
 
    /// <summary>
    /// Distance is divided by this, so a larger value makes the pull weaker at the same range.
    /// </summary>
    public GameObject attractor;
    public float dampening;
    public float distance;
    public float strength;
    public AnimationCurve scaleCurve;
    public AnimationCurve fadeCurve;
    public bool gravitational;
    public bool scaleWithDistance;
    public float minimumScale;
    public float scaleModifier;
    public bool fadeWithDistance;
    public float minimumFade;
 
    private ParticleSystem m_System;
    /// <summary>
    /// Reusable buffer sized to the system's maximum particle count, filled again every frame.
    /// </summary>
    private ParticleSystem.Particle[] m_Particles;
 
    /// <summary>
    /// Attractor minus emitter position at startup; its squared length is the reference for the
    /// size and fade curves.
    /// </summary>
    private Vector3 startDist;
    private Vector3 curPos;
    private float dist;
    private float scale;
 
    private bool dirty;
 
    void Start() {
        m_System = GetComponent<ParticleSystem>();
        // Sized once from maxParticles, so raising that limit later leaves extra particles outside
        // the buffer.
        m_Particles = new ParticleSystem.Particle[m_System.main.maxParticles];

        if (particleType != ParticleType.NONE)
        {
            bindAttractor();
        }

        // The emitter takes the attractor's z, so the offset below is in the X–Y plane only.
        m_System.transform.position = new Vector3(m_System.transform.position.x, m_System.transform.position.y, attractor.transform.position.z);
        startDist = attractor.transform.position - m_System.transform.position;
    }

    private void bindAttractor() {
        // With no HUD the attractor is left as set in the inspector.
        if (TopHUD.instance == null)
        {
            Utils.log("Top Hud NULL, not binding attractor!");
            return;
        }
        switch (particleType) {
            case ParticleType.TICKETS:
                attractor = TopHUD.instance.ticketDisplay.particleAttractor;
                break;
            case ParticleType.COINS:
                attractor = TopHUD.instance.coinDisplay.particleAttractor;
                break;
            case ParticleType.KEYS:
                attractor = TopHUD.instance.keyDisplay.particleAttractor;
                break;
            case ParticleType.POWERUPS:
                attractor = TopHUD.instance.powerupDisplay.particleAttractor;
                break;
        }
    }
 
    void Update() {
        int pCountThisFrame = m_System.GetParticles(m_Particles);
         
        for ( int i = 0; i < pCountThisFrame; i++ ) {
            curPos = attractor.transform.position - m_Particles[i].position;
            // Planar distance as a fraction of distance. Example: distance 10 and a particle 5
            // units away gives 0.5.
            dist = Vector2.Distance(attractor.transform.position, m_Particles[i].position) / distance;
 
            if (scaleWithDistance) {
                // The squared ratio of the current offset to the starting offset. Example: a
                // particle halfway there gives 0.25, and one at its start gives 1.
                scale = Vector2.SqrMagnitude(curPos) / Vector3.SqrMagnitude(startDist);
                // The curve result is floored at minimumScale and then multiplied by
                // scaleModifier.
                m_Particles[i].size = Mathf.Max(scaleCurve.Evaluate(scale), minimumScale) * scaleModifier;
            }
 
            if (fadeWithDistance) {
                scale = Vector2.SqrMagnitude(curPos) / Vector3.SqrMagnitude(startDist);
                float newAlpha = Mathf.Max(fadeCurve.Evaluate(scale), minimumFade);
                // The color becomes white and only alpha carries the fade, so any earlier tint is
                // replaced.
                m_Particles[i].color = new Color(1f, 1f, 1f, newAlpha);
            }
 
            if (gravitational) {
                // The target velocity is the offset times strength divided by the normalized
                // distance, so it grows as particles get closer. Example: strength 2 and dist 0.5
                // give a target of 4 times the offset. The blend rate here is deltaTime /
                // dampening.
                m_Particles[i].velocity = Vector2.Lerp(m_Particles[i].velocity, curPos * (strength / dist), Time.deltaTime / dampening);
            } else {
                // Same target, but the blend rate is also multiplied by strength / distance.
                m_Particles[i].velocity = Vector2.Lerp(m_Particles[i].velocity, curPos * (strength / dist), Time.deltaTime * (strength / distance) / dampening);
            }
 
            dirty = true;
        }
        // The buffer is written back only if at least one particle was processed, and only that
        // many entries are written.
        if (dirty) {
            m_System.SetParticles(m_Particles, pCountThisFrame);
        }
        dirty = false;
         
    }
   
}
