/*
 * Springs a UI element back to its rest local position after a shake. Reset captures the rest
 * position, and Shake calls Reset first if it has not run yet, so it works before Start. Shake
 * offsets the element and sets a velocity. Update then pulls x and y back independently with
 * damped harmonic motion, leaving z unchanged.
 */
using UnityEngine;

public class SpringUI : MonoBehaviour {
    public Vector2 Frequency = new Vector2(10.0f, 10.0f);
    public Vector2 Damping = new Vector2(0.8f, 0.8f);

    private bool m_Initialized = false;
    private Vector3 m_OrigPos = Vector3.zero;
    private Vector2 m_Vel = Vector2.zero;

	// Use this for initialization
	void Start () {
        if (!this.m_Initialized) {
            this.Reset();
        }
	}

    public void Reset() {
        this.m_Initialized = true;
        this.m_OrigPos = this.transform.localPosition;
    }

    public void Shake(Vector2 positionOffset, Vector2 vel) {
        if (!this.m_Initialized) {
            this.Reset();
        }
        this.transform.localPosition = this.m_OrigPos + new Vector3(positionOffset.x, positionOffset.y, 0.0f);
        this.m_Vel = vel;
    }

	// Update is called once per frame
	void Update () {
        Vector3 pos = this.transform.localPosition;
        // Steps only the x and y axes, each with its own frequency and damping.
        for (int i = 0; i < 2; i++) {
            float p = pos[i];
            float v = this.m_Vel[i];
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref p, ref v, this.m_OrigPos[i], Time.deltaTime, this.Frequency[i], this.Damping[i]);
            pos[i] = p;
            this.m_Vel[i] = v;
        }
        this.transform.localPosition = pos;
	}
}
