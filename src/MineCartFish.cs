/*
 * Animates a fish-filled mine cart by cycling CartSprites every animationSpeed seconds, sometimes
 * dropping a single fish on a sprite step. It empties the whole load when the cart turns upside
 * down or EjectFish is called from outside. Emptying shows the sprite the renderer had before
 * Start and disables the component, which stops its Update and all further dropping.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MineCartFish : MonoBehaviour
{
    public GameObject FishPrefab;

    Sprite EmptyCartSprite;
    public List<Sprite> CartSprites;
    int cartSpriteIndex;
    SpriteRenderer spriteRenderer;

    public float animationSpeed;
    float lastAnimationTime;

    Rigidbody2D cartbody;

    public float ejectFishProbability = 0.015f;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // The renderer's initial sprite is kept as the empty-cart look before the loaded animation
        // takes over.
        EmptyCartSprite = spriteRenderer.sprite;
        spriteRenderer.sprite = CartSprites[0];

        cartbody = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        if(Time.time - lastAnimationTime >= animationSpeed)
        {
            cartSpriteIndex++;
            if(cartSpriteIndex > CartSprites.Count-1)
            {
                cartSpriteIndex = 0;
            }
            spriteRenderer.sprite = CartSprites[cartSpriteIndex];
            lastAnimationTime = Time.time;

            // Rolled once per sprite step, not per frame; with the default 0.015, about one step
            // in 67 drops a fish.
            if(Random.value <= ejectFishProbability)
            {
                ejectAFish(transform.position + new Vector3(0, 0.8f));
            }
        }

        // Cart tipped upside down: eject all the fish
        if(transform.up.y < 0f)
        {
            EjectFish(4f, 0.6f);
        }
    }

    void ejectAFish(Vector3 position)
    {
        GameObject newFish = ObjectPool.GetNewFish(FishPrefab, position + new Vector3(Random.Range(-0.1f, 1f), 0), Quaternion.identity);
        if (newFish != null)
        {
            Rigidbody2D fishbody = newFish.GetComponent<Rigidbody2D>();
            fishbody.AddForce(new Vector2(Random.Range(-1,1), Random.Range(1f, 2.5f)), ForceMode2D.Impulse);
            fishbody.AddTorque(Random.Range(-0.2f, 0.2f), ForceMode2D.Impulse);
        }
    }

    public void EjectFish(float fishLifeSpan = 20, float forceFactor = 1)
    {
        // cartbody is assigned in Start, so a call before Start has run does nothing.
        if(cartbody != null)
        {
            float minUpForce = 1f * forceFactor;
            float maxUpForce = 2f * forceFactor;
            float minSideForce = -1f * forceFactor;
            float maxSideForce = 1f * forceFactor;
            float minTorque = -0.2f * forceFactor;
            float maxTorque = 0.2f * forceFactor;

            // Integer Random.Range excludes the maximum, giving 10 to 19 fish; spacing
            // 0.7/(n×0.5), e.g. n = 14 gives 0.1, spreads them from −0.7 to +0.6 along the cart's
            // right axis.
            int maxNumFishInBasket = Random.Range(10, 20);
            float fishSpacing = 0.7f / (maxNumFishInBasket * 0.5f);

            for (int i = 0; i < maxNumFishInBasket; i++)
            {
                GameObject newFish = ObjectPool.GetNewFish(FishPrefab, transform.position + transform.right * (i - maxNumFishInBasket * 0.5f) * fishSpacing + transform.up * Random.Range(0.3f, 1.3f), Quaternion.identity);

                if (newFish != null)
                {
                    Rigidbody2D fishbody = newFish.GetComponent<Rigidbody2D>();
                    // The cart-velocity term is scaled by fish mass, so as an impulse it gives
                    // each fish the cart's velocity on top of the random push.
                    fishbody.AddForce((Vector2)(transform.up * Random.Range(minUpForce, maxUpForce) + new Vector3(cartbody.velocity.x, cartbody.velocity.y) * fishbody.mass + transform.right * Random.Range(minSideForce, maxSideForce)), ForceMode2D.Impulse);
                    fishbody.AddTorque(Random.Range(minTorque, maxTorque), ForceMode2D.Impulse);
                    newFish.GetComponent<FishScript>().LifeSpanOverride = fishLifeSpan;
                }
            }
            spriteRenderer.sprite = EmptyCartSprite;
            enabled = false;
        }
    }
}
