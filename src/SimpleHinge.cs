/*
 * Drives a hinged part of a firearm or melee weapon through four states, Closed, Opening, Open and
 * Closing, and makes other parts of the weapon react to that state. Each frame, Update reads the
 * holding hand's angular velocity, its touchpad or face buttons, and an off-hand slap. These
 * inputs call Unlatch, Latch or ToggleLatchState, which only start motion from a resting Open or
 * Closed state. Update then advances m_hingeLerp and writes the matching angle to Hinge through
 * SetAnimatedComponent. Around that, it applies per-state locks to the trigger, chamber, magazine,
 * slide and pump, toggles GameObjects and a particle system, and ejects by gravity.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using static FistVR.FVRPhysicalObject;

namespace DalteNo
{
    /// <summary>
    /// Gun or Melee must be assigned. The typed weapon fields below are filled from Gun in Start,
    /// and all per-frame work runs from Update.
    /// </summary>
    public class SimpleHinge : MonoBehaviour
    {
        [Header("Base Hinge Params")]
        public FVRFireArm Gun;
        public FVRMeleeWeapon Melee;

        public Transform Hinge;
        public Axis HingeAxis;
        /// <summary>
        /// State shared by every feature. Unlatch moves Closed to Opening and Latch moves Open to
        /// Closing, and Update finishes each move, so Opening only ever ends in Open and Closing
        /// only in Closed.
        /// </summary>
        public Flaregun.HingeState m_hingeState;
        public FistVR.AudioEvent HingeOpenSound;
        public FistVR.AudioEvent HingeCloseSound;

        /// <summary>
        /// Angle in degrees reached at full open, about HingeAxis. Closed is always 0, so with 35 a
        /// hinge halfway through its travel (m_hingeLerp 0.5) sits at 17.5 degrees.
        /// </summary>
        public float RotationOpen = 35f;

        /// <summary>
        /// Swaps which sign of angular velocity opens the hinge. When false, a positive flick opens
        /// and a negative one closes; when true, the reverse.
        /// </summary>
        public bool IsNegative = false;

        /// <summary>
        /// Progress from 0 (closed) to 1 (open). Unlatch and Latch reset it to the starting end,
        /// and Update clamps it on arrival.
        /// </summary>
        private float m_hingeLerp;
        /// <summary>
        /// Hand whose input drives flicks and buttons. When both Gun and Melee are set, Melee's
        /// hand wins because it is assigned last in Update.
        /// </summary>
        private FistVR.FVRViveHand HandToRead;

        [Header("Input Params")]
        public bool HasInput = true; //Do YOU use input? False for CM4
        [Tooltip("Valid strings are up, down, left, and right.")]
        public string ButtonClassic = "up";
        public StreamlinedButton ButtonStreamlined;
        public bool CanFlick = true;
        public bool OnlyFlicksOpen = false;

        [Header("Extra Params")]
        public bool EjectMagOnOpen = false;
        public bool HasMagEjectInputWhenOpened = false;
        public bool DoesFlaregunGravityMagEject = false;
        /// <summary>
        /// Makes gravity magazine ejection fire once per opening. It is cleared only when the hinge
        /// is back to Closed.
        /// </summary>
        private bool HasEjected = false;
        [Tooltip("If you don't know what this means, ignore it!")]
        public bool UseHeatsinkLogicMode = false; //For Heatsink Mode
        [Tooltip("Only works for guns that actually use magazines, revolvers and revolving shotguns don't work.")]
        public bool PreventMagFromFeedingWhenOpen = false;
        public bool UseAEKStyleLogic = false; //Open = Ready To Reload
        public bool IsLeverActionM1911 = false;

        private OpenBoltReceiver OBWeapon;
        private Handgun M1911;
        private TubeFedShotgun Shotgun;
        private SimpleLauncher Launcher;
        /// <summary>
        /// Pump speed recorded in Start so AEK-style logic can restore it after zeroing it. Stays 0
        /// when no tube-fed shotgun handle is found.
        /// </summary>
        private float OrigSpeedHeld = 0f;

        [Header("Launcher/Commando Params")]
        public bool PreventLauncherFromFiringWhenOpen = true;

        public bool MakeChamberInaccessableWhenClosed = false;

        public bool DoesFlaregunGravityEject = false; //Old Boolean from original code


        [Header("Generic Extra Params")]
        public ParticleSystem PSysPlayWhenOpen;
        public GameObject[] ActiveIfClosed;
        public GameObject[] ActiveIfOpened;

        [Header("Slap Params")]
        public bool IsSlappable = false;
        public Transform SlapPoint;
        /// <summary>
        /// Maximum distance from SlapPoint to the off hand for a slap to count.
        /// </summary>
        public float SlapDistance = 0.1f;
        /// <summary>
        /// Minimum off-hand linear speed for a slap. The speed must exceed this value, not just
        /// equal it.
        /// </summary>
        public float SlapMagnitude = 1f;

        private void Start()
        {
            // Each cast yields null when Gun is of another type, so the features that need that
            // weapon class do nothing.
            OBWeapon = Gun as OpenBoltReceiver;
            Launcher = Gun as SimpleLauncher;
            Shotgun = Gun as TubeFedShotgun;
            M1911 = Gun as Handgun;

            if (Shotgun != null)
            {
                if (Shotgun.Handle != null)
                {
                    OrigSpeedHeld = Shotgun.Handle.Speed_Held;
                }
            }

        }



        private void UpdateFlaregunGravMagEject()
        {
            // The chamber counts as tipped when its forward axis is within 70 degrees of world up.
            // For example, pointing straight up gives 0 degrees and ejects; level gives 90 and
            // does not.
            if (m_hingeState == FistVR.Flaregun.HingeState.Open && Vector3.Angle(Vector3.up, OBWeapon.Chamber.transform.forward) < 70f)
            {
                if (!HasEjected && OBWeapon.Magazine != null)
                {
                    OBWeapon.EjectMag(false);
                }

                // Set even when no magazine was present, so a magazine inserted while the hinge is
                // still open and tipped stays in until the hinge closes and reopens.
                HasEjected = true;
            }

            if (m_hingeState == Flaregun.HingeState.Closed && HasEjected)
            {
                HasEjected = false;
            }
        }

        private void Update()
        {
            UpdateGOToggle(); //Updates GameObjectToggles!

            if (DoesFlaregunGravityEject)
            {
                UpdateGravityEject(); //Tip revolver over to eject
            }

            if (DoesFlaregunGravityMagEject)
            {
                UpdateFlaregunGravMagEject(); //Tip over to eject mag.
            }

            if (IsLeverActionM1911 && M1911 != null) //SUPER SPECIAL CASE CHECK FOR MODERN ARMS M1911
            {
                HandgunSlide MySlide = M1911.Slide;

                // Only the two resting states write the slide speed. While Opening or Closing, the
                // slide keeps whatever speed it already had.
                if (m_hingeState == Flaregun.HingeState.Open)
                {
                    MySlide.m_curSlideSpeed = -15f;
                }
                else if (m_hingeState == Flaregun.HingeState.Closed)
                {
                    MySlide.m_curSlideSpeed = MySlide.Speed_Forward;
                }
            }

            if (PSysPlayWhenOpen != null)
            {
                if (!PSysPlayWhenOpen.isPlaying && m_hingeState == Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Play();
                }

                if (PSysPlayWhenOpen.isPlaying && m_hingeState != Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Stop();
                }
            }

            if (Launcher != null && PreventLauncherFromFiringWhenOpen)
            {
                // The trigger is disabled in every state but Closed, including both transitional
                // states, so firing needs a fully closed hinge.
                if (m_hingeState != Flaregun.HingeState.Closed)
                {
                    Launcher.HasTrigger = false;
                }
                else
                {
                    Launcher.HasTrigger = true;
                }
            }

            if (MakeChamberInaccessableWhenClosed && Launcher != null)
            {
                // The chamber is reachable in Opening, Open and Closing, and locked only when
                // fully Closed.
                if (m_hingeState == Flaregun.HingeState.Closed)
                {
                    Launcher.Chamber.IsAccessible = false;
                }
                else
                {
                    Launcher.Chamber.IsAccessible = true;
                }
            }

            if (PreventMagFromFeedingWhenOpen)
            {
                // Reapplied every frame to whichever magazine is loaded, so a newly inserted one
                // also gets it. Extraction is blocked only in the fully Open state.
                if (Gun.Magazine != null)
                {
                    if (m_hingeState == Flaregun.HingeState.Open)
                    {
                        Gun.Magazine.IsExtractable = false;
                    }
                    else
                    {
                        Gun.Magazine.IsExtractable = true;
                    }
                }
            }

            if (UseAEKStyleLogic) //Hammer does not rest on chamber, so cocking rotates the Hinge open so that it can be feeded.
            {
                // Zeroing the held speed freezes the pump while the hinge is open. The value saved
                // in Start is restored in every other state.
                if (m_hingeState == Flaregun.HingeState.Open)
                {
                    Shotgun.Handle.Speed_Held = 0f;
                }
                else
                {
                    Shotgun.Handle.Speed_Held = OrigSpeedHeld;
                }
            }

            if (Gun != null)
            {
                HandToRead = Gun.m_hand;
            }

            if (Melee != null)
            {
                HandToRead = Melee.m_hand;
            }

            if (HandToRead != null)
            {
                float angularSpeed = 0f;

                // Angular velocity is converted into this transform's local space and the
                // component along HingeAxis is taken, so a flick is measured about the hinge's own
                // axis whatever the weapon's orientation.
                switch (HingeAxis)
                {
                    case Axis.X:
                        angularSpeed = transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).x;
                        break;
                    case Axis.Y:
                        angularSpeed = transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).y;
                        break;
                    case Axis.Z:
                        angularSpeed = transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).z;
                        break;
                }


                // A flick must exceed 15 in either direction; anything smaller in magnitude does
                // nothing. Unlatch acts only from Closed and Latch only from Open, so a flick
                // during motion, or one that asks for the state already held, is ignored.
                if (angularSpeed > 15f && CanFlick)
                {
                    // With OnlyFlicksOpen set, the closing direction does nothing, which leaves
                    // buttons and slaps as the only ways to close.
                    if (!IsNegative)
                    {
                        Unlatch();
                    }
                    else
                    {
                        if (OnlyFlicksOpen != true) //Logic to prevent issues when OnlyFlicksOpen is true
                        {
                            Latch();
                        }
                    }
                }
                else if (angularSpeed < -15f && CanFlick)
                {
                    if (!IsNegative)
                    {
                        if (OnlyFlicksOpen != true) //Logic to prevent issues when OnlyFlicksOpen is true
                        {
                            Latch();
                        }
                    }
                    else
                        Unlatch();
                }

                bool buttonPressed = false;

                // Only the press frame counts (ButtonDown and TouchpadDown), so holding a button
                // or the pad toggles once. Streamlined mode uses the face button chosen by
                // ButtonStreamlined; classic mode uses a directional touchpad press.
                if (HandToRead.IsInStreamlinedMode && HasInput)
                {
                    if ((HandToRead.Input.BYButtonDown && ButtonStreamlined == StreamlinedButton.BY) || (HandToRead.Input.AXButtonDown && ButtonStreamlined == StreamlinedButton.AX))
                    {
                        buttonPressed = true;
                    }
                }
                else if (HandToRead.Input.TouchpadDown && HasInput)
                {
                    Vector2 touchpadAxes = HandToRead.Input.TouchpadAxes;
                    // Presses within 0.2 of the pad centre are ignored; outside that, each
                    // direction owns a 90-degree sector. Example: axes (0.5, 0.6) have magnitude
                    // about 0.78 and lie about 39.8 degrees from up, so they match "up" but not
                    // "right" (about 50.2 degrees). Any other ButtonClassic string never matches.
                    if (touchpadAxes.magnitude > 0.2f)
                    {
                        if ((Vector2.Angle(touchpadAxes, Vector2.up) < 45f && ButtonClassic == "up") ||
                            (Vector2.Angle(touchpadAxes, Vector2.down) < 45f && ButtonClassic == "down") ||
                            (Vector2.Angle(touchpadAxes, Vector2.left) < 45f && ButtonClassic == "left") ||
                                                        (Vector2.Angle(touchpadAxes, Vector2.right) < 45f && ButtonClassic == "right"))
                            ToggleLatchState();
                    }
                }

                // If a flick already started motion this frame, the toggle finds Opening or
                // Closing and does nothing.
                if (buttonPressed)
                {
                    ToggleLatchState();
                }

                // The magazine release button is enabled only in the fully Open state, and this is
                // updated only while a hand is being read.
                if (OBWeapon != null && HasMagEjectInputWhenOpened)
                {
                    if (m_hingeState == Flaregun.HingeState.Open)
                    {
                        OBWeapon.HasMagReleaseButton = true;
                    }
                    else
                    {
                        OBWeapon.HasMagReleaseButton = false;
                    }
                }

            }

            // Slaps only close the hinge. The off hand must be within SlapDistance of SlapPoint,
            // move roughly along SlapPoint.forward, and be fast enough.
            if (m_hingeState == Flaregun.HingeState.Open && IsSlappable)
            {
                if (IsSlappable && Gun != null && Gun.IsHeld)
                {
                    FVRViveHand HandToUse = Gun.m_hand.OtherHand;
                    float distance = Vector3.Distance(SlapPoint.position, HandToUse.Input.Pos);
                    // Dot product of the hand's unit direction with SlapPoint.forward. A value
                    // above 0.3 means the hand moves within about 72.5 degrees of that forward
                    // direction.
                    float directionalSimilarity = Vector3.Dot(SlapPoint.forward, HandToUse.Input.VelLinearWorld.normalized);

                    // determine for distance and direction similarity
                    if (distance < SlapDistance && directionalSimilarity > 0.3f)
                    {
                        float speed = HandToUse.Input.VelLinearWorld.magnitude;
                        if (speed > SlapMagnitude)
                        {
                            Latch();
                        }
                    }
                }
            }



            if (m_hingeState == FistVR.Flaregun.HingeState.Opening)
            {
                // The opening rate rises with the square of progress, from 4 to 30 per second. At
                // 0 it is 4, at 0.5 it is 4 + 26 × 0.25 = 10.5, and near 1 it approaches 30, so
                // the part starts slowly and snaps open.
                m_hingeLerp += Time.deltaTime * Mathf.Lerp(4f, 30f, m_hingeLerp * m_hingeLerp);

                if (m_hingeLerp >= 1f)
                {
                    m_hingeState = FistVR.Flaregun.HingeState.Open;
                    m_hingeLerp = 1f;
                    // The magazine is ejected once, on arrival at Open, not during travel.
                    if (EjectMagOnOpen)
                    {
                        Gun.EjectMag(false);

                        // Clearing EjectMagOnOpen means only the first opening ejects, for the
                        // rest of this component's life.
                        if (UseHeatsinkLogicMode) //If you don't know what this does it's for the thing called "Heatsink Mode"
                        {
                            EjectMagOnOpen = false;
                        }
                    }
                }

                // The angle is also written on the arrival frame, after clamping, so the hinge
                // ends at exactly RotationOpen.
                SetAnimatedComponent(Hinge, Mathf.Lerp(0f, RotationOpen, m_hingeLerp), InterpStyle.Rotation, HingeAxis);
            }
            else if (m_hingeState == FistVR.Flaregun.HingeState.Closing)
            {
                // Mirror curve on distance from open: the rate is 3 at 1, 3 + 22 × 0.25 = 8.5 at
                // 0.5, and 25 at 0, so closing also accelerates toward the end.
                m_hingeLerp -= Time.deltaTime * Mathf.Lerp(3f, 25f, (m_hingeLerp - 1f) * (m_hingeLerp - 1f));

                if (m_hingeLerp <= 0f)
                {
                    // Clamping to 0 on arrival makes the write below put the hinge at exactly 0
                    // degrees.
                    m_hingeState = FistVR.Flaregun.HingeState.Closed;
                    m_hingeLerp = 0f;
                }

                SetAnimatedComponent(Hinge, Mathf.Lerp(0f, RotationOpen, m_hingeLerp), InterpStyle.Rotation, HingeAxis);
            }
        }

        /// <summary>
        /// Changes visibility only in the resting states. During Opening and Closing nothing
        /// changes, so objects keep the layout of the state the hinge is leaving. The
        /// activeInHierarchy checks skip SetActive when an object already shows the wanted state.
        /// </summary>
        public void UpdateGOToggle()
        {
            if (m_hingeState == Flaregun.HingeState.Open)
            {
                foreach (GameObject go in ActiveIfClosed)
                {
                    if (go.activeInHierarchy)
                    {
                        go.SetActive(false);
                    }
                }

                foreach (GameObject go in ActiveIfOpened)
                {
                    if (!go.activeInHierarchy)
                    {
                        go.SetActive(true);
                    }
                }
            }

            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                foreach (GameObject go in ActiveIfClosed)
                {
                    if (!go.activeInHierarchy)
                    {
                        go.SetActive(true);
                    }
                }

                foreach (GameObject go in ActiveIfOpened)
                {
                    if (go.activeInHierarchy)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Selects which face button toggles the hinge in streamlined mode.
        /// </summary>
        public enum StreamlinedButton
        {
            AX,
            BY,
        }

        /// <summary>
        /// Acts only on a full chamber holding a spent round while the hinge is Open and tipped, so
        /// live rounds stay in. The round is placed 0.08 behind the chamber along its forward axis
        /// and sent backward along that axis at 0.3.
        /// </summary>
        public void UpdateGravityEject()
        {
            if (Launcher != null && m_hingeState == Flaregun.HingeState.Open && Vector3.Angle(Vector3.up, Launcher.Chamber.transform.forward) < 70f && Launcher.Chamber.IsFull && Launcher.Chamber.IsSpent)
            {
                Launcher.PlayAudioEvent(FirearmAudioEventType.Eject);
                Launcher.Chamber.EjectRound(Launcher.Chamber.transform.position + Launcher.Chamber.transform.forward * -0.08f, Launcher.Chamber.transform.forward * -0.3f, Vector3.right, false);
            }
        }

        /// <summary>
        /// Used by button inputs. In Opening or Closing it does nothing, so presses during motion
        /// are dropped.
        /// </summary>
        public void ToggleLatchState()
        {
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                Unlatch();
            }
            else if (m_hingeState == Flaregun.HingeState.Open)
            {
                Latch();
            }
        }

        /// <summary>
        /// Starts opening only from Closed. In AEK-style mode the pump handle must also be fully
        /// forward; otherwise the request is dropped before any state change or sound.
        /// </summary>
        public void Unlatch()
        {
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                if (UseAEKStyleLogic) //Check has to be down this low so no issues happen with logic above
                {
                    if (Shotgun.Handle.CurPos != TubeFedShotgunHandle.BoltPos.Forward)
                    {
                        return;
                    }
                }

                // Progress restarts at 0 so Update animates from the closed angle.
                m_hingeState = Flaregun.HingeState.Opening;
                m_hingeLerp = 0f;
                SM.PlayCoreSound(FVRPooledAudioType.NPCVoice, HingeOpenSound, transform.position);
            }
        }

        /// <summary>
        /// Starts closing only from Open, beginning at progress 1 so Update animates from the open
        /// angle.
        /// </summary>
        public void Latch()
        {
            if (m_hingeState == Flaregun.HingeState.Open)
            {
                m_hingeState = Flaregun.HingeState.Closing;
                m_hingeLerp = 1f;
                SM.PlayCoreSound(FVRPooledAudioType.NPCVoice, HingeCloseSound, transform.position);
            }
        }

        /// <summary>
        /// Writes val on one axis of t. Translate keeps the other two position components, while
        /// Rotation builds fresh Euler angles, so the other two local rotation axes are always
        /// forced to 0.
        /// </summary>
        public void SetAnimatedComponent(Transform t, float val, InterpStyle interp, Axis axis)
        {

            switch (interp)
            {
                case InterpStyle.Translate:
                    var position = t.localPosition;
                    switch (axis)
                    {
                        case Axis.X:
                            position.x = val;
                            break;
                        case Axis.Y:
                            position.y = val;
                            break;
                        case Axis.Z:
                            position.z = val;
                            break;
                    }
                    t.localPosition = position;
                    break;

                case InterpStyle.Rotation:
                    var eul = Vector3.zero;
                    switch (axis)
                    {
                        case Axis.X:
                            eul.x = val;
                            break;
                        case Axis.Y:
                            eul.y = val;
                            break;
                        case Axis.Z:
                            eul.z = val;
                            break;
                    }
                    t.localEulerAngles = eul;
                    break;
            }
        }
    }



}
