using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J23 coins, J24 crates, J25 bottles, J26 hazards, J27 the goal.</summary>
public class CollectTests : GameTest
{
    static Collider2D Paw()
    {
        GameObject cat = Object.Instantiate(Object.FindObjectOfType<FlingyCatsController>().CatPrefab, new Vector3(4, 2), Quaternion.identity);
        return GameManager.getDescendant(cat, "Cat_hand_left").GetComponent<Collider2D>();
    }

    static Vector3 ScreenTop(float x)
    {
        Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(x, Screen.height));
        point.z = 0;
        return point;
    }

    [Fact]
    public void A_coin_touched_by_the_player_sounds_counts_once_and_flies_to_the_score_panel()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Collider2D paw = Paw();
        float before = Vector3.Distance(coin.transform.position, ScreenTop(300));

        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Touch(paw, coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(1, GameManager.numCoins);
        Assert.Equal("Coin", EngineHost.Played(coin.GetComponent<AudioSource>()).Single().name);
        Assert.True(Vector3.Distance(coin.transform.position, ScreenTop(300)) < before - 1);
        EngineHost.Frames(40);
        Assert.True(coin == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_coin_touched_by_something_else_stays()
    {
        PlayLevel();
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Collider2D rock = null;
        EngineHost.Build(() => rock = Collect.Body("Rock", new Vector3(4, 3)));

        EngineHost.Touch(rock, coin.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.Equal(0, GameManager.numCoins);
        Assert.Empty(EngineHost.Played(coin.GetComponent<AudioSource>()));
        Assert.True(coin.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void The_hundredth_coin_resets_the_count_and_sends_nine_extra_balls_to_the_lives_one_by_one()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CoinScript coin = Object.FindObjectOfType<CoinScript>();
        Vector3 touchedAt = coin.transform.position;
        GameManager.numCoins = 99;
        int lives = GameManager.numBalls;

        EngineHost.Touch(Paw(), coin.GetComponent<Collider2D>());
        EngineHost.Frames(20);
        GameObject first = GameObject.Find("ExtraBall");
        Assert.Equal(0, GameManager.numCoins);
        Assert.Equal(coin.ballSprite, first.GetComponent<SpriteRenderer>().sprite);
        Assert.True(Vector3.Distance(first.transform.position, ScreenTop(0)) < Vector3.Distance(touchedAt, ScreenTop(0)));
        Assert.Equal(lives, GameManager.numBalls);

        EngineHost.Frames(60);
        Assert.Equal(lives + 1, GameManager.numBalls);
        EngineHost.Frames(120);
        Assert.Equal(lives + 9, GameManager.numBalls);
        Assert.Null(GameObject.Find("ExtraBall"));
        Assert.True(coin == null);
    }

    [Fact]
    public void A_coin_trail_drops_a_coin_where_its_mover_starts_and_then_every_spacing()
    {
        GameObject coin = EngineHost.Prefab("TrailCoin");
        GameObject mover = null;
        EngineHost.Build(() =>
        {
            mover = new GameObject("Mover");
            mover.AddComponent<CreateCoinTrail>().CoinPrefab = coin;
        });

        foreach (float x in new[] { 0f, 3f, 6f, 11f, 12f })
        {
            mover.transform.position = new Vector3(x, 0);
            EngineHost.Frame();
        }

        Transform trail = GameObject.Find("Coin Trail").transform;
        Assert.Equal(new[] { 0f, 6f, 12f }, Enumerable.Range(0, trail.childCount).Select(i => trail.GetChild(i).position.x));
    }

    [Fact]
    public void The_coin_sequencer_starts_the_coin_animations_one_by_one_then_turns_off()
    {
        CoinAnimationSequencer sequencer = null;
        List<Animator> coins = new List<Animator>();
        Animator other = null;
        EngineHost.Build(() =>
        {
            sequencer = new GameObject("Coins").AddComponent<CoinAnimationSequencer>();
            for (int i = 0; i < 4; i++)
            {
                GameObject coin = Level.Child(sequencer.gameObject, "Coin");
                coin.layer = i < 3 ? 6 : 0;
                (i < 3 ? coins : new List<Animator>()).Add(other = coin.AddComponent<Animator>());
            }
        });

        List<int> running = new List<int>();
        for (int frame = 0; frame < 8; frame++)
        {
            EngineHost.Frame();
            running.Add(coins.Count(c => c.enabled));
        }

        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 3 }, running);
        Assert.True(other.enabled);
        Assert.False(sequencer.enabled);
    }

    [Fact]
    public void A_hard_hit_by_the_player_breaks_a_crate_into_boards_counts_it_and_releases_its_extra_balls()
    {
        PlayLevel();
        Physics2D.gravity = Vector2.zero;
        CrateScript crate = null;
        Collider2D ball = null;
        EngineHost.Build(() =>
        {
            crate = Collect.Crate(new Vector3(3, 4), Object.FindObjectOfType<FlingyCatsController>().RubberBallPrefab);
            ball = Collect.Body("Ball", new Vector3(2, 4), 1, "Player");
        });
        EngineHost.Frame();
        int lives = GameManager.numBalls;

        EngineHost.Touch(ball, crate.GetComponent<Collider2D>(), new Vector2(25, 0));
        EngineHost.Frame();

        BrokenBoardScript[] boards = Object.FindObjectsOfType<BrokenBoardScript>();
        Assert.InRange(boards.Length, 2, 4);
        Assert.All(boards, b => Assert.NotEqual(Vector2.zero, b.GetComponent<Rigidbody2D>().velocity));
        Assert.Equal(1, GameManager.cratesBusted);
        Assert.Null(crate.GetComponent<Rigidbody2D>());
        Assert.Null(crate.GetComponent<BoxCollider2D>());
        Assert.Null(crate.GetComponent<SpriteRenderer>());
        Assert.Null(GameObject.Find("Hook").GetComponent<HingeJoint2D>());
        Assert.Single(EngineHost.Played(crate.GetComponent<AudioSource>()));
        Assert.Equal(2, Object.FindObjectsOfType<ExtraBallScript>().Length);

        EngineHost.Frames(70);
        Assert.Equal(lives + 2, GameManager.numBalls);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData("Untagged", 2f, 11f, true)]
    [InlineData("SawBlade", 0.1f, 1f, true)]
    [InlineData("Player", 1f, 19f, false)]
    [InlineData("Player", 0f, 50f, false)]
    public void A_crate_breaks_past_mass_times_speed_or_to_a_saw_and_counts_only_for_the_player(string tag, float mass, float speed, bool breaks)
    {
        PlayLevel();
        CrateScript crate = null;
        Collider2D hitter = null;
        EngineHost.Build(() =>
        {
            crate = Collect.Crate(new Vector3(3, 4), null);
            hitter = Collect.Body("Hitter", new Vector3(2, 4), Mathf.Max(mass, 1), tag);
            if (mass == 0)
            {
                Object.DestroyImmediate(hitter.GetComponent<Rigidbody2D>());
            }
        });
        EngineHost.Frame();

        EngineHost.Touch(hitter, crate.GetComponent<Collider2D>(), new Vector2(speed, 0));
        EngineHost.Frame();

        Assert.Equal(breaks, crate.GetComponent<Rigidbody2D>() == null);
        Assert.Equal(breaks, Object.FindObjectsOfType<BrokenBoardScript>().Length > 0);
        Assert.Equal(0, GameManager.cratesBusted);
    }
}
