/*
 * Builds CatAction objects for a jointed cat body. Each public Get method takes the character's
 * HingeJoint2D joints and returns a CatAction tagged with a CatAction.CatActions value, holding a
 * flat list of CatMovement objects. Private helpers each build the movements for one limb, the
 * neck or the tail, and the public method appends them with AddRange, so the movement order
 * follows the call order. A CatMovement wraps a list of CatMotion steps plus a count, and a
 * CatMotion names one joint, an angle and further tuning numbers. Most angles are read from each
 * joint's limits, and every Random.Range draw happens once, when the action is built.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds no fields, so each call builds fresh lists and CatMotion objects, and returned actions
/// share nothing but the HingeJoint2D references passed in. GetRandomizedJoint is the only helper
/// that writes to a joint (breakForce and limits) while building.
/// </summary>
public static class CatActionFactory
{

    /// <summary>
    /// Wave arms and legs
    /// </summary>
    public static CatAction GetFlail(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
                                 HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, 
                                 int numLoops)
    {
        // The helpers pair opposite phases. The left arm starts up while the right arm starts
        // down, and the right leg starts up while the left leg starts down, so the limbs swing out
        // of step. Each helper adds two movements, shoulder or hip first and then elbow or knee,
        // for eight movements in all, each given numLoops.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetArmWaveStartingUp(leftShoulder, leftElbow, numLoops));
        movements.AddRange(GetArmWaveStartingDown(rightShoulder, rightElbow, numLoops));
        movements.AddRange(GetLegWaveStartingUp(rightHip, rightKnee, numLoops));
        movements.AddRange(GetLegWaveStartingDown(leftHip, leftKnee, numLoops));
        // Each call draws new random values, so two Flail actions built from the same joints
        // differ.
        return new CatAction(CatAction.CatActions.Flail, movements);
    }
    private static List<CatMovement> GetArmWaveStartingUp(HingeJoint2D shoulder, HingeJoint2D elbow, int numLoops)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // limits.max is a float, so the float overload of Random.Range is used and both ends
            // can be drawn. For a shoulder with limits.max 100 this angle falls in 80 to 100. The
            // int call Range(150, 500) gives 150 to 499. The draw is made once here, so every loop
            // of this movement reuses the same values.
            CatMotion motion = new CatMotion(shoulder, Random.Range(shoulder.limits.max - 20, shoulder.limits.max), true, Random.Range(150, 500), 200, 0.2f, 0.8f, false);
            motions.Add(motion);
            // The second step takes the shoulder 70 to 90 below its max, which is 10 to 30 when
            // max is 100, so the movement alternates between the top band and this lower band.
            motion = new CatMotion(shoulder, Random.Range(shoulder.limits.max - 90, shoulder.limits.max - 70), true, Random.Range(150, 500), 200, 0.2f, 0.8f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, numLoops);
            movements.Add(movement);
            // A fresh list is started so the elbow steps are not added to the list object already
            // handed to the shoulder's CatMovement.
            motions = new List<CatMotion>();
            // The elbow alternates between the top 20 and the bottom 20 of its own limits, with
            // the same numLoops as the shoulder.
            motion = new CatMotion(elbow, Random.Range(elbow.limits.max - 20, elbow.limits.max), true, Random.Range(150, 500), 100, 0.2f, 0.6f, false);
            motions.Add(motion);
            motion = new CatMotion(elbow, Random.Range(elbow.limits.min, elbow.limits.min + 20), true, Random.Range(150, 500), 100, 0.2f, 0.6f, false);
            motions.Add(motion);
            movement = new CatMovement(motions, numLoops);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetArmWaveStartingDown(HingeJoint2D shoulder, HingeJoint2D elbow, int numLoops)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // This mirrors GetArmWaveStartingUp: the same two shoulder bands and two elbow bands
            // appear in reverse order. An arm built here starts low, while one built there starts
            // high.
            CatMotion motion = new CatMotion(shoulder, Random.Range(shoulder.limits.max - 90, shoulder.limits.max - 70), true, Random.Range(150, 500), 200, 0.2f, 0.8f, false);
            motions.Add(motion);
            motion = new CatMotion(shoulder, Random.Range(shoulder.limits.max - 20, shoulder.limits.max), true, Random.Range(150, 500), 200, 0.2f, 0.8f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, numLoops);
            movements.Add(movement);

            motions = new List<CatMotion>();
            motion = new CatMotion(elbow, Random.Range(elbow.limits.min, elbow.limits.min + 20), true, Random.Range(150, 500), 100, 0.2f, 0.6f, false);
            motions.Add(motion);
            motion = new CatMotion(elbow, Random.Range(elbow.limits.max - 20, elbow.limits.max), true, Random.Range(150, 500), 100, 0.2f, 0.6f, false);
            motions.Add(motion);
            movement = new CatMovement(motions, numLoops);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetLegWaveStartingUp(HingeJoint2D hip, HingeJoint2D knee, int numLoops)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            //deployed and tucked in 
            List<CatMotion> motions = new List<CatMotion>();
            // Hip angles here are fixed numbers rather than limit-relative ones, and the int
            // overload gives 110 to 129, then 10 to 29.
            CatMotion motion = new CatMotion(hip, Random.Range(110, 130), true, Random.Range(150, 500), 300, 0.2f, 0.8f, false);
            motions.Add(motion);
            motion = new CatMotion(hip, Random.Range(10, 30), true, Random.Range(150, 500), 300, 0.2f, 0.8f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, numLoops);
            movements.Add(movement);

            //deployed and tucked in 
            motions = new List<CatMotion>();
            // Knee targets are likewise fixed negative angles, not read from the knee's limits.
            motion = new CatMotion(knee, Random.Range(0, -20), true, Random.Range(150, 500), 200, 0.2f, 0.6f, false);
            motions.Add(motion);
            // Random.Range(-90, -60) with ints gives -90 to -61.
            motion = new CatMotion(knee, Random.Range(-90, -60), true, Random.Range(150, 500), 200, 0.2f, 0.6f, false);
            motions.Add(motion);
            movement = new CatMovement(motions, numLoops);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetLegWaveStartingDown(HingeJoint2D hip, HingeJoint2D knee, int numLoops)
    {
        List<CatMovement> movements = new List<CatMovement>();

        {
            List<CatMotion> motions = new List<CatMotion>();
            // Same hip bands as GetLegWaveStartingUp in the opposite order, so a leg built here
            // starts in the 10 to 29 band.
            CatMotion motion = new CatMotion(hip, Random.Range(10, 30), true, Random.Range(150, 500), 300, 0.2f, 0.8f, false);
            motions.Add(motion);
            motion = new CatMotion(hip, Random.Range(110, 130), true, Random.Range(150, 500), 300, 0.2f, 0.8f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, numLoops);
            movements.Add(movement);

            motions = new List<CatMotion>();
            // The int overload gives -90 to -71 for this first knee step.
            motion = new CatMotion(knee, Random.Range(-90, -70), true, Random.Range(150, 500), 200, 0.2f, 0.6f, false);
            motions.Add(motion);
            motion = new CatMotion(knee, Random.Range(-20, -30), true, Random.Range(150, 500), 200, 0.2f, 0.6f, false);
            motions.Add(motion);
            movement = new CatMovement(motions, numLoops);
            movements.Add(movement);
        }
        return movements;
    }

    /// <summary>
    /// Arms thrown out, legs thrown out, neck down
    /// </summary>
    public static CatAction GetStartFrontFlip(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow, HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee)
    {
        // Each limb helper adds a shoulder-or-hip movement and then an elbow-or-knee movement,
        // each with count 1. GetNeckDown adds one neck movement with 0.3 as its holdTime, for nine
        // movements in total.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetArmThrownOut(leftShoulder, leftElbow));
        movements.AddRange(GetArmThrownOut(rightShoulder, rightElbow));
        movements.AddRange(GetLegThrownOut(leftHip, leftKnee));
        movements.AddRange(GetLegThrownOut(rightHip, rightKnee));
        movements.AddRange(GetNeckDown(neck, 0.3f));
        return new CatAction(CatAction.CatActions.StartFlip, movements);
    }
    private static List<CatMovement> GetArmThrownOut(HingeJoint2D shoulder, HingeJoint2D elbow)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // Drives the shoulder to its lower limit in a single-pass movement. The elbow gets its
            // own movement below, also aimed at its lower limit.
            CatMotion motion = new CatMotion(shoulder, shoulder.limits.min, true, 1000, 2000, 0, 0.3f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(elbow, elbow.limits.min, true, 1000, 1000, 0, 0.3f, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetLegThrownOut(HingeJoint2D hip, HingeJoint2D knee)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // Same shape as GetArmThrownOut, but the fifth argument is 3000 for the hip and 2000
            // for the knee, where the arm uses 2000 and 1000.
            CatMotion motion = new CatMotion(hip, hip.limits.min, true, 1000, 3000, 0, 0.3f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(knee, knee.limits.min, true, 1000, 2000, 0, 0.3f, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    /// <summary>
    /// Tightly tuck limbs against body, neck down, tail curled all the way around
    /// </summary>
    public static CatAction GetBall(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow, 
        HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float holdTime)
    {
        // holdTime flows unchanged into every helper. Each helper passes it as both float
        // arguments just before the final bool of every CatMotion, so all parts of the ball share
        // one timing. The result is ten movements: two per limb, one for the neck and one for the
        // whole tail.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetArmTuckedIn(leftShoulder, leftElbow, holdTime));
        movements.AddRange(GetArmTuckedIn(rightShoulder, rightElbow, holdTime));
        movements.AddRange(GetLegTuckedIn(leftHip, leftKnee, holdTime));
        movements.AddRange(GetLegTuckedIn(rightHip, rightKnee, holdTime));
        movements.AddRange(GetNeckDown(neck, holdTime));
        movements.AddRange(GetTailCurledUp(tailBodyToTip, holdTime));
        return new CatAction(CatAction.CatActions.Ball, movements);
    }
    private static List<CatMovement> GetArmTuckedIn(HingeJoint2D shoulder, HingeJoint2D elbow, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The shoulder stops 80 below its upper limit rather than at it, while the elbow goes
            // all the way to its upper limit.
            CatMotion motion = new CatMotion(shoulder, shoulder.limits.max - 80, true, 100, 300, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(elbow, elbow.limits.max, true, 80, 200, holdTime, holdTime, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetLegTuckedIn(HingeJoint2D hip, HingeJoint2D knee, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The leg tucks by sending the hip to its upper limit and the knee to its lower limit.
            CatMotion motion = new CatMotion(hip, hip.limits.max, true, 400, 300, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(knee, knee.limits.min, true, 400, 200, holdTime, holdTime, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetNeckDown(HingeJoint2D neck, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // Shared by the front flip, ball, ear scratch and pull-up actions. Only holdTime
            // differs between those calls, and the neck always targets its lower limit.
            CatMotion motion = new CatMotion(neck, neck.limits.min, true, 400, 100, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    private static List<CatMovement> GetTailCurledUp(List<HingeJoint2D> tailJoints, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            // Unlike the limb helpers, all tail joints go into one motion list and one
            // CatMovement, with one CatMotion per joint in body-to-tip order. An empty tail list
            // still yields a CatMovement, just one with no motions.
            List<CatMotion> motions = new List<CatMotion>();
            for (int i = 0; i < tailJoints.Count; i ++)
            {
                HingeJoint2D j = tailJoints[i];
                CatMotion motion = null;
                // Every tail segment targets its own lower limit, so the curl comes from all
                // segments sitting at their min together.
                motion = new CatMotion(j, j.limits.min, true, 400, 100, holdTime, holdTime, false);
                motions.Add(motion);
            }
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }



    /// <summary>
    /// One arm scratches the ear, moving back and forth, while the neck goes down and the other limbs are held stiff
    /// </summary>
    public static CatAction GetScratchEar(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
        HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float holdTime)
    {
        // The right arm's scratch comes from GetArmScratch. The neck and the six other limb joints
        // all get a fixed 3. GetStiffenJoint reads each joint's current angle at this moment, so
        // the stiff pose is whatever the body was doing when the action was built.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetArmScratch(rightShoulder, rightElbow));
        movements.AddRange(GetNeckDown(neck, 3));
        movements.AddRange(GetStiffenJoint(leftShoulder, 3));
        movements.AddRange(GetStiffenJoint(leftElbow, 3));
        movements.AddRange(GetStiffenJoint(leftHip, 3));
        movements.AddRange(GetStiffenJoint(leftKnee, 3));
        movements.AddRange(GetStiffenJoint(rightHip, 3));
        movements.AddRange(GetStiffenJoint(rightKnee, 3));
        return new CatAction(CatAction.CatActions.ArmScratch, movements);
    }

    /// <summary>
    /// Moves elbow repeatedly, then moves shoulder into place for a while.
    /// </summary>
    private static List<CatMovement> GetArmScratch(HingeJoint2D shoulder, HingeJoint2D elbow)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The elbow alternates between 2 and 20 above its lower limit, an 18 degree swing. Its
            // CatMovement gets 15, the only literal count other than 1 in this class.
            CatMotion motion = new CatMotion(elbow, elbow.limits.min + 2, true, 200, 500, .1f, .5f, false);
            motions.Add(motion);
            motion = new CatMotion(elbow, elbow.limits.min + 20, true, 200, 500, .1f, .5f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 15);
            movements.Add(movement);

            // The shoulder goes 10 below its upper limit, with 3 in the two positions where other
            // helpers pass holdTime, matching the 3 used for the neck and stiffened joints.
            motion = new CatMotion(shoulder, shoulder.limits.max - 10, true, 300, 500,  3, 3, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    private static List<CatMovement> GetStiffenJoint(HingeJoint2D joint, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The target is jointAngle plus 2, read when the action is built, not when it runs. A
            // joint that moves between building and playing is still aimed at its old angle. The
            // fourth argument is 10, far below the values other helpers use.
            CatMotion motion = new CatMotion(joint, joint.jointAngle + 2, true, 10, 500, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    /// <summary>
    /// Straight elbows, supporting body with arms, push up off the ground,
    /// </summary>
    public static CatAction GetPullup(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow, 
        HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float force)
    {
        List<CatMovement> movements = new List<CatMovement>();
        // The private overload takes elbow before shoulder, the reverse of the other limb helpers,
        // and these calls pass the joints in that order. The two overloads are told apart by
        // parameter count, and the caller's force becomes the fourth CatMotion argument for both
        // joints, where other helpers use a constant.
        movements.AddRange(GetPullup(leftElbow, leftShoulder, force));
        movements.AddRange(GetPullup(rightElbow, rightShoulder, force));
        movements.AddRange(GetNeckDown(neck, .5f));
        movements.AddRange(GetStiffenJoint(leftHip, .5f));
        movements.AddRange(GetStiffenJoint(leftKnee, .5f));
        movements.AddRange(GetStiffenJoint(rightHip, .5f));
        movements.AddRange(GetStiffenJoint(rightKnee, .5f));
        // Nine movements: two per arm, one for the neck, and one for each of the four leg joints
        // held at their current angles.
        return new CatAction(CatAction.CatActions.Pullup, movements);
    }

    private static List<CatMovement> GetPullup(HingeJoint2D elbow, HingeJoint2D shoulder, float force)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The elbow goes to 2 below its upper limit, then the shoulder to 3 below its lower
            // limit, each in its own single-pass movement.
            CatMotion motion = new CatMotion(elbow, elbow.limits.max - 2, true, force, 500, .3f, .8f, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(shoulder, shoulder.limits.min - 3, true, force, 500, .3f, .8f, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    /// <summary>
    /// Wave right arm and nod head, repeat
    /// </summary>
    public static CatAction GetCelebration(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
        HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The right arm is built inline here rather than through a helper, with the elbow
            // alternating between just above its min and its max.
            CatMotion motion = new CatMotion(rightElbow, rightElbow.limits.min + 2, true, 400, 200, .5f, .5f, false);
            motions.Add(motion);
            motion = new CatMotion(rightElbow, rightElbow.limits.max, true, 400, 200, .25f, .25f, false);
            motions.Add(motion);
            // The elbow steps hold .5 and then .25, .75 per cycle, so the count is how many whole
            // cycles fit in holdTime. holdTime 3 gives 4, holdTime 2 gives 2 (2.67 floored), and
            // any holdTime under .75 gives 0.
            CatMovement movement = new CatMovement(motions, Mathf.FloorToInt(holdTime / .75f));
            movements.Add(movement);

            motion = new CatMotion(rightShoulder, rightShoulder.limits.max - 60, true, 400, 300, .5f, .5f, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            motion = new CatMotion(rightShoulder, rightShoulder.limits.max - 30, true, 400, 300, .25f, .25f, false);
            motions.Add(motion);
            // The shoulder uses the same .5 and .25 steps and the same count, so it keeps pace
            // with the elbow, swinging between 60 and 30 below its upper limit.
            movement = new CatMovement(motions, Mathf.FloorToInt(holdTime / .75f));
            movements.Add(movement);

            motion = new CatMotion(neck, neck.limits.max, true, 100, 300, 2, 2, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            motion = new CatMotion(neck, neck.limits.min, true, 100, 100, 1, 1, false);
            motions.Add(motion);
            // The neck steps take 2 and 1, 3 per cycle, so holdTime is divided by 3. holdTime 7
            // gives 2 cycles, and holdTime 2 gives 0.
            movement = new CatMovement(motions, Mathf.FloorToInt(holdTime / 3));
            movements.Add(movement);
        }
        return new CatAction(CatAction.CatActions.Celebrate, movements);
    }

    /// <summary>
    /// Builds a one-shot throw with every movement at count 1. The right elbow and shoulder each go
    /// wind-up, release, back to wind-up. The left shoulder sits 30 above its lower limit, and the
    /// neck goes to its upper and then its lower limit.
    /// </summary>
    public static CatAction GetThrow(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
       HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            CatMotion motion = new CatMotion(rightElbow, rightElbow.limits.min + 2, true, 400, 200, .7f, .7f, false);
            motions.Add(motion);
            CatMotion throwMotion = new CatMotion(rightElbow, rightElbow.limits.max, true, 400, 200, 1f, 1f, false);
            motions.Add(throwMotion);
            // The same motion instance is added again, so the list runs wind-up, throw, wind-up
            // and the elbow ends where it began. Changing that object's fields would affect both
            // entries.
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(rightShoulder, rightShoulder.limits.min + 30, true, 400, 3000, .7f, .7f, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            // The shoulder releases to 3 below its upper limit from 30 above its lower limit, with
            // 3000 as the fifth argument where the elbow uses 200.
            throwMotion = new CatMotion(rightShoulder, rightShoulder.limits.max - 3, true, 400, 3000, 1f, 1f, false);
            motions.Add(throwMotion);
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(leftShoulder, leftShoulder.limits.min + 30, true, 300, 300, 4, 4, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(neck, neck.limits.max, true, 100, 300, 1, 1, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            motion = new CatMotion(neck, neck.limits.min, true, 100, 100, 1, 1, false);
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return new CatAction(CatAction.CatActions.Throw, movements);
    }

    /// <summary>
    /// Basically a victory pose; straighten legs, stretch out arms, head up, tail straight down
    /// </summary>
    public static CatAction GetStretchedOut(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
        HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float holdTime)
    {
        // Same layout as GetBall, but the targets straighten instead of tuck, and holdTime again
        // reaches every CatMotion, giving ten movements.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetArmStretchedOut(leftShoulder, leftElbow, holdTime));
        movements.AddRange(GetArmStretchedOut(rightShoulder, rightElbow, holdTime));
        movements.AddRange(GetLegStretchedOut(leftHip, leftKnee, holdTime));
        movements.AddRange(GetLegStretchedOut(rightHip, rightKnee, holdTime));
        movements.AddRange(GetNeckUp(neck, holdTime));
        movements.AddRange(GetTailStraightDown(tailBodyToTip, holdTime));
        return new CatAction(CatAction.CatActions.StretchOut, movements);
    }


    private static List<CatMovement> GetArmStretchedOut(HingeJoint2D shoulder, HingeJoint2D elbow, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The shoulder goes 10 below its upper limit, and the elbow is given 15 below its
            // lower limit, each in its own single-pass movement.
            CatMotion motion = new CatMotion(shoulder, shoulder.limits.max - 10, true, 300, 500, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(elbow, elbow.limits.min - 15, true, 200, 1000, holdTime, holdTime, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetLegStretchedOut(HingeJoint2D hip, HingeJoint2D knee, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // The hip here and the neck in GetNeckUp use the absolute angle 0 instead of a
            // limit-relative value. The knee goes to 5 below its upper limit.
            CatMotion motion = new CatMotion(hip, 0, true, 300, 500, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);

            motion = new CatMotion(knee, knee.limits.max - 5, true, 300, 500, holdTime, holdTime, false);
            motions = new List<CatMotion>();
            motions.Add(motion);
            movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetNeckUp(HingeJoint2D neck, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            CatMotion motion = new CatMotion(neck, 0, true, 300, 500, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }
    private static List<CatMovement> GetTailStraightDown(List<HingeJoint2D> tailJoints, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            for (int i = 0; i < tailJoints.Count; i++)
            {
                HingeJoint2D j = tailJoints[i];
                CatMotion motion = null;
                // Index 0, the joint nearest the body, is set to 70, and every later joint to 0. A
                // one-joint tail gets only the 70, and an empty list gives an empty motion list.
                motion = new CatMotion(j, i == 0 ? 70 : 0, true, 400, 100, holdTime, holdTime, false);
                motions.Add(motion);
            }
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }


    /// <summary>
    /// Release ALL joints of the character so they're just a floppy pile of limbs and tail.
    /// </summary>
    public static CatAction GetRagdoll(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
    HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip, float holdTime)
    {
        // One single-pass movement per joint: nine body joints plus one per tail joint, so a
        // three-joint tail gives 12 movements.
        List<CatMovement> movements = new List<CatMovement>();
        movements.AddRange(GetRagdollJoint(neck, holdTime));
        movements.AddRange(GetRagdollJoint(leftShoulder, holdTime));
        movements.AddRange(GetRagdollJoint(leftElbow, holdTime));
        movements.AddRange(GetRagdollJoint(rightShoulder, holdTime));
        movements.AddRange(GetRagdollJoint(rightElbow, holdTime));
        movements.AddRange(GetRagdollJoint(leftHip, holdTime));
        movements.AddRange(GetRagdollJoint(leftKnee, holdTime));
        movements.AddRange(GetRagdollJoint(rightHip, holdTime));
        movements.AddRange(GetRagdollJoint(rightKnee, holdTime));
        foreach(HingeJoint2D j in tailBodyToTip)
        {
            movements.AddRange(GetRagdollJoint(j, holdTime));
        }
        return new CatAction(CatAction.CatActions.Ragdoll, movements);
    }


    private static List<CatMovement> GetRagdollJoint(HingeJoint2D joint, float holdTime)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // This is the only helper that always passes false as the third argument, followed by
            // 0 and 0; the angle is simply limits.min.
            CatMotion motion = new CatMotion(joint, joint.limits.min, false, 0, 0, holdTime, holdTime, false);
            motions.Add(motion);
            CatMovement movement = new CatMovement(motions, 1);
            movements.Add(movement);
        }
        return movements;
    }

    /// <summary>
    /// Like getRagdoll, but randomly changes the joint limits and ends up with the cat moving in strange ways and contorting strangely.
    /// </summary>
    public static CatAction GetDeathMangle(HingeJoint2D neck, HingeJoint2D leftShoulder, HingeJoint2D leftElbow, HingeJoint2D rightShoulder, HingeJoint2D rightElbow,
    HingeJoint2D leftHip, HingeJoint2D leftKnee, HingeJoint2D rightHip, HingeJoint2D rightKnee, List<HingeJoint2D> tailBodyToTip)
    {
        List<CatMovement> movements = new List<CatMovement>();
        // The neck keeps its limits (changeLimits false) while every other joint gets new random
        // limits, but all of them get breakForce set. These writes land on the joints straight
        // away, including joints whose movements the removal loop below later drops, so a dropped
        // joint still keeps its altered limits and breakForce.
        movements.AddRange(GetRandomizedJoint(neck, false));
        movements.AddRange(GetRandomizedJoint(leftShoulder));
        movements.AddRange(GetRandomizedJoint(leftElbow));
        movements.AddRange(GetRandomizedJoint(rightShoulder));
        movements.AddRange(GetRandomizedJoint(rightElbow));
        movements.AddRange(GetRandomizedJoint(leftHip));
        movements.AddRange(GetRandomizedJoint(leftKnee));
        movements.AddRange(GetRandomizedJoint(rightHip));
        movements.AddRange(GetRandomizedJoint(rightKnee));
        foreach(HingeJoint2D j in tailBodyToTip)
        {
            movements.AddRange(GetRandomizedJoint(j));
        }
        // Drops between half and all-but-one of the movements at random. The int overload of
        // Random.Range excludes its max, so numToRemove is never movements.Count. For example, 9
        // body joints plus a 3-joint tail give 12 movements, numToRemove is 6 to 11, and 1 to 6
        // movements survive.
        int numToRemove = Random.Range(movements.Count / 2, movements.Count);
        for (int i = 0; i < numToRemove; i ++)
        {
            // Each removal shrinks movements, so the index range is re-read from movements.Count on
            // every pass and the same movement is never removed twice.
            movements.RemoveAt(Random.Range(0, movements.Count));
        }
        return new CatAction(CatAction.CatActions.DeathMangle, movements);
    }

    private static List<CatMovement> GetRandomizedJoint(HingeJoint2D joint, bool changeLimits = true)
    {
        List<CatMovement> movements = new List<CatMovement>();
        {
            List<CatMotion> motions = new List<CatMotion>();
            // breakForce is written to the joint itself during building, before any movement runs.
            joint.breakForce = 1000;
            // The angle is drawn from -360 to 360 before the limits below are changed, so it does
            // not depend on them. Random.Range(0, 5) == 0 is true for one of the five values 0 to
            // 4. The next two floats range from -100 to 100 and can be negative.
            CatMotion motion = new CatMotion(joint, Random.Range(-360f, 360f), Random.Range(0, 5) == 0, Random.Range(-100f, 100f), Random.Range(-100f, 100f), .1f, 5, false);
            if (changeLimits)
            {
                // A new JointAngleLimits2D struct is filled and assigned back, because limits is a
                // struct property and its fields cannot be set in place through joint.limits.
                JointAngleLimits2D limits = new JointAngleLimits2D();
                limits.min = Random.Range(-360f, 0f);
                // Drawing max from [limits.min, 360] keeps min <= max. For example, min -200 gives a
                // max between -200 and 360.
                limits.max = Random.Range(limits.min, 360f);
                joint.limits = limits;
            }
            motions.Add(motion);
            // The int overload gives a count from 1 to 14.
            CatMovement movement = new CatMovement(motions, Random.Range(1, 15));
            movements.Add(movement);
        }
        return movements;
    }
}
