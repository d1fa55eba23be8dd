/*
 * Builds the breakables and hazards a level holds, each with the names, components and settings
 * its script reads, for tests to place in a scene. Built runs a builder inside EngineHost.Build
 * and returns what it made. Piece, Explosion, WasteDrum and GoalOnCart register reusable templates
 * through EngineHost.Prefab, and the crate, bottle and barrel builders share Breakable for their
 * sprite, body, collider and audio source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Builders for the breakables and hazards a level's scene holds, under the names and
/// with the parts their scripts use.</summary>
public static class Collect
{
    /// <summary>Builds as a scene holds it and hands back what was built.</summary>
    public static T Built<T>(Func<T> build)
    {
        // built stays default(T) unless EngineHost.Build has run the callback by the time it
        // returns.
        T built = default(T);
        EngineHost.Build(() => built = build());
        return built;
    }

    public static GameObject Cat(Vector3 at)
    {
        // Copies the CatPrefab held by the first FlingyCatsController found, so one must be in the
        // scene.
        return Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, at, Quaternion.identity);
    }

    /// <summary>
    /// Finds the named descendant through GameManager.getDescendant and returns its Collider2D.
    /// </summary>
    public static Collider2D Part(GameObject root, string name) { return GameManager.getDescendant(root, name).GetComponent<Collider2D>(); }

    public static Collider2D Body(string name, Vector3 position, float mass = 1, string tag = "Untagged", RigidbodyType2D type = RigidbodyType2D.Dynamic)
    {
        // Builds a plain circle body with mass 1, the Untagged tag and a dynamic body unless told
        // otherwise.
        GameObject body = new GameObject(name) { tag = tag };
        body.transform.position = position;
        Rigidbody2D rb = body.AddComponent<Rigidbody2D>();
        rb.mass = mass;
        rb.bodyType = type;
        return body.AddComponent<CircleCollider2D>();
    }

    /// <summary>A broken board or glass shard: a small body that fades once broken.</summary>
    public static GameObject Piece<T>(string name) where T : Component
    {
        return EngineHost.Prefab(name, piece =>
        {
            // The piece is 0.4 by 0.1 with mass 0.1; T is the script that makes it fade.
            piece.AddComponent<SpriteRenderer>().sprite = Level.Sprite(name, 0.4f, 0.1f);
            piece.AddComponent<Rigidbody2D>().mass = 0.1f;
            piece.AddComponent<BoxCollider2D>();
            piece.AddComponent<AudioSource>();
            piece.AddComponent<T>();
        });
    }

    /// <summary>
    /// The collider type varies per object: a box for the crate, a polygon for the bottle and a
    /// circle for the barrel.
    /// </summary>
    static GameObject Breakable<T>(string name, Vector3 position) where T : Collider2D
    {
        GameObject thing = new GameObject(name);
        thing.transform.position = position;
        thing.AddComponent<SpriteRenderer>().sprite = Level.Sprite(name);
        thing.AddComponent<Rigidbody2D>();
        thing.AddComponent<T>();
        thing.AddComponent<AudioSource>();
        return thing;
    }

    /// <summary>A crate hung from a static hook, holding two extra balls.</summary>
    public static CrateScript Crate(Vector3 position, GameObject ballPrefab)
    {
        GameObject crate = Breakable<BoxCollider2D>("Crate", position);
        GameObject hook = new GameObject("Hook");
        // A static hook hinged to the crate makes it hang in place.
        hook.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        Level.Hinge(hook, crate);
        CrateScript script = crate.AddComponent<CrateScript>();
        // One board template serves as every broken piece, and two extra balls come from
        // ballPrefab.
        script.BrokenBoards = new List<GameObject> { Piece<BrokenBoardScript>("Board") };
        script.BallPrefab = ballPrefab;
        script.SpawnExtraBall = true;
        script.NumExtraBallsToSpawn = 2;
        return script;
    }

    public static GlassBottleScript Bottle(Vector3 position)
    {
        GlassBottleScript script = Breakable<PolygonCollider2D>("Bottle", position).AddComponent<GlassBottleScript>();
        script.BrokenGlass = new List<GameObject> { Piece<BrokenGlassScript>("Shard") };
        // The sounds are added to the script's ClinkSounds and BreakSounds lists as they stand,
        // not put in new lists.
        script.ClinkSounds.Add(Level.Sound("Clink"));
        script.BreakSounds.Add(Level.Sound("Smash"));
        return script;
    }

    /// <summary>The explosion a barrel or a radioactive ball leaves: a blast and three splatters.</summary>
    public static GameObject Explosion()
    {
        // Splatters are kinematic circles carrying SplatterCollision. The blast ignores the
        // Ignored tag and throws 3 of them.
        GameObject splatter = EngineHost.Prefab("Splatter", s =>
        {
            s.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            s.AddComponent<CircleCollider2D>();
            s.AddComponent<SplatterCollision>();
        });
        return EngineHost.Prefab("Explosion", e =>
        {
            e.AddComponent<AudioSource>();
            ExplosionBehavior blast = e.AddComponent<ExplosionBehavior>();
            blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
            blast.TagsToIgnore = new List<string> { "Ignored" };
            ExplosionSplatter splatters = e.AddComponent<ExplosionSplatter>();
            splatters.NumSplatters = 3;
            splatters.Splatter = splatter;
        });
    }

    public static MetalBarrelCollision Barrel(Vector3 position)
    {
        MetalBarrelCollision script = Breakable<CircleCollider2D>("Barrel", position).AddComponent<MetalBarrelCollision>();
        script.ImpactSounds = new List<AudioClip> { Level.Sound("Clang") };
        // Each barrel builds the explosion template anew through Explosion.
        script.ExplosionPrefab = Explosion();
        return script;
    }

    public static GameObject WasteDrum(int count)
    {
        GameObject waste = EngineHost.Prefab("ToxicWaste", w =>
        {
            // The waste starts at a tenth of full size with a TargetScale of one.
            w.transform.localScale = new Vector3(0.1f, 0.1f, 1);
            w.AddComponent<SpriteRenderer>().sprite = Level.Sprite("ToxicWaste");
            ToxicSpillage spill = w.AddComponent<ToxicSpillage>();
            spill.TargetScale = Vector3.one;
            spill.scaleSpeed = 1;
            spill.dissipateSpeed = 0.5f;
        });
        // The drum sits at (3, 3) and releases count pieces of waste at a rate of 0.1 within a
        // radius of 0.5.
        SpillWaste drum = Body("Drum", new Vector3(3, 3)).gameObject.AddComponent<SpillWaste>();
        drum.ToxicWastePrefab = waste;
        drum.ReleaseRate = 0.1f;
        drum.ReleaseRadius = 0.5f;
        drum.WasteCount = count;
        return drum.gameObject;
    }

    /// <summary>A fire on a torch: particles, a fizzle sound and a trigger.</summary>
    public static FireController Fire()
    {
        // The fire is a child named Fire under a Torch, with a trigger collider.
        GameObject flame = Level.Child(new GameObject("Torch"), "Fire");
        flame.AddComponent<ParticleSystem>();
        flame.AddComponent<AudioSource>().clip = Level.Sound("Fizzle");
        flame.AddComponent<BoxCollider2D>().isTrigger = true;
        return flame.AddComponent<FireController>();
    }

    /// <summary>The goal on a mine cart, with the warp it calls up once won.</summary>
    public static WinTriggerScript GoalOnCart(Vector3 position)
    {
        // The cart stands one unit below the goal.
        GameObject cart = Body("MineCart", position + Vector3.down).gameObject;
        cart.AddComponent<MineCartRiderScript>();
        WinTriggerScript win = Level.Goal(position);
        // The goal's grandparent is moved under the cart so the goal rides with it.
        win.transform.parent.parent = cart.transform;
        win.warpControllerPrefab = EngineHost.Prefab("Warp", w =>
        {
            // The warp template starts inactive.
            w.SetActive(false);
            w.AddComponent<AudioSource>();
            WarpScript warp = w.AddComponent<WarpScript>();
            warp.SuckSound = Level.Sound("Suck");
            warp.BlackHoleSprite = Level.Sprite("BlackHole", 2, 2);
            warp.WhitePixelSprite = Level.Sprite("WhitePixel", 0.01f, 0.01f);
            warp.NumStars = 10;
        });
        return win;
    }
}
