using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Spit = BossPathPointVars.SpitObjects;

/// <summary>J42 the boss fight, J43 the boss opening, J44 the bridge cutscene.</summary>
public class WaterBossTests : GameTest
{
    public WaterBossTests()
    {
        Physics2D.gravity = Vector2.zero;
    }

    /// <summary>A path: a container whose children, in order, are the points.</summary>
    static GameObject Path(string name, params (Vector3 at, Action<BossPathPointVars> set)[] points)
    {
        GameObject path = new GameObject(name);
        for (int i = 0; i < points.Length; i++)
        {
            BossPathPointVars vars = Level.Child(path, name + i, points[i].at).AddComponent<BossPathPointVars>();
            points[i].set?.Invoke(vars);
        }
        return path;
    }

    static (Vector3, Action<BossPathPointVars>) At(float x, float y, Action<BossPathPointVars> set = null) { return (new Vector3(x, y), set); }

    static Rigidbody2D Kinematic(GameObject go)
    {
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Kinematic;
        return body;
    }

    static GameObject Ball;

    /// <summary>The boss as its scene holds it: head with its spit location, jaw, hit box, sounds,
    /// what it spits, and the first, second, third and after-hit paths; with the launcher, camera,
    /// pointer controller and the dialog panel it looks up.</summary>
    static Water_boss Boss(GameObject path = null, Action<Water_boss> extra = null)
    {
        Water_boss boss = null;
        EngineHost.Build(() =>
        {
            GameObject cat = Level.CatPrefab();
            Ball = Level.BallPrefab(cat);
            Level.Controller(Ball, cat);
            new GameObject("Launcher").AddComponent<LauncherProperties>();
            GameObject canvas = new GameObject("ScoreCanvas");
            canvas.AddComponent<AudioSource>();
            Carnival.DialogPanel(canvas);

            GameObject root = new GameObject("Water_boss") { tag = "Boss" };
            root.transform.position = new Vector3(0, -5);
            root.AddComponent<Animator>();
            root.AddComponent<AudioSource>();
            Kinematic(root);
            root.AddComponent<CircleCollider2D>().radius = 2;
            GameObject head = Level.Child(root, "Water_monster_boss_head", new Vector3(2, 0));
            Kinematic(head);
            head.AddComponent<SpriteRenderer>();
            Level.Child(head, "SpitLocation", new Vector3(1, 0));
            GameObject jaw = Level.Child(root, "Water_monster_boss_jaw", new Vector3(2.5f, -0.5f));
            jaw.AddComponent<BoxCollider2D>().isTrigger = true;
            jaw.AddComponent<KillJawCollisions>();
            GameObject mid = Level.Child(root, "Water_monster_boss_mid");
            Kinematic(mid);
            mid.AddComponent<BoxCollider2D>().isTrigger = true;
            mid.AddComponent<Water_boss_hit>();
            Level.CameraHolder(head);

            boss = root.AddComponent<Water_boss>();
            foreach (string clip in new[] { "Roar", "BiteMiss", "BiteHit", "Pain1", "Pain2", "Pain3", "Explode", "Spit" })
            {
                typeof(Water_boss).GetField(clip).SetValue(boss, Level.Sound(clip));
            }
            boss.PufferPrefab = EngineHost.Prefab("Puffer", p =>
            {
                p.AddComponent<SpriteRenderer>();
                p.AddComponent<Rigidbody2D>();
                p.AddComponent<CircleCollider2D>();
                p.AddComponent<Animator>();
                p.AddComponent<AudioSource>();
                p.AddComponent<Puffer_squish>();
            });
            boss.RadiactiveBallPrefab = EngineHost.Prefab("RadioactiveBall", p =>
            {
                p.AddComponent<SpriteRenderer>();
                p.AddComponent<Rigidbody2D>();
                p.AddComponent<CircleCollider2D>();
                p.AddComponent<RadioactiveBallScript>().ExplosionPrefab = EngineHost.Prefab("Explosion");
            });
            boss.BossExplosionPrefab = EngineHost.Prefab("BossExplosion");
            boss.WaterBubblePrefab = EngineHost.Prefab("WaterBubble", p =>
            {
                p.AddComponent<Rigidbody2D>();
                p.AddComponent<WaterBubbleScript>();
            });
            GameObject loop = path ?? Path("Loop", At(0, -5), At(6, -5), At(6, -9));
            boss.FirstPathPoints = new List<GameObject> { loop };
            boss.SecondPathPoints = new List<GameObject> { loop };
            boss.ThirdPathPoints = new List<GameObject> { loop };
            boss.AfterHitPathPoints = Enumerable.Range(0, 3).Select(i => Path("AfterHit" + i, At(-4, -8), At(4, -8))).ToList();
            extra?.Invoke(boss);
        });
        return boss;
    }

