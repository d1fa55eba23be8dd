/*
 * Builds each builder the way the game would, then checks the joints, names, layers, sorting
 * orders and positions it leaves behind: a bridge, a mountain bridge, two kinds of rope, a zip
 * line, a bridge controller and a background mountain. Each test sets the builder's fields inside
 * an EngineHost.Build callback, calls its Generate method, and advances time with EngineHost.Frame
 * or Frames. EngineHost.Touch feeds contacts into the built pieces. Pieces are found by name
 * prefix through Named, so every assertion leans on the builders' naming scheme. The bridge and
 * mountain-bridge tests share the bridge and mountainBridge fields, which BuildBridge and
 * BuildMountainBridge fill, so each such test calls one of them first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;

/// <summary>J47 bridges, J48 ropes, J49 zip line and background mountain: the builders called as
/// the level editor calls them.</summary>
public class BuilderTests : GameTest
{
    /// <summary>
    /// Makes a named child at the given position with a SpriteRenderer and a static Rigidbody2D, so
    /// the builders have a body to hinge their end links to. Tests compare joints' connectedBody
    /// against this Rigidbody2D.
    /// </summary>
    static GameObject Anchor(GameObject parent, string name, Vector3 position)
    {
        GameObject anchor = Level.Child(parent, name, position);
        anchor.AddComponent<SpriteRenderer>();
        anchor.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        return anchor;
    }

    /// <summary>
    /// Keeps the objects under parent whose names start with prefix, in the order
    /// GetSelfAndAllChildren yields them. The match is a plain prefix: "line" also takes line10 to
    /// line12 and "vertline1" takes vertline10 onward, but "line" never takes "frayedLine",
    /// "topline" or "Bottomline".
    /// </summary>
    static GameObject[] Named(GameObject parent, string prefix)
    {
        return GameManager.GetSelfAndAllChildren(parent, false).Where(c => c.name.StartsWith(prefix)).ToArray();
    }

    /// <summary>
    /// Filled inside BuildBridge and read by the bridge tests after it returns.
    /// </summary>
    BridgeGenerator bridge;

    void BuildBridge(System.Action<BridgeGenerator> setUp = null)
    {
        // With gravity off, links and boards do not sag between frames, so positions checked later
        // are the ones the builder laid out.
        Physics2D.gravity = Vector2.zero;
        EngineHost.Build(() =>
        {
            GameObject root = new GameObject("Bridge");
            bridge = root.AddComponent<BridgeGenerator>();
            bridge.LeftAnchor = Anchor(root, "LeftAnchor", Vector3.zero);
            bridge.RightAnchor = Anchor(root, "RightAnchor", new Vector3(10, 0));
            bridge.LineSprite = Level.Sprite("Line", 0.75f, 0.1f);
            bridge.BoardSprite = Level.Sprite("Board", 1, 0.2f);
            bridge.FragileBoardSprite = Level.Sprite("FragileBoard", 1, 0.2f);
            bridge.FrayedLineSprite = Level.Sprite("Frayed", 0.75f, 0.1f);
            bridge.LeftFray = Level.Sprite("LeftFray");
            bridge.RightFray = Level.Sprite("RightFray");
            bridge.FragileBoardPercent = 0;
            // setUp runs after all the defaults above, so a test can override any of them, as the
            // fragile test does by setting FragileBoardPercent to 1.
            setUp?.Invoke(bridge);
        });
        bridge.GenerateBridge(true);
        EngineHost.Frame();
    }

    [Fact]
    public void A_bridge_hangs_a_chain_of_links_between_its_anchors_with_boards_on_it()
    {
        BuildBridge();
        GameObject[] links = Named(bridge.gameObject, "line"), boards = Named(bridge.gameObject, "board");

        Assert.Equal(13, links.Length);
        Assert.Equal(bridge.LeftAnchor.GetComponent<Rigidbody2D>(), links[0].GetComponent<HingeJoint2D>().connectedBody);
        // Each link's index is parsed from the text after the four-letter "line" prefix, so line5
        // must hinge to line4's body. This check does not depend on the order Named returns.
        Assert.All(links.Skip(1), l => Assert.Equal(links[int.Parse(l.name.Substring(4)) - 1].GetComponent<Rigidbody2D>(), l.GetComponent<HingeJoint2D>().connectedBody));
        Assert.Equal(links[12].GetComponent<Rigidbody2D>(), bridge.RightAnchor.GetComponent<HingeJoint2D>().connectedBody);
        // The last link's right end is its centre x plus half of 0.75 times its x scale. It must
        // land on the right anchor at x 10, to three decimals. Using links[12] as the last link
        // assumes Named lists the links in index order.
        Assert.Equal(10, links[12].transform.position.x + 0.75f * links[12].transform.localScale.x / 2, 3);
        Assert.Equal(7, boards.Length);
        // Every board is welded to some link and sits on WheelLayer, while the first link is
        // expected on ZipLineLayer.
        Assert.All(boards, b => Assert.StartsWith("line", b.GetComponent<FixedJoint2D>().connectedBody.name));
        Assert.All(boards, b => Assert.Equal((int)GameManager.GameObjectLayers.WheelLayer, b.layer));
        Assert.Equal((int)GameManager.GameObjectLayers.ZipLineLayer, links[0].layer);
    }

    [Fact]
    public void A_bridge_builds_between_anchors_at_the_scene_root()
    {
        // The chained assignment sets both anchors' parents to null. The parent setter keeps world
        // position, so the anchors stay at x 0 and x 10 but now sit at the scene root, outside the
        // bridge object.
        BuildBridge(b => b.LeftAnchor.transform.parent = b.RightAnchor.transform.parent = null);

        Assert.Equal(13, Named(bridge.gameObject, "line").Length);
        Assert.Equal(7, Named(bridge.gameObject, "board").Length);
    }

    [Fact]
    public void Fragile_boards_hang_by_two_breakable_hinges_and_a_rebuild_replaces_the_bridge()
    {
        BuildBridge(b => b.FragileBoardPercent = 1);
        // Generating a second time must replace the first bridge. The counts stay at 7 boards and
        // 13 links, and the right anchor still holds a single hinge.
        bridge.GenerateBridge(true);

        GameObject[] boards = Named(bridge.gameObject, "board");
        Assert.Equal(7, boards.Length);
        Assert.Equal(13, Named(bridge.gameObject, "line").Length);
        Assert.Single(bridge.RightAnchor.GetComponents<HingeJoint2D>());
        Assert.All(boards, b => Assert.Equal("FragileBoard", b.GetComponent<SpriteRenderer>().sprite.name));
        // Each fragile board hangs from exactly two hinges to links, and at least one of its
        // hinges uses the configured FragileBoardBreakForce.
        Assert.All(boards, b => Assert.Equal(2, b.GetComponents<HingeJoint2D>().Count(j => j.connectedBody.name.StartsWith("line"))));
        Assert.All(boards, b => Assert.Contains(b.GetComponents<HingeJoint2D>(), j => j.breakForce == bridge.FragileBoardBreakForce));
    }

    [Fact]
    public void A_bridge_rebuilt_in_play_after_its_anchors_moved_hangs_its_boards_on_the_new_links()
    {
        BuildBridge();
        // Both anchors move 0.3 to the right after the first build, and GenerateBridge(false)
        // rebuilds in play. Each board's weld must then still have a connected body.
        bridge.LeftAnchor.transform.position += new Vector3(0.3f, 0);
        bridge.RightAnchor.transform.position += new Vector3(0.3f, 0);
        bridge.GenerateBridge(false);
        EngineHost.Frame();

        Assert.Equal(13, Named(bridge.gameObject, "line").Length);
        Assert.All(Named(bridge.gameObject, "board"), b => Assert.True(b.GetComponent<FixedJoint2D>().connectedBody != null));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Sustained_load_on_the_boards_frays_the_rope_then_cuts_it_unless_the_rope_is_rigid(bool rigid)
    {
        BuildBridge(b =>
        {
            // Rigid means a hinge angle limit of 0; otherwise the builder's own default limit is
            // kept.
            b.HingeAngleLimit = rigid ? 0 : b.HingeAngleLimit;
            b.NumSnapsToBreakRope = 2;
            b.SnapsPerSecondOfImpact = 10;
        });
        Collider2D board = GameObject.Find("board3").GetComponent<Collider2D>(), ball = Level.Part(new GameObject("Ball"), "Body", Vector3.zero).GetComponent<Collider2D>();

        // Six Stay contacts on board3, with two snaps needed and ten snaps per second of impact.
        // After one frame, a flexible rope must show exactly one frayed link and a rigid one none.
        for (int i = 0; i < 6; i++)
        {
            EngineHost.Touch(board, ball, Vector2.zero, EngineHost.Contact.Stay);
        }
        EngineHost.Frame();
        Assert.Empty(EngineHost.Errors);
        Assert.Equal(rigid ? 0 : 1, Named(bridge.gameObject, "frayedLine").Length);
        if (rigid)
        {
            return;
        }

        // Five more contacts and two frames cut the rope. Single requires exactly one "line" link
        // drawn with LeftFray, and that link must have lost its hinge.
        for (int i = 0; i < 5; i++)
        {
            EngineHost.Touch(board, ball, Vector2.zero, EngineHost.Contact.Stay);
        }
        EngineHost.Frames(2);
        GameObject cut = Named(bridge.gameObject, "line").Single(l => l.GetComponent<SpriteRenderer>().sprite == bridge.LeftFray);
        Assert.Null(cut.GetComponent<HingeJoint2D>());
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(0.5f, -1, EngineHost.Contact.Enter)]
    [InlineData(-1, 0.5f, EngineHost.Contact.Exit)]
    public void A_board_set_to_break_loses_its_joints_a_while_after_its_first_contact_or_separation(float afterContact, float afterExit, EngineHost.Contact phase)
    {
        // Each row sets one of the two delays to 0.5 and passes -1 for the other, and the touch
        // below uses the matching contact phase.
        BuildBridge(b =>
        {
            b.BreakBoardAfterCollisionSeconds = afterContact;
            b.BreakBoardAfterCollisionExitSeconds = afterExit;
        });
        GameObject board = GameObject.Find("board2");
        EngineHost.Frames(3);

        EngineHost.Touch(board.GetComponent<Collider2D>(), Level.Part(new GameObject("Cart"), "Body", Vector3.zero).GetComponent<Collider2D>(), Vector2.one, phase);
        // The board must still hold a joint 20 frames after the touch and none after 40, so the
        // break falls in between.
        EngineHost.Frames(20);
        Assert.NotNull(board.GetComponent<Joint2D>());
        EngineHost.Frames(20);

        Assert.Null(board.GetComponent<Joint2D>());
    }

    [Fact]
    public void A_bridge_on_the_background_layers_builds_on_their_wheel_and_line_layers()
    {
        // With the root on Background1 before generating, line0 is expected on Bg1WheelLineLayer
        // and board0 on Bg1WheelLayer. The first bridge test expects ZipLineLayer and WheelLayer
        // instead.
        BuildBridge(b => b.gameObject.layer = (int)GameManager.GameObjectLayers.Background1);

        Assert.Equal((int)GameManager.GameObjectLayers.Bg1WheelLineLayer, GameObject.Find("line0").layer);
        Assert.Equal((int)GameManager.GameObjectLayers.Bg1WheelLayer, GameObject.Find("board0").layer);
    }

    /// <summary>
    /// Filled by BuildMountainBridge. Snaps default to -1 and the hinge limit to 8, unless a test
    /// passes other values.
    /// </summary>
    BridgeGeneratorMountainBridge mountainBridge;

    void BuildMountainBridge(int snaps = -1, float hingeAngleLimit = 8)
    {
        Physics2D.gravity = Vector2.zero;
        EngineHost.Build(() =>
        {
            GameObject root = new GameObject("MountainBridge");
            mountainBridge = root.AddComponent<BridgeGeneratorMountainBridge>();
            mountainBridge.LeftAnchorTop = Anchor(root, "LeftAnchorTop", Vector3.zero);
            mountainBridge.RightAnchorTop = Anchor(root, "RightAnchorTop", new Vector3(6, 0));
            // The bottom anchors sit two units below the top ones under a separate root object,
            // while the top anchors are children of the bridge.
            GameObject bottom = new GameObject("BottomAnchors");
            mountainBridge.LeftAnchorBottom = Anchor(bottom, "LeftAnchorBottom", new Vector3(0, -2));
            mountainBridge.RightAnchorBottom = Anchor(bottom, "RightAnchorBottom", new Vector3(6, -2));
            mountainBridge.LineSprite = Level.Sprite("Line", 0.5f, 0.1f);
            mountainBridge.FrayedLineSprite = Level.Sprite("Frayed", 0.6f, 0.1f);
            mountainBridge.BoardSprite = mountainBridge.FragileBoardSprite = Level.Sprite("Board", 1, 0.2f);
            mountainBridge.NumSnapsToBreakRope = snaps;
            mountainBridge.SnapsPerSecondOfImpact = 10;
            mountainBridge.HingeAngleLimit = hingeAngleLimit;
        });
        // Unlike BuildBridge, one frame runs before generating and none after, so assertions see
        // the pieces straight from GenerateBridge(true).
        EngineHost.Frame();
        mountainBridge.GenerateBridge(true);
    }

    [Fact]
    public void A_mountain_bridge_has_a_top_rope_a_bottom_rope_of_lines_and_boards_and_ropes_between()
    {
        BuildMountainBridge();
        GameObject root = mountainBridge.gameObject;

        // The prefix finds 13 top links, and the right top anchor hinges to topline13.
        Assert.Equal(13, Named(root, "topline").Length);
        Assert.Equal("topline13", mountainBridge.RightAnchorTop.GetComponent<HingeJoint2D>().connectedBody.name);
        // Of the first two top links, only topline2 has its connectedAnchor at (0.3, 0). The
        // Vector2 == used here is the approximate one, passing when the squared difference is
        // under 1e-10.
        Assert.Equal(new[] { false, true }, new[] { "topline1", "topline2" }.Select(n => GameObject.Find(n).GetComponent<HingeJoint2D>().connectedAnchor == new Vector2(0.3f, 0)));
        Assert.Equal(5, Named(root, "Bottomline").Length);
        GameObject[] boards = Named(root, "BottomBoard");
        Assert.Equal(4, boards.Length);
        Assert.All(boards, b => Assert.Equal((int)GameManager.GameObjectLayers.WheelLayer, b.layer));
        Assert.All(boards, b => Assert.NotNull(b.GetComponent<BoxCollider2D>()));
        // The "vertline1" prefix must match three vertical ropes, whose hinges go to Bottomline3,
        // 5 and 7. Names are sorted before comparing, so Named order does not matter.
        GameObject[] verticals = Named(root, "vertline1");
        Assert.Equal(new[] { "Bottomline3", "Bottomline5", "Bottomline7" }, verticals.Select(v => v.GetComponent<HingeJoint2D>().connectedBody.name).OrderBy(n => n));
        Assert.Equal(3, Named(root, "topline").Count(t => t.GetComponents<HingeJoint2D>().Any(j => j.connectedBody.name.StartsWith("vertline"))));
        Assert.All(Named(root, "vertline"), v => Assert.NotNull(v.GetComponent<Joint2D>()));
    }

    [Fact]
    public void A_mountain_bridge_rebuilt_in_play_after_its_top_moved_hangs_its_ropes_on_the_new_links()
    {
        BuildMountainBridge();
        // Only the top anchors move before the in-play rebuild. Three top links must still carry
        // hinges to verticals, and the bottom right anchor must hold a single hinge, to
        // Bottomline9, so no old hinge is left beside the new one.
        mountainBridge.LeftAnchorTop.transform.position += new Vector3(0.2f, 0);
        mountainBridge.RightAnchorTop.transform.position += new Vector3(0.2f, 0);
        mountainBridge.GenerateBridge(false);
        EngineHost.Frame();

        GameObject root = mountainBridge.gameObject;
        Assert.Equal(3, Named(root, "topline").Count(t => t.GetComponents<HingeJoint2D>().Any(j => j.connectedBody.name.StartsWith("vertline"))));
        Assert.Equal("Bottomline9", Assert.Single(mountainBridge.RightAnchorBottom.GetComponents<HingeJoint2D>()).connectedBody.name);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void A_fray_on_the_mountain_bridge_refits_the_hinge_hung_on_the_frayed_line_unless_the_rope_is_rigid(bool rigid)
    {
        // Two snaps break the rope, and the hinge limit is 0 for rigid and 8 otherwise. Six Stay
        // contacts land on the first bottom board Named finds, then one frame runs.
        BuildMountainBridge(2, rigid ? 0 : 8);
        GameObject board = Named(mountainBridge.gameObject, "BottomBoard")[0], cart = Level.Part(new GameObject("Cart"), "Body", Vector3.zero);
        for (int i = 0; i < 6; i++)
        {
            EngineHost.Touch(board.GetComponent<Collider2D>(), cart.GetComponent<Collider2D>(), Vector2.zero, EngineHost.Contact.Stay);
        }
        EngineHost.Frame();

        Assert.Empty(EngineHost.Errors);
        if (rigid)
        {
            return;
        }
        // Skip(1) drops the first object GetSelfAndAllChildren returns before each object's
        // SpriteRenderer is read. Single then demands exactly one piece drawn with
        // FrayedLineSprite.
        GameObject frayed = GameManager.GetSelfAndAllChildren(mountainBridge.gameObject, false).Skip(1).Single(c => c.GetComponent<SpriteRenderer>().sprite == mountainBridge.FrayedLineSprite);
        // Some hinge in the scene must now hang on the frayed piece with connectedAnchor (0.35,
        // 0), compared by the approximate Vector2 ==.
        Assert.Contains(Object.FindObjectsOfType<HingeJoint2D>(), j => j.connectedBody == frayed.GetComponent<Rigidbody2D>() && j.connectedAnchor == new Vector2(0.35f, 0));
    }

    [Fact]
    public void A_bridge_controller_lifts_its_wheel_layer_sprites_and_notes_the_first_mine_cart()
    {
        BridgeController controller = null;
        SpriteRenderer plank = null, rope = null;
        SpriteShapeRenderer deck = null;
        EngineHost.Build(() =>
        {
            GameObject root = new GameObject("BridgeController");
            root.AddComponent<BoxCollider2D>().isTrigger = true;
            controller = root.AddComponent<BridgeController>();
            plank = Level.Child(root, "Plank").AddComponent<SpriteRenderer>();
            // Plank is on WheelLayer at order 5. Rope gets no sorting layer. Deck is a sprite
            // shape on WheelLayer at order 0.
            plank.sortingLayerName = "WheelLayer";
            plank.sortingOrder = 5;
            rope = Level.Child(root, "Rope").AddComponent<SpriteRenderer>();
            deck = Level.Child(root, "Deck").AddComponent<SpriteShapeRenderer>();
            deck.sortingLayerName = "WheelLayer";
        });
        EngineHost.Frame();
        // After one frame the WheelLayer renderers are raised by 220, so 5 becomes 225 and the
        // deck's 0 becomes 220. The rope stays at 0.
        Assert.Equal(new[] { 225, 0, 220 }, new[] { plank.sortingOrder, rope.sortingOrder, deck.sortingOrder });

        // A crate touching the trigger must leave the flag unset; only the mine cart sets it.
        EngineHost.Touch(controller.GetComponent<Collider2D>(), Rides.Ground("Crate", Vector3.zero));
        Assert.False(controller.MineCartTrainHasEnteredTrigger);
        EngineHost.Touch(controller.GetComponent<Collider2D>(), Rides.Ground("MineCart", Vector3.zero));
        Assert.True(controller.MineCartTrainHasEnteredTrigger);
    }

    /// <summary>
    /// Builds a rope hung from a kinematic anchor at (0, anchorY), with a handlebar named
    /// handleBar. It then sets the two handlebar flags and runs one frame before returning the
    /// rope.
    /// </summary>
    StandardRopeScript Rope(float anchorY, bool anchored = false, bool fixedBar = false)
    {
        Physics2D.gravity = Vector2.zero;
        StandardRopeScript rope = null;
        EngineHost.Build(() =>
        {
            GameObject anchor = new GameObject("Anchor");
            anchor.transform.position = new Vector3(0, anchorY);
            anchor.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            rope = Level.Rope(new GameObject("Scaffold"), "Rope", Vector3.zero, anchor.GetComponent<Rigidbody2D>(), Level.Handlebar("handleBar"));
            rope.HandleBarIsAnchored = anchored;
            rope.HandleBarIsFixed = fixedBar;
        });
        EngineHost.Frame();
        return rope;
    }

    [Fact]
    public void A_rope_builds_its_knot_links_and_handlebar_down_from_its_anchor_and_sleeps_until_a_cat_holds_it()
    {
        StandardRopeScript rope = Rope(2);
        GameObject knot = GameObject.Find("topKnot"), bar = GameObject.Find("handleBar");
        GameObject[] links = Named(rope.gameObject, "link");

        // Assert.Equal on Vector3 goes through Equals, which compares fields exactly, so the knot
        // must sit at (0, 2) with no tolerance.
        Assert.Equal(new Vector3(0, 2), knot.transform.position);
        Assert.Equal("Anchor", knot.GetComponent<HingeJoint2D>().connectedBody.name);
        // The links step down by 0.27 from 1.78, and each hinges to the piece above it. Rounding
        // to two places absorbs float error before the exact comparison.
        Assert.Equal(new[] { 1.78f, 1.51f, 1.24f }, links.Select(l => (float)System.Math.Round(l.transform.position.y, 2)));
        Assert.Equal(new[] { "topKnot", "link0", "link1" }, links.Select(l => l.GetComponent<HingeJoint2D>().connectedBody.name));
        // The bar hangs 0.17 below the last link (1.24 - 0.17 = 1.07) and hinges to it.
        Assert.Equal(1.07f, bar.transform.position.y, 3);
        Assert.Equal(links[2].GetComponent<Rigidbody2D>(), bar.GetComponent<HingeJoint2D>().connectedBody);
        Assert.Equal(rope.gameObject, bar.GetComponent<HandleBarCollision>().Anchor);
        // Until a cat holds the rope it sleeps: knot, middle link and bar are static. The top
        // anchor, built as kinematic, is made static too.
        Assert.False(rope.isAwake);
        Assert.All(new[] { knot, links[1], bar }, o => Assert.Equal(RigidbodyType2D.Static, o.GetComponent<Rigidbody2D>().bodyType));
        Assert.Equal(RigidbodyType2D.Static, rope.TopAnchor.bodyType);

        // Holding the rope wakes it after one frame. Its bodies go dynamic and the top anchor goes
        // back to kinematic, as it was built.
        rope.SetIsCatConnected(true);
        EngineHost.Frame();
        Assert.True(rope.isAwake);
        Assert.All(new[] { knot, links[1], bar }, o => Assert.Equal(RigidbodyType2D.Dynamic, o.GetComponent<Rigidbody2D>().bodyType));
        Assert.Equal(RigidbodyType2D.Kinematic, rope.TopAnchor.bodyType);

        // SetAngleLimits reaches only the links; the bar's hinge keeps a max of 8.
        rope.SetAngleLimits(20);
        Assert.All(links, l => Assert.Equal(20, l.GetComponent<HingeJoint2D>().limits.max));
        Assert.Equal(8, bar.GetComponent<HingeJoint2D>().limits.max);
    }

    [Fact]
    public void An_anchored_handlebar_stays_put_at_its_place_until_a_cat_holds_it()
    {
        // An anchored bar stays at the origin where it was made, instead of 1.07 under the links,
        // and is static until held.
        StandardRopeScript rope = Rope(2, true);
        GameObject bar = GameObject.Find("handleBar");
        Assert.Equal(Vector3.zero, bar.transform.position);
        Assert.Equal(RigidbodyType2D.Static, bar.GetComponent<Rigidbody2D>().bodyType);

        rope.SetIsCatConnected(true);
        EngineHost.Frame();

        Assert.Equal(RigidbodyType2D.Dynamic, bar.GetComponent<Rigidbody2D>().bodyType);
        Assert.Equal((int)GameManager.GameObjectLayers.RopeLayer, GameObject.Find("topKnot").layer);
    }

    [Fact]
    public void A_rebuilt_rope_hooks_its_kept_fixed_handlebar_onto_the_new_last_link()
    {
        // With Reload set, GenerateLinks(true) rebuilds the links. Single requires the fixed bar
        // to end with exactly one weld, on the new link2.
        StandardRopeScript rope = Rope(2, fixedBar: true);
        rope.Reload = true;
        rope.GenerateLinks(true);

        FixedJoint2D pin = Assert.Single(GameObject.Find("handleBar").GetComponents<FixedJoint2D>());
        Assert.Equal(GameObject.Find("link2").GetComponent<Rigidbody2D>(), pin.connectedBody);
    }

    /// <summary>
    /// Row one uses 270 degrees with limit 13, measured along (0, -1), that is, downward. Row two
    /// uses 180 degrees with limit 0, measured along (-1, 0), that is, leftward.
    /// </summary>
    [Theory]
    [InlineData(270, 13, 0, -1)]
    [InlineData(180, 0, -1, 0)]
    public void A_plain_rope_hangs_hinged_or_welded_links_along_its_angle(float angle, float limits, float x, float y)
    {
        StandardRopeScript2 rope = null;
        EngineHost.Build(() =>
        {
            rope = new GameObject("Rope2").AddComponent<StandardRopeScript2>();
            rope.Link = Level.Sprite("Link", 0.64f, 0.16f);
            rope.NumLinks = 3;
            rope.RopeAngle = angle;
            rope.JointAngleLimits = limits;
        });
        EngineHost.Frame();
        GameObject[] links = Named(rope.gameObject, "link");

        // Distance along the rope direction starts at 0.42 and grows by 0.61 per link.
        Assert.Equal(new[] { 0.42f, 1.03f, 1.64f }, links.Select(l => (float)System.Math.Round(Vector3.Dot(l.transform.position, new Vector3(x, y)), 2)));
        // A link's z angle is 90 more than the rope angle, wrapped at 360, so 270 gives 0 and 180
        // gives 270.
        Assert.Equal((angle + 90) % 360, links[0].transform.eulerAngles.z, 3);
        Assert.Equal(rope.GetComponent<Rigidbody2D>(), links[0].GetComponent<Joint2D>().connectedBody);
        Assert.Equal(links[1].GetComponent<Rigidbody2D>(), links[2].GetComponent<Joint2D>().connectedBody);
        // Links are hinged only when the limit is above zero. With 0, the last link is still
        // joined to the one before it through a Joint2D that is not a hinge.
        Assert.Equal(limits > 0, links[2].GetComponent<HingeJoint2D>() != null);
    }

    [Fact]
    public void A_zip_line_spans_its_anchors_with_stretched_links_and_flags_along_it()
    {
        ZipLineGenerator zipLine = null;
        EngineHost.Build(() =>
        {
            GameObject anchors = new GameObject("Anchors");
            zipLine = new GameObject("ZipLine") { layer = (int)GameManager.GameObjectLayers.Background1 }.AddComponent<ZipLineGenerator>();
            zipLine.LeftAnchor = Anchor(anchors, "Left", Vector3.zero);
            zipLine.RightAnchor = Anchor(anchors, "Right", new Vector3(10, 0));
            zipLine.LineSprite = Level.Sprite("Line", 1, 0.2f);
            // A single flag prefab with a Rigidbody2D; the test expects copies of it hung from
            // line5 and line10.
            zipLine.Flags = new System.Collections.Generic.List<GameObject> { EngineHost.Prefab("Flag", f => f.AddComponent<Rigidbody2D>()) };
        });
        // The second call must replace the first. There are still 12 links, and the right anchor
        // holds a single hinge.
        zipLine.GenerateZipLine(true);
        zipLine.GenerateZipLine(true);
        GameObject[] links = Named(zipLine.gameObject, "line");

        Assert.Equal(12, links.Length);
        Assert.Equal(10 / 9.6f, links[3].transform.localScale.x, 3);
        // Links are spaced evenly, link i sitting at i × 10 / 12, so link 11 is at about 9.167.
        // The scale and anchor values are checked to three decimals.
        Assert.Equal(11 * 10 / 12f, links[11].transform.position.x, 3);
        Assert.Equal(10 / 12f - 0.05f, links[4].GetComponent<HingeJoint2D>().connectedAnchor.x, 3);
        Assert.Equal("Left", links[0].GetComponent<HingeJoint2D>().connectedBody.name);
        Assert.Equal(links[11].GetComponent<Rigidbody2D>(), Assert.Single(zipLine.RightAnchor.GetComponents<HingeJoint2D>()).connectedBody);
        // The zip line root was put on Background1, so every link is expected on
        // Bg1WheelLineLayer.
        Assert.All(links, l => Assert.Equal((int)GameManager.GameObjectLayers.Bg1WheelLineLayer, l.layer));
        Assert.Equal(new[] { "line5", "line10" }, Named(zipLine.gameObject, "Flag").Select(f => f.GetComponent<HingeJoint2D>().connectedBody.name));
    }

    [Fact]
    public void A_background_mountain_builds_a_ridge_spline_and_sets_sprites_on_its_top()
    {
        BackgroundMountainGenerator mountain = null;
        EngineHost.Build(() =>
        {
            GameObject ridge = new GameObject("Mountain") { layer = (int)GameManager.GameObjectLayers.Background2 };
            ridge.AddComponent<SpriteShapeController>();
            mountain = ridge.AddComponent<BackgroundMountainGenerator>();
            mountain.NumNodes = 20;
            mountain.Size = new Vector3(50, 30);
            mountain.NumPeaks = 2;
            mountain.TopSprite1 = Level.Sprite("Tree", 1, 2);
            mountain.MinTopSprites = 3;
            mountain.MaxTopSprites = 4;
        });
        // Regenerate is set before GenerateMountain, and one frame runs before the spline is read.
        mountain.Regenerate = true;
        mountain.GenerateMountain();
        EngineHost.Frame();

        Spline spline = mountain.GetComponent<SpriteShapeController>().spline;
        Vector3[] points = Enumerable.Range(0, spline.GetPointCount()).Select(spline.GetPosition).ToArray();
        // 22 points are expected from 20 nodes. The two end points on each side are pinned at x
        // -25 and x 25, the outer ones at y -20 and the inner ones at y -15.
        Assert.Equal(22, points.Length);
        // Vector3 arrays are compared through Equals, so these corner points must match exactly.
        Assert.Equal(new[] { new Vector3(-25, -20), new Vector3(-25, -15), new Vector3(25, -15), new Vector3(25, -20) }, points.Take(2).Concat(points.Skip(20)));
        Assert.All(points.Skip(1).Take(20), p => Assert.InRange(p.y, -15, 15));
        // Node 7's tangents must point in opposite directions, a dot of -1 after normalizing, so
        // the ridge has no corner there.
        Assert.Equal(-1, Vector3.Dot(spline.GetLeftTangent(7).normalized, spline.GetRightTangent(7).normalized), 3);
        GameObject[] tops = Named(mountain.gameObject, "TOP_SPRITE");
        Assert.Equal(3, tops.Length);
        foreach (GameObject top in tops)
        {
            float x = top.transform.position.x;
            // For each top sprite, ridgeY is the highest height at the sprite's x among the
            // node-to-node segments that strictly straddle that x, found by linear interpolation.
            // For example, nodes (-1, 2) and (1, 4) give 3 at x 0, so that sprite must sit at 4.
            float ridgeY = Enumerable.Range(1, 20).Where(i => (points[i].x - x) * (points[i + 1].x - x) < 0).Max(i => Mathf.Lerp(points[i].y, points[i + 1].y, (x - points[i].x) / (points[i + 1].x - points[i].x)));
            Assert.Equal(ridgeY + 1, top.transform.position.y, 2);
        }
        // The mountain on Background2 must end without an EdgeCollider2D.
        Assert.Null(mountain.GetComponent<EdgeCollider2D>());
    }
}
