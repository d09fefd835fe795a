/*
 * Exercises SimpleHinge with xUnit the way the host would. Each test builds a hinge with
 * prefab-style fields, sends Start, then sends Update frame by frame at 1/90 s while setting the
 * held hand's input, and asserts on m_hingeState, the hinge transform and the weapon's fields.
 * Console output is captured so Sounds can count the sound lines printed by SM.PlayCoreSound and
 * FVRFireArm.PlayAudioEvent. Input set through Once lasts one frame. Open, Close and Cycle rely on
 * 60 frames, two thirds of a second, being enough for a move to finish.
 */
using System;
using System.IO;
using FistVR;
using UnityEngine;
using Xunit;
using State = FistVR.Flaregun.HingeState;

namespace DalteNo.Tests
{
    /// <summary>
    /// Each test joins SimpleHinge as the host does: fields set as a prefab would, Start sent once,
    /// then Update every frame at 1/90 s with the hand's input of that frame.
    /// </summary>
    public class SimpleHingeTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the real console back after the constructor redirects it.
        /// </summary>
        private readonly TextWriter stdout = Console.Out;
        /// <summary>
        /// Collects every line printed during the test. PlayCoreSound writes its pooled type, such
        /// as NPCVoice, and PlayAudioEvent writes its event, such as Eject, which is what Sounds
        /// searches for.
        /// </summary>
        private readonly StringWriter console = new StringWriter();
        /// <summary>
        /// The one hand every Held weapon gets. Its OtherHand is the off hand whose position and
        /// velocity the slap test sets.
        /// </summary>
        private readonly FVRViveHand hand = new FVRViveHand { OtherHand = new FVRViveHand() };

        public SimpleHingeTests()
        {
            // xUnit builds a fresh instance for each test, so each test starts with an empty
            // capture and its own hand.
            Console.SetOut(console);
        }

        public void Dispose()
        {
            // xUnit calls this after each test because the class is IDisposable.
            Console.SetOut(stdout);
        }

        private T Held<T>(T weapon) where T : FVRPhysicalObject
        {
            // A set m_hand makes IsHeld true. Weapons built without this call are driven only by
            // direct calls to Unlatch, Latch and ToggleLatchState.
            weapon.m_hand = hand;
            return weapon;
        }

        private static SimpleHinge Build(FVRFireArm gun, Action<SimpleHinge> prefab = null)
        {
            SimpleHinge h = new SimpleHinge { Gun = gun, Hinge = new Transform(), ActiveIfClosed = new GameObject[0], ActiveIfOpened = new GameObject[0] };
            // The prefab callback runs before Start, so Start sees the values it sets, as it would
            // in the game.
            prefab?.Invoke(h);
            h.SendMessage("Start");
            return h;
        }

        private static void Frames(SimpleHinge h, int count = 1)
        {
            // Time.deltaTime is static and shared by all tests, so it is set again on every call
            // rather than once.
            Time.deltaTime = 1f / 90f;
            for (int i = 0; i < count; i++)
            {
                h.SendMessage("Update");
            }
        }

        private static void Open(SimpleHinge h)
        {
            h.Unlatch();
            // Sixty frames at 1/90 s give the hinge 0.67 s to finish opening.
            Frames(h, 60);
        }

        private static void Close(SimpleHinge h)
        {
            h.Latch();
            Frames(h, 60);
        }

        /// <summary>
        /// Sets the hand's input for one frame, then lets it go.
        /// </summary>
        private void Once(SimpleHinge h, Action<HandInput> input)
        {
            input(hand.Input);
            Frames(h);
            // A fresh HandInput clears every flag and vector, so a press or flick reaches exactly
            // one Update, as ButtonDown and TouchpadDown behave in the game.
            hand.Input = new HandInput();
        }

        private void Flick(SimpleHinge h, float x)
        {
            // Spins the hand about world X. With the component unrotated, that is also its local
            // X.
            Once(h, i => i.VelAngularWorld = new Vector3(x, 0f, 0f));
        }

        /// <summary>
        /// Runs a closed hinge through Opening, Open and Closing back to Closed, checking the
        /// weapon after a frame in each state.
        /// </summary>
        private static void Cycle(SimpleHinge h, Action<State> check)
        {
            // Checks come after one frame in each moving state, before the move can finish, and
            // after 60 frames in each resting state.
            Frames(h);
            check(State.Closed);
            h.Unlatch();
            Frames(h);
            check(State.Opening);
            Frames(h, 60);
            check(State.Open);
            h.Latch();
            Frames(h);
            check(State.Closing);
            Frames(h, 60);
            check(State.Closed);
        }

