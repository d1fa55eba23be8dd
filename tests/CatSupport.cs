using System.Collections.Generic;
using UnityEngine;

/// <summary>The cat rig of example/Level.cs instantiated in a built scene, with the level's input
/// controller and cat catalogue, gravity off so nothing falls away.</summary>
public abstract class CatTest : GameTest
{
    protected GameObject CatPrefab;
    protected FlingyCatsController Controller;
    protected GameObject Holder;

    protected CatTest() { Physics2D.gravity = Vector2.zero; }

    /// <summary>The prefab and controller; the camera rig when it is to follow the first cat.</summary>
    protected void Scene(bool camera = false)
    {
        EngineHost.Build(() =>
        {
            CatPrefab = Level.CatPrefab();
            Controller = Level.Controller(Level.BallPrefab(CatPrefab), CatPrefab);
        });
        withCamera = camera;
    }

    bool withCamera;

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
        EngineHost.Frame();
        return cat.GetComponent<CatControllerScript>();
    }

    protected static GameObject Make(string name, params System.Type[] components)
    {
        GameObject go = new GameObject(name);
        foreach (System.Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    protected static GameObject Part(CatControllerScript cat, string name) { return GameManager.getDescendant(cat.gameObject, name); }

    protected static Collider2D ColliderOf(GameObject go) { return go.GetComponent<Collider2D>(); }

    protected static Rigidbody2D Body(CatControllerScript cat) { return Part(cat, "Cat_body").GetComponent<Rigidbody2D>(); }

    /// <summary>A free handlebar under a fixed frame (the root it hangs from).</summary>
    protected static HandleBarCollision Bar(Vector3 at, GameObject root = null)
    {
        GameObject bar = null;
        EngineHost.Build(() =>
        {
            root = root ?? new GameObject("Frame");
            bar = Level.Handlebar();
            bar.transform.parent = root.transform;
            bar.transform.position = at;
            bar.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            bar.GetComponent<HandleBarCollision>().Anchor = bar;
        });
        return bar.GetComponent<HandleBarCollision>();
    }

    /// <summary>The bar touches the cat's hand, as the physics engine reports an overlap.</summary>
    protected static void Grab(CatControllerScript cat, HandleBarCollision bar)
    {
        EngineHost.Touch(ColliderOf(bar.gameObject), ColliderOf(cat.leftHand));
        EngineHost.Frame();
    }

    /// <summary>The second hand grips once the swing has brought the front arm up to its limit.</summary>
    protected static void RaiseFrontArm(CatControllerScript cat)
    {
        Part(cat, "Cat_arm_front").transform.rotation = Quaternion.Euler(0, 0, -160);
        EngineHost.Frames(60);
    }

    protected static HingeJoint2D Hinge(CatControllerScript cat, string on, string to)
    {
        Rigidbody2D target = Part(cat, to).GetComponent<Rigidbody2D>();
        return System.Array.Find(Part(cat, on).GetComponents<HingeJoint2D>(), j => j.connectedBody == target);
    }

    /// <summary>Neck, left shoulder and elbow, right shoulder and elbow, left hip and knee, right hip and knee.</summary>
    protected static HingeJoint2D[] Joints(CatControllerScript cat)
    {
        return new[]
        {
            Hinge(cat, "Cat_body", "Cat_head"), Hinge(cat, "Cat_body", "Cat_arm"), Hinge(cat, "Cat_arm", "Cat_forearm_left"),
            Hinge(cat, "Cat_body", "Cat_arm_front"), Hinge(cat, "Cat_arm_front", "Cat_forearm_right"),
            Hinge(cat, "Cat_body", "Cat_leg left"), Hinge(cat, "Cat_leg left", "Cat_foot left"),
            Hinge(cat, "Cat_body", "Cat_leg right"), Hinge(cat, "Cat_leg right", "Cat_foot right"),
        };
    }

    protected static List<HingeJoint2D> Tail(CatControllerScript cat)
    {
        return new List<HingeJoint2D> { Hinge(cat, "Cat_body", "Tail_long"), Hinge(cat, "Tail_long", "Tail_short"), Hinge(cat, "Tail_short", "Tail_end") };
    }

    protected static CatAction Pose(CatAction.CatActions action, CatControllerScript cat)
    {
        HingeJoint2D[] j = Joints(cat);
        List<HingeJoint2D> t = Tail(cat);
        switch (action)
        {
            case CatAction.CatActions.Flail: return CatActionFactory.GetFlail(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 1);
            case CatAction.CatActions.StartFlip: return CatActionFactory.GetStartFrontFlip(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8]);
            case CatAction.CatActions.Ball: return CatActionFactory.GetBall(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 1);
            case CatAction.CatActions.ArmScratch: return CatActionFactory.GetScratchEar(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 3);
            case CatAction.CatActions.Pullup: return CatActionFactory.GetPullup(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 200);
            case CatAction.CatActions.StretchOut: return CatActionFactory.GetStretchedOut(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 1);
            case CatAction.CatActions.Ragdoll: return CatActionFactory.GetRagdoll(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 1);
            case CatAction.CatActions.DeathMangle: return CatActionFactory.GetDeathMangle(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t);
            case CatAction.CatActions.Celebrate: return CatActionFactory.GetCelebration(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t, 3);
            default: return CatActionFactory.GetThrow(j[0], j[1], j[2], j[3], j[4], j[5], j[6], j[7], j[8], t);
        }
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
    protected static void Until(System.Func<bool> condition, float seconds)
    {
        float end = Time.time + seconds;
        while (!condition() && Time.time < end)
        {
            EngineHost.Frame();
        }
    }
}
