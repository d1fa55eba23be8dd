/*
 * Steps its motions in list order, running only the first unfinished one per Run, and counts a
 * loop when the last has ended. After NumLoops loops it stops; otherwise it resets the motions and
 * starts the next cycle within the same call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs its motions one after another and repeats them NumLoops times once all have ended.
/// </summary>
public class CatMovement
{
    public CatMovement(List<CatMotion> motions, int numLoops)
    {
        CatMotions = motions;
        NumLoops = numLoops;
    }

    public List<CatMotion> CatMotions { get; private set; }
    public int NumLoops { get; private set; }
    public bool HasEnded { get; private set; }
    private int _loopCount;

    public void Run()
    {
        // With no motions it returns at once and HasEnded stays false, so an action holding it
        // never ends.
        if (HasEnded || CatMotions.Count == 0) return;

        bool endMotionNotReached = false;
        foreach (CatMotion motion in CatMotions)
        {
            if (!motion.HasEnded)
            {
                motion.Run();
                endMotionNotReached = true;
                // A motion that ends during this step hands over to the next one on the following
                // Run.
                break;
            }
        }

        if (!endMotionNotReached)
        {
            _loopCount++;

            // A NumLoops of zero or less never equals the count, so the movement keeps repeating.
            if (_loopCount == NumLoops)
            {
                HasEnded = true;
                return;
            }

            ResetMotions();
            Run(); // starts next cycle
        }
    }

    public void Reset()
    {
        _loopCount = 0;
        HasEnded = false;
        ResetMotions();
    }

    private void ResetMotions()
    {
        foreach (CatMotion motion in CatMotions)
        {
            motion.Reset();
        }
    }
}
