/*
 * Moves the player along a spline through its SplineFollower at speed 0 until startPlayer sets 10.
 * On reaching the end, it moves onto a random spline connected at that spline's start and keeps
 * the distance travelled. While in play, a horizontal drag from the press point sets the lateral
 * offset, clamped to ±0.4, which GameManager reads to pick a lane.
 */
using UnityEngine;
using Dreamteck.Splines;
using System;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    private Vector3 dragOrigin;
    /// <summary>
    /// Scales drag to offset: half the screen width (0.5) times 2 gives 1.0, clamped to 0.4.
    /// </summary>
    public float dragSpeed = 2f;

    public SplineFollower follower;
    void Start() {
        follower = GetComponent<SplineFollower>();
        follower.onEndReached += OnEndReached;
        follower.setFollowSpeed(0f);
    }

    public void startPlayer() {
        Debug.Log(" $$$ here ******");
        follower.setFollowSpeed(10);
    }

    public void stopPlayer() {
        follower.setFollowSpeed(0f);
    }

    void OnEndReached() {
        List<SplineComputer> fetchedComputers = new List<SplineComputer>();
        List<int> fetchedConnectionIndices = new List<int>();
        List<int> fetchedConnectionPoints = new List<int>();
        SplineComputer computer = follower.computer;
        computer.GetConnectedComputers(fetchedComputers, fetchedConnectionIndices, fetchedConnectionPoints, 1.0, follower.direction, true);
        for (int i = 0; i < fetchedComputers.Count; i++)
        {
            // Keeps only connections made at point 0, the start of the next spline.
            if (fetchedConnectionPoints[i] != 0)
            {
                fetchedComputers.RemoveAt(i);
                fetchedConnectionIndices.RemoveAt(i);
                fetchedConnectionPoints.RemoveAt(i);
                // Steps back so the item shifted into slot i is checked too.
                i--;
            }
        }
        if (fetchedComputers.Count == 0)
        {
            return;
        }
        double percent = follower.result.percent;
        // Measures the length travelled on the old spline and applies it on the new one.
        float distance = (float)follower.CalculateLength(0.0, percent);
        follower.computer = fetchedComputers[UnityEngine.Random.Range(0, fetchedComputers.Count)];
        follower.SetDistance(distance, false);
    }

    public void centerPlayer() {
        float xPos = 0;
        // Clears old keys so that repeated calls leave one centred key.
        follower.customOffsets.keys.Clear();
        follower.customOffsets.AddKey(new Vector2(xPos, 0f), xPos, xPos, xPos);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.instance.gameState == GameStates.INGAME) {
           if (Input.GetMouseButtonDown(0))
            {
                dragOrigin = Input.mousePosition;
                return;
            }

            if (!Input.GetMouseButton(0)) return;

            // Measures the drag from the press point in viewport units, so the result does not
            // depend on screen resolution.
            Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - dragOrigin);
            // Ignores drags shorter than 0.01 of the viewport.
            if (Math.Abs(pos.magnitude) > 0.01f)
            {
                float unclampedOffset = pos.x * dragSpeed;
                float offsetVal = Mathf.Clamp(unclampedOffset, -0.4f, 0.4f);
                follower.motion.offset = new Vector2(offsetVal, 0.44f);
            }
        }

}
}
