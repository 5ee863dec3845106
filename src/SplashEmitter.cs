using UnityEngine;

public class SplashEmitter : MonoBehaviour {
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
    void Update() {
        /*The emitter will create particles when a tri's velocity is greater than a certain magnitude
		and the tri's center point is below water*/
        if (fo.underwaterTris.Count > 0) {
            foreach (BuoyTri i in fo.underwaterTris) {
                // Needs speed above 8 and a centre at least 0.01 below the surface. Particles fly
                // along crossUV scaled by speed, and size grows 0.1 per unit of speed up to 1.5 at
                // 15. This runs in Update, so the count follows frame rate.
                if (i.velocityMagnitude > 8f && i.distanceToSurface < -0.01f) {
                    p.velocity = i.velocityMagnitude * i.crossUV;
                    p.position = i.center;
                    p.startSize = Mathf.Clamp(i.velocityMagnitude * 0.1f, 0f, 1.5f);
                    spray.Emit(p, 1);
                }
            }
        }
    }
}
