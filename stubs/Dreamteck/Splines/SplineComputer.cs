// Spline asset replacement: a polyline track, open or closed, with connections to other tracks.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    public enum Direction
    {
        Forward = 1,
        Backward = -1
    }

    public class SplineComputer : MonoBehaviour
    {
        public Vector3[] points;
        public bool isClosed;
        List<(int point, SplineComputer other, int otherPoint)> connections = new List<(int, SplineComputer, int)>();

        int segments => isClosed ? points.Length : points.Length - 1;

        float SegmentLength(int i) => Vector3.Distance(points[i], points[(i + 1) % points.Length]);

        float DistanceTo(int point) {
            float distance = 0;
            for (int i = 0; i < point; i++) {
                distance += SegmentLength(i);
            }
            return distance;
        }

        public float CalculateLength() => DistanceTo(segments);

        public double PercentAtDistance(double distance) => distance / CalculateLength();

        /// <summary>
        /// Interpolates in straight lines with percent proportional to distance, whereas
        /// Dreamteck's curved spline types bend between control points.
        /// </summary>
        public Vector3 EvaluatePosition(double percent) {
            double distance = percent * CalculateLength();
            int i = 0;
            while (i < segments - 1 && distance > SegmentLength(i)) {
                distance -= SegmentLength(i++);
            }
            Vector3 from = points[i];
            return from + (points[(i + 1) % points.Length] - from) * (float)(distance / SegmentLength(i));
        }

        public void Connect(int point, SplineComputer other, int otherPoint) {
            connections.Add((point, other, otherPoint));
        }

        public void GetConnectedComputers(List<SplineComputer> computers, List<int> connectionIndices, List<int> connectionPoints, double percent, Direction direction, bool includeEqual) {
            for (int i = 0; i < connections.Count; i++) {
                double ahead = ((double)DistanceTo(connections[i].point) / CalculateLength() - percent) * (int)direction;
                if (ahead > 0 || (includeEqual && ahead == 0)) {
                    computers.Add(connections[i].other);
                    connectionIndices.Add(i);
                    connectionPoints.Add(connections[i].otherPoint);
                }
            }
        }
    }
}
