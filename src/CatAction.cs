/*
 * Groups movements into one named action and steps them all together on each Run, so movements
 * within an action play in parallel while each movement plays its own motions in order. The first
 * Run switches off every joint motor the action uses and stamps StartTime. The action ends, and
 * stamps EndTime, once every movement reports ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatAction
{
    public enum CatActions
    {
        Flail,
        StartFlip,
        Ball,
        ArmScratch,
        Pullup,
        StretchOut,
        Ragdoll,
        DeathMangle,
        Celebrate,
        Throw
    }

    public CatAction(CatActions action,List<CatMovement> catMovements)
    {
        Action = action;
        CatMovements = catMovements;
    }

    public CatActions Action { get; private set; }
    public List<CatMovement> CatMovements { get; private set; }
    public bool HasEnded { get; set; }
    public bool HasStarted { get; set; }
    public float StartTime { get; private set; }
    public float EndTime { get; private set; }

    public void Run()
    {
        // don't process a finished action
        if (HasEnded) return;

        if (!HasStarted)
        {
            // Clearing motors here stops a motor left on by an earlier action from driving these
            // joints until this action's own motions switch them back on.
            KillAllActionMotors();
            HasStarted = true;
            StartTime = Time.fixedTime;
        }

        bool movementsHaveEnded = true;

        foreach (CatMovement movement in CatMovements)
        {
            if (!movement.HasEnded)
            {
                movement.Run();
                movementsHaveEnded = false;
            }
        }

        // With an empty movement list the loop does nothing, so the action ends on its first Run.
        if (movementsHaveEnded)
        {
            HasEnded = true;
            EndTime = Time.fixedTime;
        }
    }

    private void KillAllActionMotors()
    {
        foreach(CatMovement cm in CatMovements)
        {
            foreach(CatMotion motion in cm.CatMotions)
            {
                motion.TheJoint.useMotor = false;
            }
        }
    }

    /// <summary>
    /// HasStarted stays true here, so a reset action skips the motor shutdown and keeps its old
    /// StartTime unless a caller clears HasStarted itself.
    /// </summary>
    public void Reset()
    {
        HasEnded = false;
        foreach (CatMovement movement in CatMovements)
            movement.Reset();
    }
}
