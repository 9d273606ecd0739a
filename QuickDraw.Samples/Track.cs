/*
 * Moves a camera around a closed loop of waypoints at constant speed, and draws the loop and each
 * waypoint's view frustum while not playing. Update turns the distance travelled into a position
 * and rotation through GetTransform, then advances that distance. GetTransform keeps smoothed
 * targets and their velocities across calls, so it is meant to run once per frame. Start seeds the
 * targets from the first waypoint so that smoothing does not begin at the origin.
 */
using UnityEngine;
using static UnityEngine.Mathf;
using static QuickDraw.QDraw;
using Color = UnityEngine.Color;

namespace QuickDraw.Samples
{
    [ExecuteAlways]
    class Track : MonoBehaviour
    {
        public Camera trackCamera;
        public Transform[] waypoints;
        public float speed = 5;
        public float smoothTime = 0.5f;
        public Color trackColor = Color.red;

        float currentDistance;
        Vector3 targetPosition;
        Vector3 targetForward;
        Vector3 targetUp;
        Vector3 positionVelocity;
        Vector3 forwardVelocity;
        Vector3 upVelocity;

        public float Speed
        {
            get => speed;
            set => speed = value;
        }

        void Start()
        {
            Quaternion startRotation = waypoints?[0]?.rotation ?? Quaternion.identity;
            targetForward = startRotation * Vector3.forward;
            targetUp = startRotation * Vector3.up;
            targetPosition = waypoints?[0]?.position ?? Vector3.zero;
        }

        void Update()
        {
            if (!Application.isPlaying)
                DrawTrack();

            (Vector3 position, Quaternion rotation) = GetTransform(currentDistance);
            trackCamera.transform.position = position;
            trackCamera.transform.rotation = rotation;
            // The distance grows without bound, and GetTransform wraps it around the loop.
            currentDistance += speed * Time.deltaTime;
        }

        (Vector3 position, Quaternion rotation) GetTransform(float distance)
        {
            // If there are no waypoints, return identity
            if (waypoints.Length == 0)
                return (Vector3.zero, Quaternion.identity);

            // If there is a single waypoint, return its transform
            if (waypoints.Length == 1)
                return (waypoints[0].position, waypoints[0].rotation);

            // The index wraps past the last waypoint back to the first. With segment lengths 4, 6
            // and 5 and a distance of 17, it subtracts 4, 6 and 5 to leave 2, then returns a point
            // 2 units along the first segment.
            for (int i = 0; true; i = (i + 1) % waypoints.Length)
            {
                int next = (i + 1) % waypoints.Length;

                // For each 2 neighboring keys, find the distance between them
                float dist = Vector3.Distance(waypoints[i].position, waypoints[next].position);

                // Get the normalized distance on current curve
                float t = distance / dist;

                // If it's not larger than 1, we found the right segment
                if (t < 1)
                {
                    // Get start and end positions and rotations
                    Vector3 pos1 = waypoints[i].position;
                    Vector3 pos2 = waypoints[next].position;
                    Quaternion rot1 = waypoints[i].rotation;
                    Quaternion rot2 = waypoints[next].rotation;

                    // Interpolate rotation
                    Quaternion rot = Quaternion.Lerp(rot1, rot2, t);

                    // Set target vectors, use SmoothDamp to avoid rotation noise
                    targetForward = Vector3.SmoothDamp(targetForward, rot * Vector3.forward, ref forwardVelocity, smoothTime);
                    // SmoothDamp makes the camera lag the raw values by roughly smoothTime
                    // seconds, with the velocities kept in fields between frames.
                    targetUp = Vector3.SmoothDamp(targetUp, rot * Vector3.up, ref upVelocity, smoothTime);
                    targetPosition = Vector3.SmoothDamp(targetPosition, Vector3.Lerp(pos1, pos2, t), ref positionVelocity, smoothTime);

                    // Return interpolated result
                    return (targetPosition, Quaternion.LookRotation(targetForward, targetUp));
                }

                // Otherwise decrease the distance and continue
                distance -= dist;
            }
        }

        void DrawTrack()
        {
            for (int i = 0; i < waypoints.Length; i++)
            {
                // The modulo joins the last waypoint back to the first, which closes the drawn
                // loop.
                int next = (i + 1) % waypoints.Length;
                Vector3 from = waypoints[i].position;
                Vector3 to = waypoints[next].position;

                // Draw track
                Point(from, trackColor);
                Pivot(waypoints[i], 2);
                Line(from, to, trackColor);

                // Draw arrows in between
                Vector3 diff = to - from;
                float dist = diff.magnitude;
                // The arrow size scales with the segment, so a 10-unit segment gets sizes 1 and
                // 0.5.
                ArrowHead((from + to) / 2, diff / dist, dist / 10, dist / 20, trackColor);

                // Draw frustum
                using (Push())
                {
                    // Scaling by 3 / farClipPlane shrinks the frustum so its far plane sits 3
                    // units from the waypoint. With a far plane of 1000 the scale is 0.003.
                    Matrix = waypoints[i].localToWorldMatrix * Matrix4x4.Scale(Vector3.one / trackCamera.farClipPlane * 3);
                    Frustum(trackCamera);
                }
            }
        }
    }
}
