using UnityEngine;

public class SkidfinEmitter : MonoBehaviour {
    private ParticleSystem spray;
    private ParticleSystem.EmitParams p;
    private FloatingObject fo;

    // Use this for initialization
    void Start() {
        spray = GameObject.Find("Splash").GetComponent<ParticleSystem>();
        fo = GetComponent<FloatingObject>();
        p = new ParticleSystem.EmitParams();
    }

    // Update is called once per frame
    void FixedUpdate() {
        /*The emitter will create particles when a tri's dynamic vector is greater than a certain magnitude
		to emulate blowback and foam at high speeds*/
        if (fo.underwaterTris.Count > 0) {
            foreach (BuoyTri i in fo.underwaterTris) {
                // Emits one particle per fast underwater tri every physics step, so the emission
                // rate follows the fixed timestep. startSize reaches its cap of 1 once
                // dynamicForce magnitude passes about 3.33.
                if (i.velocityMagnitude > 3f) {
                    p.velocity = (i.dynamicForce * 0.3f);
                    p.position = i.center;
                    p.startSize = Mathf.Clamp((i.dynamicForce.magnitude * 0.3f), 0f, 1f);
                    spray.Emit(p, 1);
                }
            }
        }
    }
}
