using RalbeNix;
using System;
using UnityEngine;

public class PropEmitter : MonoBehaviour {
    public Rigidbody rb;

    private ParticleSystem spray;
    private ParticleSystem.EmitParams p;

    public float DepthModifier = 1f;
    public int NumParticles = 5;

    // Use this for initialization
    void Start() {
        spray = GameObject.Find("Splash").GetComponent<ParticleSystem>();
        p = new ParticleSystem.EmitParams();
    }

    // Update is called once per frame
    void Update() {
        //The emitter will create particles when the vessel is underwater and moving at high speeds
        if (transform.position.y < 0) {
            if (rb.velocity.magnitude > 1f) {
                // Any speed between 1 and 20 counts as 20, so spray starts at that strength. For
                // example, speed 5 gives a startSize of 0.2 to 1.0.
                float f = Mathf.Clamp(rb.velocity.magnitude, 20f, 100f);
                // Upward speed grows with depth below zero. At y = -2, speed 50 and DepthModifier
                // 1, it is 10 to 30.
                p.velocity = f * Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (Mathf.Abs(transform.position.y) * DepthModifier);
                p.position = transform.position;
                p.startSize = f * UnityEngine.Random.Range(0.01f, 0.05f);
                spray.Emit(p, NumParticles);
            }
        }
    }
}