    /// <summary>A live player ball entering the boss's hit box at this speed.</summary>
    static void HitWithBall(float speed)
    {
        GameObject ball = UnityEngine.Object.Instantiate(Ball, new Vector3(0, -3), Quaternion.identity);
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(speed, 0);
        EngineHost.Frame();
        EngineHost.Touch(ball.GetComponent<Collider2D>(), GameObject.Find("Water_monster_boss_mid").GetComponent<Collider2D>());
    }

    [Fact]
    public void Three_hits_from_fast_live_balls_each_anger_the_boss_and_the_third_kills_it_and_wins()
    {
        Water_boss boss = Boss();
        // A hit counts once afterHitAngryTime has passed since lastHitTime, -1 at first: the game's
        // clock is well past it when the fight starts, this run's starts at 0.
        EngineHost.Frames(600);
        for (int hit = 1; hit <= 3; hit++)
        {
            HitWithBall(15);
            Assert.Equal(hit, boss.numHits);
            Assert.Equal("Pain" + hit, EngineHost.Played(boss.GetComponent<AudioSource>()).Last().name);
            Assert.True(Carnival.Until(() => boss.lastHitTime < 0 || boss.numHits > 3, boss.afterHitAngryTime + 1));
        }

        Assert.True(Carnival.Until(() => GameManager.levelState == GameManager.LevelState.Success, 6));
        Assert.Equal(6, boss.numHits);
        Assert.True(boss.GetComponent<Animator>().GetBool("isDead"));
        Assert.NotNull(GameObject.Find("BossExplosion(Clone)"));
        Assert.Null(GameObject.Find("Water_monster_boss_head").transform.parent);
        Assert.Empty(EngineHost.Errors);
    }

    static void Step(int fixedSteps)
    {
        for (int i = 0; i < fixedSteps; i++)
        {
            EngineHost.Frame(0.02f);
        }
    }