        private int Sounds(string kind = "NPCVoice")
        {
            // Splitting gives one more piece than there are matches. For example, two NPCVoice
            // lines split into 3 pieces, which counts as 2.
            return console.ToString().Split(kind).Length - 1;
        }

        [Fact]
        public void FlickOpensAndShutsAlongHingeAxis()
        {
            SimpleHinge h = Build(Held(new FVRFireArm()), x => x.HingeAxis = FVRPhysicalObject.Axis.Y);
            Once(h, i => i.VelAngularWorld = new Vector3(0f, 20f, 0f));
            Assert.Equal(State.Opening, h.m_hingeState);
            Assert.Equal(1, Sounds());
            // Each frame of Opening must raise the Y angle. The loop ends on the first frame the
            // state changes.
            for (float last = 0f; h.m_hingeState == State.Opening; Frames(h))
            {
                Assert.True(h.Hinge.localEulerAngles.y > last);
                last = h.Hinge.localEulerAngles.y;
            }
            Assert.Equal(State.Open, h.m_hingeState);
            // Build sets no RotationOpen, so this expects the hinge's own default open angle of
            // 35.
            Assert.Equal(35f, h.Hinge.localEulerAngles.y);

            Once(h, i => i.VelAngularWorld = new Vector3(0f, -20f, 0f));
            Assert.Equal(State.Closing, h.m_hingeState);
            // The closing flick adds one sound to the one from opening.
            Assert.Equal(2, Sounds());
            for (float last = 35f; h.m_hingeState == State.Closing; Frames(h))
            {
                Assert.True(h.Hinge.localEulerAngles.y < last);
                last = h.Hinge.localEulerAngles.y;
            }
            Assert.Equal(State.Closed, h.m_hingeState);
            Assert.Equal(0f, h.Hinge.localEulerAngles.y);
        }

        [Fact]
        public void FlickRules()
        {
            SimpleHinge h = Build(Held(new FVRFireArm()));
            // The tests expect 15 deg/s to be too slow to count as a flick, while 20 counts.
            Flick(h, 15f);
            Assert.Equal(State.Closed, h.m_hingeState);

            // A closing flick while opening is dropped.
            Flick(h, 20f);
            // This flick arrives during Opening, one frame after the opening flick.
            Flick(h, -20f);
            Assert.Equal(State.Opening, h.m_hingeState);

            // With IsNegative set, the signs swap: -20 opens and +20 closes.
            h = Build(Held(new FVRFireArm()), x => x.IsNegative = true);
            Flick(h, -15f);
            Assert.Equal(State.Closed, h.m_hingeState);
            Flick(h, -20f);
            Assert.Equal(State.Opening, h.m_hingeState);
            Frames(h, 60);
            Flick(h, 20f);
            Assert.Equal(State.Closing, h.m_hingeState);

            h = Build(Held(new FVRFireArm()), x => x.CanFlick = false);
            Flick(h, 20f);
            Assert.Equal(State.Closed, h.m_hingeState);

            foreach (float sign in new[] { 1f, -1f })
            {
                // OnlyFlicksOpen is checked for both signs. The opening flick works, but the
                // closing flick must leave the hinge Open.
                h = Build(Held(new FVRFireArm()), x => { x.OnlyFlicksOpen = true; x.IsNegative = sign < 0f; });
                Flick(h, 20f * sign);
                Frames(h, 60);
                Flick(h, -20f * sign);
                Assert.Equal(State.Open, h.m_hingeState);
            }
        }

        [Fact]
        public void FlickCountsOnTheComponentsLocalAxis()
        {
            SimpleHinge h = Build(Held(new FVRFireArm()), x => x.HingeAxis = FVRPhysicalObject.Axis.Z);
            // Turned 90° about Y, InverseTransformDirection maps world (0, 0, 20) to local (-20,
            // 0, 0), which lies off the Z hinge axis. World (20, 0, 0) maps to local (0, 0, 20),
            // which lies on it and opens the hinge.
            h.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            Once(h, i => i.VelAngularWorld = new Vector3(0f, 0f, 20f));
            Assert.Equal(State.Closed, h.m_hingeState);
            Flick(h, 20f);
            Assert.Equal(State.Opening, h.m_hingeState);
        }

