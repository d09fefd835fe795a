/*
 * Stand-in for the engine's objects (UnityEngine), holding only the members SimpleHinge calls.
 * The real engine takes its place when the game loads the component; here the host's part, in
 * the example and the tests, makes the objects, sets Time.deltaTime and sends Start and Update.
 */
using System;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public Transform transform = new Transform();

        /// <summary>
        /// Calls the named method of this object, private ones too, as the engine does.
        /// </summary>
        public void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method.Invoke(this, null);
        }
    }

    /// <summary>
    /// A transform with no parent, so position and localPosition are one value. Rotation is held as
    /// Euler angles in degrees, applied about Z, then X, then Y, in the engine's left-handed frame.
    /// </summary>
    public class Transform
    {
        public Vector3 localPosition;
        public Vector3 localEulerAngles;

        public Vector3 position
        {
            get { return localPosition; }
            set { localPosition = value; }
        }

        public Vector3 forward
        {
            get
            {
                Vector3 v = Turn(new Vector3(0f, 0f, 1f), localEulerAngles.z, 2);
                v = Turn(v, localEulerAngles.x, 0);
                return Turn(v, localEulerAngles.y, 1);
            }
        }

        /// <summary>
        /// Takes a world direction into this transform's own frame, undoing its rotation.
        /// </summary>
        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            Vector3 v = Turn(direction, -localEulerAngles.y, 1);
            v = Turn(v, -localEulerAngles.x, 0);
            return Turn(v, -localEulerAngles.z, 2);
        }

        /// <summary>
        /// Turns v by degrees about one axis: 0 is X, 1 is Y, 2 is Z.
        /// </summary>
        private static Vector3 Turn(Vector3 v, float degrees, int axis)
        {
            double radians = degrees * Math.PI / 180.0;
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            switch (axis)
            {
                case 0:
                    return new Vector3(v.x, v.y * c - v.z * s, v.y * s + v.z * c);
                case 1:
                    return new Vector3(v.x * c + v.z * s, v.y, v.z * c - v.x * s);
                default:
                    return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
            }
        }
    }

    public class GameObject
    {
        public bool activeInHierarchy = true;

        public void SetActive(bool value)
        {
            activeInHierarchy = value;
        }
    }

    public class ParticleSystem
    {
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>
    /// Seconds since the last frame, set by the host's frame loop.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
