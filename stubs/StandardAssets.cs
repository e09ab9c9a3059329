// Stand-in for the parts of Unity's Standard Assets that the game uses: CrossPlatformInput's button
// query and Utility's waypoint circuit and progress tracker, written for this project from the
// game's calls.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        /// <summary>Whether the host holds the button down this frame.</summary>
        public static bool GetButton(string name)
        {
            return Input.pressed.Contains(name);
        }
    }
}

namespace UnityStandardAssets.Utility
{
    /// <summary>A closed route through the child transforms in child order.</summary>
    public class WaypointCircuit : MonoBehaviour
    {
        public struct RoutePoint
        {
            public Vector3 position;
            public Vector3 direction;
        }

        /// <summary>The position and direction at that distance along the route, wrapping round.</summary>
        public RoutePoint GetRoutePoint(float distance)
        {
            int count = transform.childCount;
            float length = 0;
            for (int i = 0; i < count; i++)
                length += (Point(i + 1) - Point(i)).magnitude;
            distance = (distance % length + length) % length;
            for (int i = 0; ; i++)
            {
                Vector3 segment = Point(i + 1) - Point(i);
                if (distance <= segment.magnitude)
                    return new RoutePoint { position = Point(i) + segment.normalized * distance, direction = segment.normalized };
                distance -= segment.magnitude;
            }
        }

        Vector3 Point(int index)
        {
            return transform.GetChild(index % transform.childCount).position;
        }
    }

    /// <summary>
    /// Keeps a progress distance along its circuit that moves on as the object passes it, and puts
    /// target a fixed look-ahead further on.
    /// </summary>
    public class WaypointProgressTracker : MonoBehaviour
    {
        const float lookAhead = 10f;

        public WaypointCircuit circuit;
        public Transform target;
        float progress;

        /// <summary>The target is a child, so that it stays and goes with the tracker's object.</summary>
        void Awake()
        {
            target = new GameObject(name + " Waypoint Target").transform;
            target.parent = transform;
        }

        void Update()
        {
            if (circuit == null)
                return;
            WaypointCircuit.RoutePoint point = circuit.GetRoutePoint(progress);
            float passed = Vector3.Dot(transform.position - point.position, point.direction);
            if (passed > 0)
                progress += passed;
            target.position = circuit.GetRoutePoint(progress + lookAhead).position;
        }

        /// <summary>Moves the progress by distance; negative is back.</summary>
        public void SetRoutePoint(float distance)
        {
            progress += distance;
        }

        public WaypointCircuit.RoutePoint GetRoutePoint(float offset)
        {
            return circuit.GetRoutePoint(progress + offset);
        }
    }
}
