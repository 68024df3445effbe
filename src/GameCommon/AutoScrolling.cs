/*
 * Moves the object along the direction of speed at the magnitude of speed, jumping back to the
 * start every repeatDistance. Stop freezes the object where it is, and ResetPosition restarts the
 * cycle from startPosition.
 */
using UnityEngine;

namespace GameCommon
{
    public class AutoScrolling : MonoBehaviour
    {
        public Vector3 speed;
        public float repeatDistance;

        private Vector3 startPosition;
        private float startTime;

        public void Start()
        {
            startPosition = transform.localPosition;
            startTime = Time.time;
        }

        // Stop sets speed zero, where the object is now
        public void Stop()
        {
            startPosition = transform.localPosition;
            speed = Vector3.zero;
        }

        // scrollX = (time * speed) modulo repeatDistance
        public void Update()
        {
            // For example, speed (2,0,0), repeatDistance 10 and 7 s elapsed give 14 % 10 = 4, so
            // the offset is (4,0,0).
            var distance = (((Time.time - startTime) * speed.magnitude) % repeatDistance);
            transform.localPosition = startPosition + (speed.normalized * distance);
        }

        public void ResetPosition()
        {
            startTime = Time.time;
        }
    }
}