        [Fact]
        public void FaceButtonTogglesInStreamlinedMode()
        {
            // Set on the shared hand before Build, so the hinge sees streamlined mode from its
            // first frame.
            hand.IsInStreamlinedMode = true;
            SimpleHinge h = Build(Held(new FVRFireArm()), x => x.ButtonStreamlined = SimpleHinge.StreamlinedButton.BY);
            // AX is not the chosen button, so it must do nothing.
            Once(h, i => i.AXButtonDown = true);
            Assert.Equal(State.Closed, h.m_hingeState);
            Once(h, i => i.BYButtonDown = true);
            Assert.Equal(State.Opening, h.m_hingeState);
            Frames(h, 60);
            Once(h, i => i.BYButtonDown = true);
            Assert.Equal(State.Closing, h.m_hingeState);

            // With HasInput off, a face button press must leave the hinge closed.
            h = Build(Held(new FVRFireArm()), x => x.HasInput = false);
            Once(h, i => i.AXButtonDown = true);
            Assert.Equal(State.Closed, h.m_hingeState);
        }

        [Theory]
        [InlineData("up", 0.5f, 0.6f)]
        [InlineData("down", 0f, -0.5f)]
        [InlineData("left", -0.5f, 0f)]
        [InlineData("right", 0.5f, 0f)]
        public void TouchpadTogglesInItsDirection(string button, float x, float y)
        {
            // Each direction's press is off-axis. For example, (0.5, 0.6) lies 39.8° from up and
            // 0.78 from the centre, and the test expects it to count as up.
            SimpleHinge h = Build(Held(new FVRFireArm()), s => s.ButtonClassic = button);
            Once(h, i => { i.TouchpadDown = true; i.TouchpadAxes = new Vector2(x, y); });
            Assert.Equal(State.Opening, h.m_hingeState);
            Frames(h, 60);
            Once(h, i => { i.TouchpadDown = true; i.TouchpadAxes = new Vector2(x, y); });
            Assert.Equal(State.Closing, h.m_hingeState);
        }

        [Theory]
        [InlineData("up", 0f, 0.15f)]
        [InlineData("up", 0.6f, 0.5f)]
        [InlineData("forward", 0f, 1f)]
        public void TouchpadIgnoresDeadZoneOtherSectorsAndUnknownDirections(string button, float x, float y)
        {
            // (0, 0.15) lies only 0.15 from the centre. (0.6, 0.5) lies 50.2° from up. "forward"
            // is not one of the four direction names.
            SimpleHinge h = Build(Held(new FVRFireArm()), s => s.ButtonClassic = button);
            Once(h, i => { i.TouchpadDown = true; i.TouchpadAxes = new Vector2(x, y); });
            Assert.Equal(State.Closed, h.m_hingeState);
        }

        [Theory]
        [InlineData(0f, 0f, 2f, State.Closing)]
        [InlineData(0.2f, 0f, 2f, State.Open)]
        [InlineData(0f, 0f, -2f, State.Open)]
        [InlineData(0f, 0f, 1f, State.Open)]
        public void SlapShutsOnlyCloseAlongAndFast(float offset, float sideways, float speed, State expected)
        {
            // With no rotation, this transform's forward is (0, 0, 1). A speed of +2 along Z is
            // therefore a slap through the point.
            Transform slapPoint = new Transform { position = new Vector3(0f, 0.1f, 0.2f) };
            SimpleHinge h = Build(Held(new FVRFireArm()), x => { x.IsSlappable = true; x.SlapPoint = slapPoint; });
            Open(h);
            // An offset of 0.2 on X, a slap backwards, or a speed of only 1 is each expected to
            // leave the hinge Open.
            hand.OtherHand.Input.Pos = slapPoint.position + new Vector3(offset, 0f, 0f);
            hand.OtherHand.Input.VelLinearWorld = new Vector3(sideways, 0f, speed);
            Frames(h);
            Assert.Equal(expected, h.m_hingeState);
        }

        [Fact]
        public void CallsActOnlyFromRestingStates()
        {
            SimpleHinge h = Build(Held(new FVRFireArm()));
            // Latch on a closed hinge must change nothing.
            h.Latch();
            Assert.Equal(State.Closed, h.m_hingeState);
            h.ToggleLatchState();
            Frames(h);
            // During Opening, all three calls are expected to be ignored, and only one sound
            // plays.
            h.Unlatch();
            h.Latch();
            h.ToggleLatchState();
            Assert.Equal(State.Opening, h.m_hingeState);
            Assert.Equal(1, Sounds());
            Frames(h, 60);
            h.Unlatch();
            Assert.Equal(State.Open, h.m_hingeState);
            h.ToggleLatchState();
            Frames(h);
            h.Latch();
            // The same holds during Closing, so the only second sound comes from the toggle.
            h.Unlatch();
            h.ToggleLatchState();
            Assert.Equal(State.Closing, h.m_hingeState);
            Assert.Equal(2, Sounds());
        }

