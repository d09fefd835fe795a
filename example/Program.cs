/*
 * Does the host's part for SimpleHinge: builds a launcher as its prefab would, sends Start, then
 * sends Update every frame while feeding the hands' input. A flick opens the hinge, the weapon is
 * tipped up so the spent round falls out, an off-hand slap shuts it, and a touchpad press opens it
 * again. Each frame where something changes is printed.
 */
using System;
using DalteNo;
using FistVR;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            FVRViveHand offHand = new FVRViveHand();
            FVRViveHand hand = new FVRViveHand { OtherHand = offHand };
            FVRFireArmChamber chamber = new FVRFireArmChamber { IsFull = true, IsSpent = true };
            SimpleLauncher launcher = new SimpleLauncher { Chamber = chamber, m_hand = hand };
            Transform slapPoint = new Transform { position = new Vector3(0f, 0.1f, 0.2f) };

            SimpleHinge hinge = new SimpleHinge
            {
                Gun = launcher,
                Hinge = new Transform(),
                HingeAxis = FVRPhysicalObject.Axis.X,
                RotationOpen = 35f,
                DoesFlaregunGravityEject = true,
                IsSlappable = true,
                SlapPoint = slapPoint,
                ActiveIfClosed = new GameObject[0],
                ActiveIfOpened = new GameObject[0],
            };

            hinge.SendMessage("Start");
            Time.deltaTime = 1f / 90f;
            string last = null;
            for (int frame = 1; frame <= 150; frame++)
            {
                // Flick about the hinge axis on frame 10.
                hand.Input.VelAngularWorld = frame == 10 ? new Vector3(20f, 0f, 0f) : Vector3.zero;
                // Weapon tipped muzzle-up from frame 40 to 59.
                chamber.transform.localEulerAngles = frame >= 40 && frame < 60 ? new Vector3(-90f, 0f, 0f) : Vector3.zero;
                // Off hand slaps through the slap point on frame 70.
                offHand.Input.Pos = frame == 70 ? slapPoint.position : new Vector3(0.5f, 0f, 0f);
                offHand.Input.VelLinearWorld = frame == 70 ? slapPoint.forward * 2f : Vector3.zero;
                // Touchpad pressed up on frame 110.
                hand.Input.TouchpadDown = frame == 110;
                hand.Input.TouchpadAxes = new Vector2(0f, 0.8f);

                hinge.SendMessage("Update");

                string now = "state " + hinge.m_hingeState + ", hinge " + hinge.Hinge.localEulerAngles.x.ToString("0.0")
                    + " deg, chamber " + (chamber.IsFull ? (chamber.IsSpent ? "spent round" : "live round") : "empty")
                    + ", trigger " + (launcher.HasTrigger ? "on" : "off");
                if (now != last)
                {
                    Console.WriteLine("frame " + frame + ": " + now);
                    last = now;
                }
            }
        }
    }
}
