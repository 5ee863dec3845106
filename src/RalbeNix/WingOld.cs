/*
 * Applies lift and drag to a Rigidbody from a wing or fin whose shape comes from its mesh bounds.
 * Start works out the planform area and fluid density. Each FixedUpdate refreshes the density for
 * water wings and then runs the horizontal or vertical variant. That variant builds the chord line
 * and quarter-chord points from the bounds corners, measures a signed angle of attack in degrees,
 * looks up Cl and Cd on the curves, and applies both forces at the middle of the quarter-chord
 * line.
 */
using UnityEngine;

namespace RalbeNix {
    public class WingOld : MonoBehaviour {
        public AnimationCurve Cl;
        public AnimationCurve Cd;

        public Rigidbody rb;

        public bool water;
        public bool horizontal = true;

        private float rhoWater = 1027; // kg/m3
        private float rhoAir = 1.225f; //kg/m3
        private float rho = 1.225f;

        private float angleOfAttack;
        private float currentCl;

        private float area;
        private Bounds bounds;

        private Vector3 chordLine;

        // Use this for initialization
        void Start() {
            // Bounds are read once and reused every step, so later mesh changes do not reach the
            // area or the force points. A horizontal wing's area is x*z and a vertical one's is
            // y*z.
            bounds = GetComponent<MeshFilter>().mesh.bounds;

            if (horizontal) {
                area = bounds.size.x * bounds.size.z;
            } else {
                area = bounds.size.y * bounds.size.z;
            }

            if (water) {
                rho = rhoWater;
            } else {
                rho = rhoAir;
            }
        }

        // Forces go in once per physics step
        void FixedUpdate() {
            // Only water wings switch density, based on whether the world position of the bounds
            // center is below y = 0. Other wings keep the air density set in Start.
            if (water) {
                if (transform.TransformPoint(bounds.center).y < 0) {
                    rho = rhoWater;
                } else {
                    rho = rhoAir;
                }
            }

            if (horizontal) {
                UpdateHorizontal();
            } else {
                UpdateVertical();
            }
        }

        void UpdateHorizontal() {
            var velocity = rb.GetPointVelocity(transform.position);

            var vel = transform.InverseTransformDirection(velocity);
            var liftDirection = transform.up;

            // cp and cq lie on the -z edge of the bounds and cr and cs on the +z edge, all at
            // local y = 0, so chordLine points from the +z edge toward the -z edge.
            var cp = transform.TransformPoint(bounds.center.x - bounds.extents.x, 0, bounds.center.z - bounds.extents.z);
            var cq = transform.TransformPoint(bounds.center.x + bounds.extents.x, 0, bounds.center.z - bounds.extents.z);

            var cr = transform.TransformPoint(bounds.center.x - bounds.extents.x, 0, bounds.center.z + bounds.extents.z);
            var cs = transform.TransformPoint(bounds.center.x + bounds.extents.x, 0, bounds.center.z + bounds.extents.z);

            chordLine = (cp + (cq - cp) * 0.5f) - (cr + (cs - cr) * 0.5f);

            chordLine.Normalize();

            // Each point sits 75% of the way from the +z edge to the -z edge, which is a quarter
            // chord back from the -z edge. middleOfWing is halfway between the two spanwise ends.
            var aerodynamicCenter = cr + (cp - cr) * 0.75f;
            var otherACLine = cs + (cq - cs) * 0.75f;
            var middleOfWing = aerodynamicCenter + (otherACLine - aerodynamicCenter) * 0.5f;

            angleOfAttack = 0;

            var localChordLine = transform.InverseTransformDirection(chordLine);
            localChordLine.x = 0;

            var localVelocity = new Vector3(0, vel.y, vel.z);

            // Only the y-z parts of chord and velocity are compared. The clamp keeps Acos from
            // returning NaN when rounding pushes the dot product past ±1, and the result lies
            // between 0 and 180 degrees before the sign is applied.
            angleOfAttack = Vector3.Dot(localChordLine, localVelocity.normalized);
            angleOfAttack = Mathf.Clamp(angleOfAttack, -1f, 1f);
            angleOfAttack = Mathf.Acos(angleOfAttack);
            angleOfAttack *= Mathf.Rad2Deg;

            var normal = Vector3.Cross(chordLine, (otherACLine - aerodynamicCenter).normalized);
            normal.Normalize();

            // On a wing with negative x scale (mirrored), the normal is flipped so the sign of the
            // angle matches the unmirrored side.
            if (transform.localScale.x < 0) {
                normal = -normal;
            }

            var orientation = Vector3.Dot(normal, velocity.normalized);

            if (orientation < 0) {
                angleOfAttack = -angleOfAttack;
            }

            currentCl = Cl.Evaluate(angleOfAttack);

            // Uses dynamic pressure 0.5*rho*v². For example, Cl 0.5, area 2 m², water density 1027
            // and 5 m/s give 0.5*2*0.5*1027*25 = 12837.5 N along the wing's up axis.
            var lift = currentCl * area * 0.5f * rho * velocity.sqrMagnitude;
            var liftForce = liftDirection;
            liftForce.Normalize();
            liftForce *= lift;

            var drag = Cd.Evaluate(angleOfAttack) * area * 0.5f * rho * velocity.sqrMagnitude;
            // Drag points against the whole body's velocity, while its size uses the point
            // velocity at the wing. When that point velocity is zero, both forces are zero because
            // sqrMagnitude is zero.
            var dragForce = -rb.velocity;
            dragForce.Normalize();
            dragForce *= drag;

            rb.AddForceAtPosition(liftForce, middleOfWing);
            rb.AddForceAtPosition(dragForce, middleOfWing);
        }

