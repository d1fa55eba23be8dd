using UnityEngine;

/// <summary>
/// Builders for the rides, builders and props tests: the objects their scenes hold, under the names
/// the scripts look them up by.
/// </summary>
public static class Rides
{
    /// <summary>The player's cat in the level, with the input controller it reads.</summary>
    public static CatControllerScript Cat(Vector3 position)
    {
        GameObject prefab = Level.CatPrefab();
        Level.Controller(Level.BallPrefab(prefab), prefab);
        return Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<CatControllerScript>();
    }

    public static Collider2D Body(GameObject cat)
    {
        return GameManager.getDescendant(cat, "Cat_body").GetComponent<Collider2D>();
    }

    /// <summary>A solid collider on a layer, with a static body when asked.</summary>
    public static Collider2D Ground(string name, Vector3 position, int layer = 0, bool body = false)
    {
        GameObject ground = new GameObject(name);
        ground.transform.position = position;
        ground.layer = layer;
        if (body)
        {
            ground.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        }
        return ground.AddComponent<BoxCollider2D>();
    }

    public static GameObject ExhaustPrefab()
    {
        return EngineHost.Prefab("ExhaustCircle", ring =>
        {
            ring.AddComponent<SpriteRenderer>();
            Level.Child(ring, "Inner").AddComponent<SpriteRenderer>();
            ring.AddComponent<Rigidbody2D>();
            ring.AddComponent<ExhaustCircleScript>();
        });
    }

    /// <summary>A driven wheel on its own axle; with a rope it hangs the handlebar a cat grabs
    /// (the rope's top knot is then the axle).</summary>
    public static WheelController Wheel(GameObject parent, string name, Vector3 position, bool rope = true)
    {
        GameObject wheel = Level.Child(parent, name, position);
        wheel.layer = (int)GameManager.GameObjectLayers.WheelLayer;
        wheel.AddComponent<SpriteRenderer>().sprite = Level.Sprite("Wheel");
        wheel.AddComponent<Rigidbody2D>();
        wheel.AddComponent<CircleCollider2D>();
        if (rope)
        {
            StandardRopeScript ropeScript = wheel.AddComponent<StandardRopeScript>();
            ropeScript.TopAnchor = wheel.GetComponent<Rigidbody2D>();
            ropeScript.TopKnot = Level.Sprite("TopKnot", 0.2f, 0.2f);
            ropeScript.Link = Level.Sprite("Link", 0.1f, 0.3f);
            ropeScript.HandleBar = Level.Sprite("Handlebar", 0.8f, 0.1f);
            ropeScript.NumLinks = 2;
            ropeScript.OddsToSpawnCat = 0;
        }
        wheel.AddComponent<WheelCollision>();
        WheelController controller = wheel.AddComponent<WheelController>();
        controller.hasMotor = controller.jumpable = true;
        controller.ForwardMotorSpeed = -800;
        controller.ReverseMotorSpeed = 600;
        controller.ForwardMaxMotorTorque = controller.ReverseMaxMotorTorque = 1000;
        controller.ExhaustCircle = ExhaustPrefab();
        if (!rope)
        {
            controller.Axle = Level.Child(parent, name + "Axle", position);
            controller.Axle.AddComponent<Rigidbody2D>();
        }
        return controller;
    }

    /// <summary>A cat at a wheel's handlebar: it grabs it on the contact, on its next step.</summary>
    public static void Grab(CatControllerScript cat, GameObject anchor, string bar = "handleBar")
    {
        EngineHost.Touch(GameManager.getDescendant(anchor, bar).GetComponent<Collider2D>(), Body(cat.gameObject), Vector2.one);
        EngineHost.Frames(2);
    }

    public static void Key(KeyCode key, int frames)
    {
        EngineHost.SetKey(key, true);
        EngineHost.Frames(frames);
        EngineHost.SetKey(key, false);
        EngineHost.Frames(4);
    }

    /// <summary>A mine cart: two wheels on wheel joints, a wheel-spin sound and the handlebar its
    /// rider holds.</summary>
    public static MineCartRiderScript Cart(Vector3 position)
    {
        GameObject cart = new GameObject("MineCart");
        cart.transform.position = position;
        cart.AddComponent<SpriteRenderer>().sprite = Level.Sprite("MineCart", 1.4f, 0.8f);
        cart.AddComponent<Rigidbody2D>().inertia = 50;
        cart.AddComponent<BoxCollider2D>().size = new Vector2(1.4f, 0.8f);
        cart.AddComponent<AudioSource>().loop = true;
        for (int i = 0; i < 2; i++)
        {
            GameObject wheel = Level.Part(cart, "Cart_Wheel" + i, new Vector3(i - 0.5f, -0.4f));
            cart.AddComponent<WheelJoint2D>().connectedBody = wheel.GetComponent<Rigidbody2D>();
        }
        GameObject bar = Level.Handlebar();
        bar.transform.parent = cart.transform;
        bar.transform.localPosition = new Vector3(0, 0.6f);
        bar.GetComponent<HandleBarCollision>().Anchor = cart;
        return cart.AddComponent<MineCartRiderScript>();
    }

    public static MineCartFish FishLoad(GameObject cart)
    {
        MineCartFish load = cart.AddComponent<MineCartFish>();
        load.CartSprites = new System.Collections.Generic.List<Sprite> { Level.Sprite("Fish1"), Level.Sprite("Fish2") };
        load.animationSpeed = 0.1f;
        load.ejectFishProbability = 0;
        load.FishPrefab = EngineHost.Prefab("Fish", fish =>
        {
            fish.AddComponent<SpriteRenderer>();
            fish.AddComponent<Rigidbody2D>();
            fish.AddComponent<BoxCollider2D>();
            fish.AddComponent<FishScript>().FishSprites = new System.Collections.Generic.List<Sprite> { Level.Sprite("Fish") };
        });
        ObjectPool.Fish.Clear();
        ObjectPool.TotalFishCount = 0;
        return load;
    }
}