        [Fact]
        public void SetAnimatedComponentWritesOneAxis()
        {
            SimpleHinge h = Build(null);
            Transform t = new Transform { localPosition = new Vector3(1f, 2f, 3f), localEulerAngles = new Vector3(10f, 20f, 30f) };
            // The translate write changes only Y, giving (1, 5, 3). The rotation write replaces
            // the whole Euler set, giving (0, 0, 40) with X and Y zeroed.
            h.SetAnimatedComponent(t, 5f, FVRPhysicalObject.InterpStyle.Translate, FVRPhysicalObject.Axis.Y);
            h.SetAnimatedComponent(t, 40f, FVRPhysicalObject.InterpStyle.Rotation, FVRPhysicalObject.Axis.Z);
            Assert.Equal(new Vector3(1f, 5f, 3f), t.localPosition);
            Assert.Equal(new Vector3(0f, 0f, 40f), t.localEulerAngles);
        }

        [Fact]
        public void MeleeHandDrivesTheHinge()
        {
            // Gun is null, so hand input reaches the hinge only through the held melee weapon.
            SimpleHinge h = Build(null, x => { x.Melee = Held(new FVRMeleeWeapon()); x.IsSlappable = true; x.SlapPoint = new Transform(); });
            Flick(h, 20f);
            Assert.Equal(State.Opening, h.m_hingeState);
            Frames(h, 60);
            Once(h, i => { i.TouchpadDown = true; i.TouchpadAxes = new Vector2(0f, 1f); });
            Assert.Equal(State.Closing, h.m_hingeState);
        }

        [Fact]
        public void ObjectsFollowTheRestingState()
        {
            GameObject closed = new GameObject();
            GameObject opened = new GameObject();
            SimpleHinge h = Build(null, x => { x.ActiveIfClosed = new[] { closed }; x.ActiveIfOpened = new[] { opened }; });
            Cycle(h, s =>
            {
                // Objects switch on arrival, not on departure: the closed layout holds through
                // Opening and the opened layout holds through Closing.
                bool closedLayout = s == State.Closed || s == State.Opening;
                Assert.Equal(closedLayout, closed.activeInHierarchy);
                Assert.Equal(!closedLayout, opened.activeInHierarchy);
            });
        }

        [Fact]
        public void ParticlesPlayOnlyWhileOpen()
        {
            // Starts playing, so the Closed check proves the hinge stops it.
            ParticleSystem particles = new ParticleSystem { isPlaying = true };
            Cycle(Build(null, x => x.PSysPlayWhenOpen = particles), s => Assert.Equal(s == State.Open, particles.isPlaying));
        }

        [Fact]
        public void LauncherFiresOnlyWhenClosed()
        {
            SimpleLauncher launcher = new SimpleLauncher { Chamber = new FVRFireArmChamber() };
            // The trigger is expected only while fully closed, and off in both moving states.
            Cycle(Build(launcher), s => Assert.Equal(s == State.Closed, launcher.HasTrigger));
        }

        [Fact]
        public void LauncherChamberLockedWhenClosed()
        {
            SimpleLauncher launcher = new SimpleLauncher { Chamber = new FVRFireArmChamber() };
            SimpleHinge h = Build(launcher, x => x.MakeChamberInaccessableWhenClosed = true);
            // The chamber is locked only while Closed, so it is reachable even in mid-move.
            Cycle(h, s => Assert.Equal(s != State.Closed, launcher.Chamber.IsAccessible));
        }

