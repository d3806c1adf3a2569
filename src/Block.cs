/*
 * Holds a ball's colour and, on Awake, the SplineFollower on the same object.
 */
using UnityEngine;
using Dreamteck.Splines;

public class Block : MonoBehaviour
{
    public BallColorType ballColorType;
    public SplineFollower splineFollower;

    void Awake() {
        splineFollower = GetComponent<SplineFollower>();
    }
}
