using System.Collections.Generic;
using UnityEngine;

/// <summary>Builders for the breakables and hazards a level's scene holds, under the names and
/// with the parts their scripts use.</summary>
public static class Collect
{
    public static Collider2D Body(string name, Vector3 position, float mass = 1, string tag = "Untagged", RigidbodyType2D type = RigidbodyType2D.Dynamic)
    {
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
            piece.AddComponent<SpriteRenderer>().sprite = Level.Sprite(name, 0.4f, 0.1f);
            piece.AddComponent<Rigidbody2D>().mass = 0.1f;
            piece.AddComponent<BoxCollider2D>();
            piece.AddComponent<AudioSource>();
            piece.AddComponent<T>();
        });
    }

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
        hook.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        Level.Hinge(hook, crate);
        CrateScript script = crate.AddComponent<CrateScript>();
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
        script.ClinkSounds.Add(Level.Sound("Clink"));
        script.BreakSounds.Add(Level.Sound("Smash"));
        return script;
    }

    /// <summary>The explosion a barrel or a radioactive ball leaves: a blast and three splatters.</summary>
    public static GameObject Explosion()
    {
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
        GameObject barrel = Breakable<CircleCollider2D>("Barrel", position);
        MetalBarrelCollision script = barrel.AddComponent<MetalBarrelCollision>();
        script.ImpactSounds = new List<AudioClip> { Level.Sound("Clang") };
        script.ExplosionPrefab = Explosion();
        return script;
    }
}