        [Theory]
        [InlineData(-25f, true, false)]
        [InlineData(-25f, false, true)]
        [InlineData(-15f, true, true)]
        public void GravityEjectsOnlyASpentRoundTippedUp(float tilt, bool spent, bool stays)
        {
            FVRFireArmChamber chamber = new FVRFireArmChamber { IsFull = true, IsSpent = spent };
            // An X angle of -25 tips the chamber's forward 25° above level. An angle of -15 tips
            // it only 15°, which the tests expect to be too little.
            chamber.transform.localEulerAngles = new Vector3(tilt, 0f, 0f);
            SimpleHinge h = Build(new SimpleLauncher { Chamber = chamber }, x => x.DoesFlaregunGravityEject = true);
            // The frame while closed must not eject, even when tipped.
            Frames(h);
            Assert.True(chamber.IsFull);
            Open(h);
            Assert.Equal(stays, chamber.IsFull);
            Assert.Equal(stays ? 0 : 1, Sounds("Eject"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MagazineEjectsOnArrivalAtOpen(bool heatsink)
        {
            FVRFireArm gun = new FVRFireArm();
            SimpleHinge h = Build(gun, x => { x.EjectMagOnOpen = true; x.UseHeatsinkLogicMode = heatsink; });
            for (int opening = 1; opening <= 2; opening++)
            {
                // Each opening gets a fresh magazine. In heatsink mode, the second opening is
                // expected to keep its magazine.
                FVRFireArmMagazine magazine = gun.Magazine = new FVRFireArmMagazine();
                h.Unlatch();
                // The magazine must stay for every frame of Opening and leave only once Open is
                // reached.
                while (h.m_hingeState == State.Opening)
                {
                    Assert.Same(magazine, gun.Magazine);
                    Frames(h);
                }
                Assert.Same(heatsink && opening == 2 ? magazine : null, gun.Magazine);
                Close(h);
            }
        }

        [Fact]
        public void GravityMagazineEjectOncePerOpening()
        {
            OpenBoltReceiver gun = new OpenBoltReceiver { Chamber = new FVRFireArmChamber(), Magazine = new FVRFireArmMagazine() };
            SimpleHinge h = Build(gun, x => x.DoesFlaregunGravityMagEject = true);
            gun.Chamber.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            // Tipped while closed, nothing is ejected.
            Frames(h);
            gun.Chamber.transform.localEulerAngles = Vector3.zero;
            Open(h);
            Assert.NotNull(gun.Magazine);
            gun.Chamber.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            // Tipped while open, the magazine drops.
            Frames(h);
            Assert.Null(gun.Magazine);
            gun.Magazine = new FVRFireArmMagazine();
            // A new magazine inserted while the chamber is still tipped must stay, so the drop
            // happens once per opening.
            Frames(h);
            Assert.NotNull(gun.Magazine);
            Close(h);
            // The chamber is still tipped, so reopening drops the magazine again.
            Open(h);
            Assert.Null(gun.Magazine);
        }

        [Fact]
        public void MagazineKeptWhileOpen()
        {
            FVRFireArm gun = new FVRFireArm { Magazine = new FVRFireArmMagazine() };
            SimpleHinge h = Build(gun, x => x.PreventMagFromFeedingWhenOpen = true);
            // The magazine is expected to be unextractable only while the hinge is fully Open.
            Cycle(h, s => Assert.Equal(s != State.Open, gun.Magazine.IsExtractable));
        }

        [Fact]
        public void MagazineReleaseOnlyWhenOpen()
        {
            // Held, so the hinge may act on this receiver's magazine release.
            OpenBoltReceiver gun = Held(new OpenBoltReceiver());
            SimpleHinge h = Build(gun, x => x.HasMagEjectInputWhenOpened = true);
            Cycle(h, s => Assert.Equal(s == State.Open, gun.HasMagReleaseButton));
        }

        [Fact]
        public void AEKPumpFrozenWhileOpenAndMustBeForwardToOpen()
        {
            // With the pump at Rear, Unlatch must neither move the hinge nor play a sound.
            TubeFedShotgunHandle handle = new TubeFedShotgunHandle { Speed_Held = 2f, CurPos = TubeFedShotgunHandle.BoltPos.Rear };
            SimpleHinge h = Build(new TubeFedShotgun { Handle = handle }, x => x.UseAEKStyleLogic = true);
            h.Unlatch();
            Assert.Equal(State.Closed, h.m_hingeState);
            Assert.Equal(0, Sounds());
            handle.CurPos = TubeFedShotgunHandle.BoltPos.Forward;
            // Speed_Held is zeroed only while Open, and the original 2 returns otherwise.
            Cycle(h, s => Assert.Equal(s == State.Open ? 0f : 2f, handle.Speed_Held));
        }

        [Fact]
        public void LeverActionSlideHeldBackWhileOpen()
        {
            // Speed_Forward of 5 is the value the slide is expected to keep while Closed and
            // Opening.
            HandgunSlide slide = new HandgunSlide { Speed_Forward = 5f };
            // IsLeverActionM1911 is the only prefab field set here.
            SimpleHinge h = Build(new Handgun { Slide = slide }, x => x.IsLeverActionM1911 = true);
            // The moving states keep the speed of the state they leave.
            Cycle(h, s => Assert.Equal(s == State.Open || s == State.Closing ? -15f : 5f, slide.m_curSlideSpeed));
        }
    }
}
