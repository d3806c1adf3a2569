// Spline asset replacement: moves its object along a SplineComputer at a follow speed in units a second.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplineSample
    {
        public double percent;
    }

    public struct MotionModule
    {
        public Vector2 offset;
    }

    public class OffsetModule
    {
        public List<(Vector2 offset, float a, float b, float c)> keys = new List<(Vector2, float, float, float)>();

        public void AddKey(Vector2 offset, float a, float b, float c) {
            keys.Add((offset, a, b, c));
        }
    }

    public class SplineFollower : MonoBehaviour
    {
        public SplineComputer computer;
        public SplineSample result;
        public bool autoFollow;
        public bool applyPosition;
        public MotionModule motion;
        public OffsetModule customOffsets = new OffsetModule();
        public Direction direction = Direction.Forward;
        public event SplineReachHandler onEndReached;
        float followSpeed;

        public Vector2 offset {
            get => motion.offset;
            set => motion.offset = value;
        }

        public void setFollowSpeed(float speed) {
            followSpeed = speed;
        }

        public void SetPercent(double percent) {
            result.percent = System.Math.Clamp(percent, 0, 1);
            if (applyPosition) {
                transform.position = computer.EvaluatePosition(result.percent);
            }
        }

        public void SetDistance(float distance, bool notify) {
            SetPercent(computer.PercentAtDistance(distance));
        }

        public double CalculateLength(double from, double to) => (to - from) * computer.CalculateLength();

        internal override void Cloned() {
            customOffsets = new OffsetModule { keys = new List<(Vector2, float, float, float)>(customOffsets.keys) };
        }

        void Update() {
            // Loops only when the spline is closed and otherwise stops at 1; Dreamteck's follower
            // instead picks stop, loop or ping-pong from its own wrap mode.
            if (!autoFollow || followSpeed == 0 || (result.percent >= 1 && !computer.isClosed)) {
                return;
            }
            double next = result.percent + computer.PercentAtDistance(followSpeed * Engine.deltaTime);
            SplineComputer before = computer;
            SetPercent(next);
            if (next < 1) {
                return;
            }
            onEndReached?.Invoke();
            if (computer == before && result.percent >= 1 && computer.isClosed) {
                SetPercent(next - 1);
            }
        }
    }
}
