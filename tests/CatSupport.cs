/*
 * Gives cat tests a built scene holding the level's cat prefab, ball prefab and input controller,
 * with gravity turned off. Scene builds these parts, and SpawnCat places instances of the prefab
 * with a look and an AI setting. When a camera is requested, only the next cat spawned gets a
 * camera holder. The other helpers find parts by name, fake a hand grabbing a bar, and build
 * CatAction poses from the cat's hinges. Until steps frames under a game-time limit and never
 * fails on its own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The cat rig of example/Level.cs instantiated in a built scene with the level's input
/// controller and cat catalogue; gravity off so nothing falls away.</summary>
public abstract class CatTest : GameTest
{
    /// <summary>
    /// Holder is only set when a camera was requested, and stays null otherwise.
    /// </summary>
    protected GameObject CatPrefab, Holder;
    protected FlingyCatsController Controller;
    /// <summary>
    /// Set by Scene and cleared by the first spawn, so a camera is attached once.
    /// </summary>
    bool withCamera;

    protected CatTest() { Physics2D.gravity = Vector2.zero; }

    /// <summary>The prefab and controller; with a camera rig to follow the first cat spawned.</summary>
    protected void Scene(bool camera = false)
    {
        // CatPrefab is assigned inside the call, so the ball prefab and the controller are both
        // built from the same cat prefab.
        EngineHost.Build(() => Controller = Level.Controller(Level.BallPrefab(CatPrefab = Level.CatPrefab()), CatPrefab));
        withCamera = camera;
    }

    protected CatControllerScript Cat(bool camera = false)
    {
        Scene(camera);
        return SpawnCat(Vector3.zero);
    }

    /// <summary>
    /// Without a look, the cat gets Level.Tabby(); without an AI setting, it is driven as Player1.
    /// </summary>
    protected CatControllerScript SpawnCat(Vector3 at, CatObject look = null, PlayerControllerScript.AICats ai = PlayerControllerScript.AICats.Player1)
    {
        GameObject cat = null;
        EngineHost.Build(() =>
        {
            cat = Object.Instantiate(CatPrefab, at, Quaternion.identity);
            cat.GetComponent<CatControllerScript>().catObject = look ?? Level.Tabby();
            cat.GetComponent<PlayerControllerScript>().AICat = ai;
            if (withCamera)
            {
                Holder = Level.CameraHolder(GameManager.getDescendant(cat, "Cat_body"));
                withCamera = false;
            }
        });
        // The frame after building lets the new cat run one update before it is returned.
        EngineHost.Frame();
        return cat.GetComponent<CatControllerScript>();
    }

    protected static GameObject Make(string name, params System.Type[] components)
    {
        GameObject go = new GameObject(name);
        System.Array.ForEach(components, type => go.AddComponent(type));
        return go;
    }

    /// <summary>
    /// Looks the part up by name among the cat's descendants.
    /// </summary>
    protected static GameObject Part(CatControllerScript cat, string name) { return GameManager.getDescendant(cat.gameObject, name); }

    protected static Collider2D ColliderOf(GameObject go) { return go.GetComponent<Collider2D>(); }

    protected static Rigidbody2D Body(CatControllerScript cat) { return Part(cat, "Cat_body").GetComponent<Rigidbody2D>(); }

    /// <summary>A free handlebar hanging from a root (a plain frame unless given).</summary>
    protected static HandleBarCollision Bar(GameObject root = null)
    {
        GameObject bar = null;
        EngineHost.Build(() =>
        {
            bar = Level.Handlebar();
            // Without a root, each call makes a new "Frame" object as the parent.
            bar.transform.parent = (root ?? new GameObject("Frame")).transform;
            bar.transform.position = new Vector3(0.4f, 0.4f);
            // The bar is made static so that it holds still, and its Anchor is the bar itself.
            bar.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            bar.GetComponent<HandleBarCollision>().Anchor = bar;
        });
        return bar.GetComponent<HandleBarCollision>();
    }

    /// <summary>The bar touches the cat's hand, as the physics engine reports an overlap.</summary>
    protected static void Grab(CatControllerScript cat, HandleBarCollision bar)
    {
        // Only the left hand is touched; the second grip comes from RaiseFrontArm.
        EngineHost.Touch(ColliderOf(bar.gameObject), ColliderOf(cat.leftHand));
        EngineHost.Frame();
    }

    /// <summary>The second hand grips once the swing has brought the front arm up to its limit.</summary>
    protected static void RaiseFrontArm(CatControllerScript cat)
    {
        // Sets the front arm to -160 degrees, then runs 60 frames for the grip to follow.
        Part(cat, "Cat_arm_front").transform.rotation = Quaternion.Euler(0, 0, -160);
        EngineHost.Frames(60);
    }

    protected static HingeJoint2D Hinge(CatControllerScript cat, string on, string to)
    {
        Rigidbody2D target = Part(cat, to).GetComponent<Rigidbody2D>();
        // Array.Find returns null when no hinge on the first part connects to the second part's
        // body.
        return System.Array.Find(Part(cat, on).GetComponents<HingeJoint2D>(), j => j.connectedBody == target);
    }

    /// <summary>A factory action on the cat's neck, shoulders, elbows, hips, knees and tail.</summary>
    protected static CatAction Pose(CatAction.CatActions action, CatControllerScript cat)
    {
        // n is the body–head hinge; ls and le are the body–arm and arm–left-forearm hinges; rs and
        // re the same for the front arm; lh, lk, rh and rk link the body to the legs and the legs
        // to the feet.
        HingeJoint2D n = Hinge(cat, "Cat_body", "Cat_head"), ls = Hinge(cat, "Cat_body", "Cat_arm"), le = Hinge(cat, "Cat_arm", "Cat_forearm_left"),
            rs = Hinge(cat, "Cat_body", "Cat_arm_front"), re = Hinge(cat, "Cat_arm_front", "Cat_forearm_right"),
            lh = Hinge(cat, "Cat_body", "Cat_leg left"), lk = Hinge(cat, "Cat_leg left", "Cat_foot left"),
            rh = Hinge(cat, "Cat_body", "Cat_leg right"), rk = Hinge(cat, "Cat_leg right", "Cat_foot right");
        List<HingeJoint2D> t = new List<HingeJoint2D> { Hinge(cat, "Cat_body", "Cat_tail_long"), Hinge(cat, "Cat_tail_long", "Cat_tail_short"), Hinge(cat, "Cat_tail_short", "Cat_tail_end") };
        // Each case passes the argument list its factory method takes. DeathMangle and the default
        // Throw take no trailing number.
        switch (action)
        {
            case CatAction.CatActions.Flail: return CatActionFactory.GetFlail(n, ls, le, rs, re, lh, lk, rh, rk, t, 1);
            case CatAction.CatActions.StartFlip: return CatActionFactory.GetStartFrontFlip(n, ls, le, rs, re, lh, lk, rh, rk);
            case CatAction.CatActions.Ball: return CatActionFactory.GetBall(n, ls, le, rs, re, lh, lk, rh, rk, t, 1);
            case CatAction.CatActions.ArmScratch: return CatActionFactory.GetScratchEar(n, ls, le, rs, re, lh, lk, rh, rk, t, 3);
            case CatAction.CatActions.Pullup: return CatActionFactory.GetPullup(n, ls, le, rs, re, lh, lk, rh, rk, t, 200);
            case CatAction.CatActions.StretchOut: return CatActionFactory.GetStretchedOut(n, ls, le, rs, re, lh, lk, rh, rk, t, 1);
            case CatAction.CatActions.Ragdoll: return CatActionFactory.GetRagdoll(n, ls, le, rs, re, lh, lk, rh, rk, t, 1);
            case CatAction.CatActions.DeathMangle: return CatActionFactory.GetDeathMangle(n, ls, le, rs, re, lh, lk, rh, rk, t);
            case CatAction.CatActions.Celebrate: return CatActionFactory.GetCelebration(n, ls, le, rs, re, lh, lk, rh, rk, t, 3);
            default: return CatActionFactory.GetThrow(n, ls, le, rs, re, lh, lk, rh, rk, t);
        }
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
    protected static void Until(System.Func<bool> condition, float seconds)
    {
        // The deadline is fixed once, at the start. The condition is checked before each frame, so
        // no frame runs if it already holds. Hitting the deadline returns silently, and callers
        // must assert the condition themselves.
        for (float end = Time.time + seconds; !condition() && Time.time < end;)
        {
            EngineHost.Frame();
        }
    }
}
