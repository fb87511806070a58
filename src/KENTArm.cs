/*
 * Two-bone arm solver that runs every LateUpdate, in edit mode too. It places the elbow so two
 * segments, each half of length, join anchor to hand, then centres and aims both segment
 * transforms. With staticAnchor off, the anchor first slides toward the hand.
 */
using UnityEngine;

[ExecuteInEditMode]
public class KENTArm : MonoBehaviour
{
    public bool right;

    public Transform anchor;
    public Vector2 anchorSlide = new Vector2();
    public Transform elbow;

    public Transform lowerArm;
    public Transform upperArm;
    public Transform hand;

    public float length = 6.0f;
    public float elbowPos = 0.5f;
    public bool staticAnchor = true;

    // Update is called once per frame
    void LateUpdate()
    {
        SolveArm();
    }

    public void SolveArm() {
        //A = P-W
        anchor.transform.localPosition = Vector3.zero;

        Vector3 pw = hand.transform.position - anchor.transform.position;
        Vector3 dir = pw.normalized;
        float mag = pw.magnitude;

        if(!staticAnchor) {
            Vector3 pos = hand.transform.position - anchor.transform.position;
            // The hand offset is taken with the anchor at its parent origin, scaled per axis by
            // anchorSlide; z is dropped.
            anchor.transform.localPosition = new Vector3(anchorSlide.x * pos.x, anchorSlide.y * pos.y);
            pw = hand.transform.position - anchor.transform.position;
            dir = pw.normalized;
            mag = pw.magnitude;

            if(mag > length) {
                // If the hand is still out of reach, the anchor moves onto the line exactly length
                // from the hand; for example, 10 apart with length 6 leaves 6.
                anchor.transform.position = Vector3.MoveTowards(hand.transform.position, anchor.transform.position, (length));
                pw = hand.transform.position - anchor.transform.position;
                dir = pw.normalized;
                mag = pw.magnitude;
            }
        } 
        //C = R x A
        Vector3 cross = Vector3.Cross(dir, Vector3.forward);
        // The cross product is the perpendicular to the anchor-hand line in the XY plane; right
        // flips which side the elbow bends to.
        if(right) cross = -cross;

        //E = A * 0.5f
        Vector3 elbowVector = Vector3.Lerp(anchor.transform.position, hand.transform.position, elbowPos);

        if(mag > length) {
            mag = length;
        }

        float d = mag * 0.5f;
        float lh = length * 0.5f;
        // Clamping mag to length keeps this root real: length 6 and mag 4 give h = sqrt(9 - 4),
        // about 2.24, and full reach gives 0.
        float h = Mathf.Sqrt((lh*lh)-(d*d));

        //U = C * sqrt(L/2 * L/2 - G * G) + E
        Vector3 u = elbowVector + (cross * h);
        elbow.transform.position = u;

        // Each segment sits at its bone's midpoint, with local +X aimed from elbow to anchor or
        // from hand to elbow.
        upperArm.transform.position = Vector3.Lerp(anchor.transform.position, elbow.transform.position, 0.5f);
        upperArm.transform.rotation = Quaternion.FromToRotation(Vector3.right, anchor.transform.position-elbow.transform.position);

        lowerArm.transform.position = Vector3.Lerp(elbow.transform.position, hand.transform.position, 0.5f);
        lowerArm.transform.rotation = Quaternion.FromToRotation(Vector3.right, elbow.transform.position-hand.transform.position);
    }
}
