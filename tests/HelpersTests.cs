/*
 * Exercises GameManager's static helpers: name and path lookup in a hierarchy, per-collider
 * collision ignoring, tree-wide mass and momentum, gravity negation and jumps, buoyancy by
 * material name, segment intersection and vector angles. Hierarchy and physics cases build bare
 * objects with Level.Child and Body. The coin cases load a level with PlayLevel, create objects
 * inside EngineHost.Build and run a frame. They then force contacts with EngineHost.Touch and read
 * the shared GameManager.numCoins.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>J08 GameManager's hierarchy and physics helpers.</summary>
public class HelpersTests : GameTest
{
    /// <summary>
    /// Builds a Rigidbody2D object with the given mass and velocity, at the top level when parent
    /// is null and otherwise as a named child, so tests can stack bodies into a tree.
    /// </summary>
    static GameObject Body(GameObject parent, string name, float mass, Vector2 velocity)
    {
        GameObject go = parent == null ? new GameObject(name) : Level.Child(parent, name);
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.mass = mass;
        body.velocity = velocity;
        return go;
    }

    [Fact]
    public void Descendants_are_found_last_child_first_and_paths_lead_back_to_them()
    {
        GameObject root = new GameObject("Root");
        GameObject first = Level.Child(Level.Child(root, "A"), "Target");
        // Two objects are named Target; name lookup returns the one under the later branch B,
        // while full paths tell them apart.
        GameObject deep = Level.Child(Level.Child(Level.Child(root, "B"), "C"), "Target");

        Assert.Same(root, GameManager.getDescendant(root, "Root"));
        Assert.Same(deep, GameManager.getDescendant(root, "Target"));
        Assert.Null(GameManager.getDescendant(root, "Nothing"));

        Assert.Equal("Root/B/C/Target", GameManager.GetGameObjectPath(deep));
        Assert.Same(deep, GameManager.GetGameObjectFromPath("Root/B/C/Target"));
        Assert.Same(first, GameManager.GetGameObjectFromPath("Root/A/Target"));
        // Root/Target skips B and C yet reaches the same deep object, while Root/A/C, naming a
        // child A lacks, gives null.
        Assert.Same(deep, GameManager.GetGameObjectFromPath("Root/Target"));
        Assert.Null(GameManager.GetGameObjectFromPath("Root/A/C"));
        // Once the root is inactive, even a full and correct path yields null.
        root.SetActive(false);
        Assert.Null(GameManager.GetGameObjectFromPath("Root/A/Target"));
    }

    [Fact]
    public void Ignored_colliders_do_not_collect_a_coin_except_the_named_ones_and_count_once_restored()
    {
        PlayLevel();
        GameObject cat = null;
        CoinScript coin = null, other = null;
        EngineHost.Build(() =>
        {
            Sprite ball = Level.Sprite("RubberBall");
            coin = Level.Coin(new Vector3(1, 1), ball);
            other = Level.Coin(new Vector3(2, 1), ball);
            cat = new GameObject("Cat") { tag = "Player" };
            Level.Child(cat, "Body").AddComponent<BoxCollider2D>();
            Level.Child(cat, "Paw").AddComponent<BoxCollider2D>();
        });
        EngineHost.Frame();
        Collider2D body = GameManager.getDescendant(cat, "Body").GetComponent<Collider2D>();
        Collider2D paw = GameManager.getDescendant(cat, "Paw").GetComponent<Collider2D>();

        // The name list exempts Paw: Body's touch leaves the count at 0 and Paw's raises it to 1.
        GameManager.IgnoreAllCollisions(cat, coin.gameObject, true, new List<string> { "Paw" });
        EngineHost.Touch(body, coin.GetComponent<Collider2D>());
        Assert.Equal(0, GameManager.numCoins);
        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        Assert.Equal(1, GameManager.numCoins);

        // With no list every collider ignores the second coin; passing false restores contact, so
        // Body then collects it and the count reaches 2.
        GameManager.IgnoreAllCollisions(cat, other.gameObject, true);
        EngineHost.Touch(paw, other.GetComponent<Collider2D>());
        Assert.Equal(1, GameManager.numCoins);
        GameManager.IgnoreAllCollisions(cat, other.gameObject, false);
        EngineHost.Touch(body, other.GetComponent<Collider2D>());
        Assert.Equal(2, GameManager.numCoins);
    }

    [Fact]
    public void A_tree_whose_child_collisions_are_ignored_does_not_collect_a_coin_it_carries()
    {
        PlayLevel();
        GameObject cat = null;
        CoinScript coin = null;
        EngineHost.Build(() =>
        {
            cat = new GameObject("Cat") { tag = "Player" };
            cat.AddComponent<BoxCollider2D>();
            coin = Level.Coin(Vector3.zero, Level.Sprite("RubberBall"));
            // Parenting the coin under the cat puts it inside the tree that
            // IgnoreAllChildCollisions walks.
            coin.transform.parent = cat.transform;
        });
        EngineHost.Frame();

        GameManager.IgnoreAllChildCollisions(cat);
        EngineHost.Touch(cat.GetComponent<Collider2D>(), coin.GetComponent<Collider2D>());

        Assert.Equal(0, GameManager.numCoins);
    }

    [Fact]
    public void Mass_and_momentum_add_up_over_the_tree()
    {
        GameObject root = Body(null, "Root", 1, new Vector2(2, 0));
        Body(root, "Arm", 0.5f, new Vector2(0, 4));
        Body(Level.Child(root, "Tail"), "TailEnd", 0.25f, new Vector2(-4, 0));

        // Tail has no Rigidbody2D, so Root 1, Arm 0.5 and TailEnd 0.25 give 1.75 by either sum,
        // and momentum is 1·(2,0) + 0.5·(0,4) + 0.25·(−4,0) = (1,2); a null root gives 0.
        Assert.Equal(1.75f, GameManager.getTotalMass(root));
        Assert.Equal(1.75f, GameManager.getTotalMassViaJoints(root));
        Assert.Equal(new Vector2(1, 2), GameManager.getTotalMomentum(root));
        Assert.Equal(0, GameManager.getTotalMass(null));
    }

    [Fact]
    public void Negated_gravity_holds_a_tree_up_and_a_jump_replaces_its_fall()
    {
        GameObject held = Body(null, "Held", 2, Vector2.zero);
        Body(held, "Arm", 0.5f, Vector2.zero);
        GameObject dropped = Body(null, "Dropped", 1, Vector2.zero);
        // negateGravity runs before each of ten 0.02 s frames, keeping Held and its Arm child at
        // height 0 while Dropped falls.
        for (int step = 0; step < 10; step++)
        {
            GameManager.negateGravity(held);
            EngineHost.Frame(0.02f);
        }
        Assert.Equal(0, held.transform.position.y, 4);
        Assert.Equal(0, held.transform.GetChild(0).position.y, 4);
        Assert.True(dropped.transform.position.y < -0.1f);

        // Jump clears the fall first, so velocity.y reads 0 at once; one 0.02 s frame later it is
        // 0.2, the force 10 over mass 1 times the step.
        GameManager.Jump(dropped, new Vector2(0, 10));
        Assert.Equal(0, dropped.GetComponent<Rigidbody2D>().velocity.y);
        EngineHost.Frame(0.02f);
        Assert.Equal(0.2f, dropped.GetComponent<Rigidbody2D>().velocity.y, 4);
    }

    [Theory]
    [InlineData("Stone", 0.4f)]
    [InlineData("Wood", -0.5f)]
    [InlineData("Metal", 0.2f)]
    [InlineData("Rubber", -0.1f)]
    [InlineData(null, -0.1f)]
    public void Buoyancy_follows_the_material_name(string material, float buoyancy)
    {
        // A null material gets the same −0.1 as Rubber.
        PhysicsMaterial2D physicsMaterial = material == null ? null : new PhysicsMaterial2D { name = material };
        Assert.Equal(buoyancy, GameManager.GetBuoyancy(physicsMaterial));
    }

    [Theory]
    [InlineData(2, 2, 2, 0, false, 1, 1)]
    [InlineData(0, 2, 4, 4, true, 2, 1)]
    [InlineData(0, 2, 4, 4, false, float.PositiveInfinity, float.PositiveInfinity)]
    [InlineData(1, 1, 4, 2, true, float.PositiveInfinity, float.PositiveInfinity)]
    public void Segments_from_the_origin_and_from_x2_meet_where_they_cross_or_parallel_or_not_at_all(float end1X, float end1Y, float start2X, float end2X, bool parallelOK, float x, float y)
    {
        // Segment 1 from (0, 0) to (end1X, end1Y); segment 2 from (start2X, 0) to (end2X, 2).
        Vector2 meet = GameManager.FindIntersection(Vector2.zero, new Vector2(end1X, end1Y), new Vector2(start2X, 0), new Vector2(end2X, 2), parallelOK);
        // (0,0)-(2,2) and (2,0)-(0,2) cross at (1,1). Vertical segments at x = 0 and x = 4 are
        // parallel: parallelOK gives (2,1) between them, otherwise infinity. In the last row the
        // lines y = x and y = 4 − x meet at (2,2), beyond segment 1's end (1,1), so infinity comes
        // back despite parallelOK.
        Assert.Equal(new Vector2(x, y), meet);
    }

    [Theory]
    [InlineData(0, 1, true, 0)]
    [InlineData(1, 0, true, 90)]
    [InlineData(0, -1, true, 180)]
    [InlineData(-1, 0, true, 270)]
    [InlineData(-1, 0, false, 3 * Mathf.PI / 2)]
    public void Angles_go_clockwise_from_up(float x, float y, bool inDegrees, float angle)
    {
        // Up is 0 and right is 90, so angles run clockwise; with inDegrees false, left comes out
        // as 3π/2 radians.
        Assert.Equal(angle, GameManager.VectorToAngle(new Vector2(x, y), inDegrees), 4);
    }
}