        void UpdateVertical() {
            var velocity = rb.GetPointVelocity(transform.position);

            var vel = transform.InverseTransformDirection(velocity);
            var liftDirection = transform.right;

            var cp = transform.TransformPoint(0, bounds.center.y - bounds.extents.y, bounds.center.z - bounds.extents.z);
            var cq = transform.TransformPoint(0, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z);

            var cr = transform.TransformPoint(0, bounds.center.y - bounds.extents.y, bounds.center.z + bounds.extents.z);
            var cs = transform.TransformPoint(0, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z);

            chordLine = (cp + (cq - cp) * 0.5f) - (cr + (cs - cr) * 0.5f);

            chordLine.Normalize();

            var aerodynamicCenter = cr + (cp - cr) * 0.75f;
            var otherACLine = cs + (cq - cs) * 0.75f;
            var middleOfWing = aerodynamicCenter + (otherACLine - aerodynamicCenter) * 0.5f;

            angleOfAttack = 0;

            var localChordLine = transform.InverseTransformDirection(chordLine);
            localChordLine.y = 0;

            // The vertical variant compares the x-z parts instead and normalizes the flattened
            // chord before taking the dot product.
            var localVelocity = new Vector3(vel.x, 0, vel.z);

            angleOfAttack = Vector3.Dot(localChordLine.normalized, localVelocity.normalized);
            angleOfAttack = Mathf.Clamp(angleOfAttack, -1f, 1f);
            angleOfAttack = Mathf.Acos(angleOfAttack);
            angleOfAttack *= Mathf.Rad2Deg;

            var normal = Vector3.Cross(chordLine, (otherACLine - aerodynamicCenter).normalized);
            normal.Normalize();

            if (transform.localScale.x < 0) {
                normal = -normal;
            }

            var orientation = Vector3.Dot(normal, velocity.normalized);

            if (orientation < 0) {
                angleOfAttack = -angleOfAttack;
            }

            currentCl = Cl.Evaluate(angleOfAttack);

            var lift = currentCl * area * 0.5f * rho * velocity.sqrMagnitude;
            var liftForce = -liftDirection;
            liftForce.Normalize();
            liftForce *= lift;

            var drag = Cd.Evaluate(angleOfAttack) * area * 0.5f * rho * velocity.sqrMagnitude;
            var dragForce = -rb.velocity;
            dragForce.Normalize();
            dragForce *= drag;

            rb.AddForceAtPosition(liftForce, middleOfWing);
            rb.AddForceAtPosition(dragForce, middleOfWing);
        }
    }
}