    [Fact]
    public void The_boss_swims_each_point_at_its_speed_and_turning_and_spits_what_the_point_says()
    {
        Water_boss boss = Boss(Path("Loop",
            At(4, -5, v =>
            {
                v.rotationSpeed = 100;
                v.transform.rotation = Quaternion.Euler(0, 0, 30);
                v.BossAnimation = BossPathPointVars.BossAnimations.SwimLight;
                v.ObjectToShoot = Spit.Puffer;
                v.shotVelocityMin = v.shotVelocityMax = new Vector2(-3, 2);
                v.shotDelay = 0.1f;
            }),
            At(4, -1, v => v.ObjectToShoot = Spit.RadioactiveBall),
            At(0, -1, v => v.speed = 0.2f)));
        Step(3);
        Assert.Equal(new Vector3(0.4f, -5), boss.transform.position);
        Assert.Equal(30, boss.transform.eulerAngles.z, 3);
        Assert.Equal("Base Layer.Water_boss_swim_light", EngineHost.PlayedState(boss.GetComponent<Animator>()));

        Step(9);
        Assert.Equal(new Vector3(4, -5), boss.transform.position);
        Puffer_squish puffer = UnityEngine.Object.FindObjectOfType<Puffer_squish>();
        Assert.True(puffer.GetComponent<Rigidbody2D>().velocity.x < -2 && puffer.GetComponent<Rigidbody2D>().velocity.y > 1);
        Assert.Equal(boss.gameObject, puffer.GetComponent<ColliderRules>().colliderToIgnore);
        Assert.Contains(EngineHost.Played(boss.GetComponent<AudioSource>()), c => c.name == "Spit");

        Assert.True(Carnival.Until(() => boss.transform.position == new Vector3(0, -1), 1));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Puffer_squish>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<RadioactiveBallScript>());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_jaws_kill_a_cat_and_bite_and_spat_puffers_are_out_of_their_reach_for_0_3_s()
    {
        Water_boss boss = Boss(Path("Loop", At(0, -5, v => v.ObjectToShoot = Spit.Puffer), At(60, -5)));
        Collider2D jaw = GameObject.Find("Water_monster_boss_jaw").GetComponent<Collider2D>();
        Animator animator = boss.GetComponent<Animator>();
        Assert.True(Carnival.Until(() => UnityEngine.Object.FindObjectOfType<Puffer_squish>() != null, 1));
        Puffer_squish puffer = UnityEngine.Object.FindObjectOfType<Puffer_squish>();

        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw);
        Assert.Equal(20, puffer.lifeSpan);
        Assert.False(animator.GetBool("isBite"));
        EngineHost.Frames(20);
        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw);
        Assert.True(puffer.lifeSpan < 2);
        Assert.True(animator.GetBool("isBite"));
        EngineHost.Touch(puffer.GetComponent<Collider2D>(), jaw, default(Vector2), EngineHost.Contact.Exit);
        EngineHost.Frames(10);
        Assert.Equal("BiteMiss", boss.GetComponent<AudioSource>().clip.name);

        EngineHost.Frames(60);
        Assert.False(animator.GetBool("isBite"));
        CatControllerScript cat = UnityEngine.Object.Instantiate(Level.CatPrefab(), new Vector3(2, -5), Quaternion.identity).GetComponent<CatControllerScript>();
        EngineHost.Frame();
        EngineHost.Touch(GameManager.getDescendant(cat.gameObject, "Cat_body").GetComponent<Collider2D>(), jaw);
        EngineHost.Frames(10);
        Assert.True(cat.isDead);
        Assert.True(animator.GetBool("isBite"));
        Assert.Equal("BiteHit", boss.GetComponent<AudioSource>().clip.name);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Only_a_fast_live_ball_hurts_and_the_angry_boss_sinks_flashes_red_and_ignores_hits()
    {
        Water_boss boss = Boss();
        SpriteRenderer head = GameObject.Find("Water_monster_boss_head").GetComponent<SpriteRenderer>();
        EngineHost.Frames(600);
        HitWithBall(10);
        Assert.Equal(0, boss.numHits);

        HitWithBall(15);
        EngineHost.Frames(3);
        Assert.Equal(1, boss.numHits);
        Assert.Equal("Base Layer.Water_boss_hit", EngineHost.PlayedState(boss.GetComponent<Animator>()));
        HitWithBall(15);
        Assert.Equal(1, boss.numHits);

        Carnival.Until(() => false, 1.5f);
        Assert.Equal(1, head.color.r);
        Assert.True(head.color.g < 1);
        Assert.True(Carnival.Until(() => boss.transform.position == new Vector3(4, -8), 8));
        Assert.True(Carnival.Until(() => boss.lastHitTime < 0, 10));
        Assert.Equal(Color.white, head.color);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_roaring_boss_blows_up_to_100_bubbles_and_popped_ones_are_reused()
    {
        Water_boss boss = Boss(Path("Loop", At(0, -5, v => v.BossAnimation = BossPathPointVars.BossAnimations.Roar)));
        EngineHost.Frames(60);
        Assert.Contains(EngineHost.Played(boss.GetComponent<AudioSource>()), c => c.name == "Roar");
        WaterBubbleScript[] bubbles = UnityEngine.Object.FindObjectsOfType<WaterBubbleScript>();
        Assert.Equal(100, bubbles.Length);

        bubbles[0].Pop();
        Assert.False(bubbles[0].gameObject.activeSelf);
        EngineHost.Frame();
        Assert.True(bubbles[0].gameObject.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_boss_passing_the_rocks_sets_off_a_blast_and_the_scaffolds_decay_away()
    {
        List<GameObject> boards = new List<GameObject>();
        UnderwaterRocksBehavior rocks = null;
        Water_boss boss = Boss(null, b =>
        {
            GameObject scaffold = new GameObject("UnderwaterScaffold");
            for (int i = 0; i < 3; i++)
            {
                boards.Add(Level.Part(scaffold, "Board" + i, new Vector3(10 + i, -6)));
            }
            GameObject area = new GameObject("UnderwaterRocks");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            rocks = area.AddComponent<UnderwaterRocksBehavior>();
            rocks.UnderwaterScaffolds = new List<GameObject> { scaffold };
            rocks.ExplosionForce = 60;
            rocks.Explosion = EngineHost.Prefab("Explosion", e =>
            {
                e.AddComponent<AudioSource>();
                ExplosionBehavior blast = e.AddComponent<ExplosionBehavior>();
                blast.Explosions = new List<AudioClip> { Level.Sound("Boom") };
                blast.TagsToIgnore = new List<string>();
            });
        });
        EngineHost.Frames(2);
        EngineHost.Touch(boss.GetComponent<Collider2D>(), rocks.GetComponent<Collider2D>());
        EngineHost.Frame();

        Assert.False(rocks.enabled);
        Assert.All(boards, b => Assert.Equal(5, b.GetComponent<BrokenBoardScript>().AutoDamagePerSecond));
        Assert.Equal(60, GameObject.Find("Explosion(Clone)").GetComponent<ExplosionBehavior>().MaxExplosionForce);
        Assert.True(Carnival.Until(() => boards.All(b => b == null), 20));
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>Runs frames to the given time, noting each new line the dialog panel shows.</summary>
    static void RunTo(float time, List<string> said)
    {
        DialogScript dialog = Carnival.Panel("DialogPanel").GetComponent<DialogScript>();
        while (Time.time < time)
        {
            EngineHost.Frame();
            // A line is noted once the panel has taken its cue digits out.
            if (!string.IsNullOrEmpty(dialog.statement) && !char.IsDigit(dialog.statement[0]) && (said.Count == 0 || said.Last() != dialog.Speaker + ": " + dialog.statement))
            {
                said.Add(dialog.Speaker + ": " + dialog.statement);
            }
        }
    }

    [Fact]
    public void The_opening_tumbles_the_barrels_turns_the_water_green_kills_the_fish_and_says_its_lines_in_order()
    {
        Water water = null;
        List<Rigidbody2D> barrels = new List<Rigidbody2D>();
        FishScript fish = null;
        Puffer_squish puffer = null;
        Water_boss boss = Boss(null, b =>
        {
            b.enabled = false;
            GameObject music = new GameObject("MusicManager");
            music.AddComponent<AudioSource>();
            MusicManager manager = music.AddComponent<MusicManager>();
            manager.SpringBirds = Level.Sound("SpringBirds");
            manager.WaterBossMusic = Level.Sound("WaterBossMusic");
            Carnival.HangingCat(Level.CatPrefab(), new Vector3(-5, 2)).gameObject.AddComponent<CharacterDialog>();
            GameObject lake = new GameObject("Water");
            lake.AddComponent<SpriteRenderer>().color = Color.blue;
            Level.Child(lake, "WaterSurface").AddComponent<SpriteRenderer>().color = Color.blue;
            water = lake.AddComponent<Water>();
            for (int i = 0; i < 2; i++)
            {
                GameObject barrel = Level.Part(new GameObject("Barrels"), "ToxicBarrel", new Vector3(20 + i, 5), 0.5f, 0.8f);
                barrel.tag = "ToxicBarrel";
                barrels.Add(barrel.GetComponent<Rigidbody2D>());
            }
            GameObject swimmer = Level.Part(new GameObject("School"), "Fish", new Vector3(5, -3));
            swimmer.GetComponent<Rigidbody2D>().gravityScale = 0;
            swimmer.AddComponent<AudioSource>();
            fish = swimmer.AddComponent<FishScript>();
            fish.FishSprites = new List<Sprite> { Level.Sprite("Fish0"), Level.Sprite("Fish1") };
            puffer = UnityEngine.Object.Instantiate(b.PufferPrefab).GetComponent<Puffer_squish>();
            new GameObject("WaterBossChoreography").AddComponent<WaterBossChoreography>().ColorToChangeTo = Color.green;
        });
        List<string> said = new List<string>();
        RunTo(0.1f, said);
        Assert.Equal(GameManager.LevelState.PrePlaying, GameManager.levelState);
        Assert.All(barrels, b => Assert.True(b.velocity.x < -50 && b.velocity.y > 30));

        RunTo(4.5f, said);
        Assert.Equal(0.5f, water.GetCurrentWaterColor().g, 1);
        Assert.False(fish.isDead || boss.enabled);
        RunTo(6.5f, said);
        Assert.Equal(1, water.GetCurrentWaterColor().g, 1);
        Assert.Equal(0, water.GetCurrentWaterColor().b, 1);
        Assert.Equal(water.GetCurrentWaterColor(), GameObject.Find("WaterSurface").GetComponent<SpriteRenderer>().color);
        Assert.True(fish.isDead && fish.GetComponent<Rigidbody2D>().gravityScale < 0);
        Assert.True(puffer.lifeSpan < 7);
        Assert.True(boss.enabled);

        RunTo(11.5f, said);
        Assert.Equal(new[] { "Cat: YUM", "Cat: OH MAN", "WaterBoss: RAAAAAAAAAAAAAAA", "Cat: EEEEEEK" }, said.Select(l => l.Substring(0, l.IndexOfAny(new[] { '!', '.' }))));
        Assert.Contains(EngineHost.Played(boss.GetComponent<AudioSource>()), c => c.name == "Roar");
        Assert.Equal("WaterBossMusic", UnityEngine.Object.FindObjectOfType<MusicManager>().audioSource.clip.name);
        Assert.Equal(GameManager.LevelState.Playing, GameManager.levelState);
        Assert.True(UnityEngine.Object.FindObjectOfType<CharacterDialog>().enabled);
        Assert.Empty(EngineHost.Errors);
    }
}
