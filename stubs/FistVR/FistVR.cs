/*
 * Stand-in for the game's API (FistVR), holding only the members SimpleHinge calls. The game
 * takes its place when it loads the component. There is no audio device here, so each sound is
 * one line on the console saying what would sound.
 */
using System;
using UnityEngine;

namespace FistVR
{
    public class FVRPhysicalObject : MonoBehaviour
    {
        public enum Axis
        {
            X,
            Y,
            Z,
        }

        public enum InterpStyle
        {
            Translate,
            Rotation,
        }

        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_hand != null; } }
    }

    public class FVRMeleeWeapon : FVRPhysicalObject
    {
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public FVRFireArmMagazine Magazine;

        public void EjectMag(bool physicalRelease)
        {
            Magazine = null;
        }

        public void PlayAudioEvent(FirearmAudioEventType eType)
        {
            Console.WriteLine("sound: " + eType);
        }
    }

    public class OpenBoltReceiver : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public bool HasMagReleaseButton = true;
    }

    public class Handgun : FVRFireArm
    {
        public HandgunSlide Slide;
    }

    public class HandgunSlide
    {
        public float m_curSlideSpeed;
        public float Speed_Forward;
    }

    public class TubeFedShotgun : FVRFireArm
    {
        public TubeFedShotgunHandle Handle;
    }

    public class TubeFedShotgunHandle
    {
        public enum BoltPos
        {
            Forward,
            Rear,
        }

        public float Speed_Held;
        public BoltPos CurPos;
    }

    public class SimpleLauncher : FVRFireArm
    {
        public bool HasTrigger = true;
        public FVRFireArmChamber Chamber;
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public bool IsAccessible = true;
        public bool IsFull;
        public bool IsSpent;

        /// <summary>
        /// Gives up the round in the chamber, which leaves it empty.
        /// </summary>
        public void EjectRound(Vector3 position, Vector3 velocity, Vector3 angularVelocity, bool forceCaselessEject)
        {
            IsFull = false;
            IsSpent = false;
        }
    }

    public class FVRFireArmMagazine
    {
        public bool IsExtractable = true;
    }

    public class Flaregun
    {
        public enum HingeState
        {
            Closed,
            Opening,
            Open,
            Closing,
        }
    }

    public class FVRViveHand
    {
        public HandInput Input = new HandInput();
        public bool IsInStreamlinedMode;
        public FVRViveHand OtherHand;
    }

    /// <summary>
    /// What a hand's controller reports this frame; the ButtonDown and TouchpadDown flags are true
    /// on the press frame only.
    /// </summary>
    public class HandInput
    {
        public Vector3 VelAngularWorld;
        public Vector3 VelLinearWorld;
        public Vector3 Pos;
        public bool BYButtonDown;
        public bool AXButtonDown;
        public bool TouchpadDown;
        public Vector2 TouchpadAxes;
    }

    public class AudioEvent
    {
    }

    public enum FVRPooledAudioType
    {
        NPCVoice,
    }

    public enum FirearmAudioEventType
    {
        Eject,
    }

    public static class SM
    {
        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 position)
        {
            Console.WriteLine("sound: " + type + " at (" + position.x + ", " + position.y + ", " + position.z + ")");
        }
    }
}
