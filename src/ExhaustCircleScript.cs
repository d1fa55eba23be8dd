using UnityEngine;

/// <summary>
/// for the explosions that make the jumpRing and in addition to this jump Ring prefab script
/// </summary>
public class ExhaustCircleScript : MonoBehaviour {

	// starting temperature of the circle
	private float Temperature = 650.0f;

	// kelvin per second... This is the rate that the temperature deducts by.
	private float coolingRate = 1000.0f;

	//starting temperature
	private float startTemp;

	// the sprite we shall be altering.
	private SpriteRenderer spriteRenderer;

	//inner sprite (has two sprites we will sort of alter to make this effect look half decent)
	private SpriteRenderer innerSpriteRenderer;

	private Color origSpriteColor, origInnerSpriteColor;

	private Vector3 origScale;

	private float timeRevived;

	// Use this for initialization
	void Start () {
		spriteRenderer = GetComponent<SpriteRenderer> ();
		origSpriteColor = spriteRenderer.color;
		innerSpriteRenderer = transform.GetChild (0).GetComponent<SpriteRenderer> ();
		origInnerSpriteColor = innerSpriteRenderer.color;
		startTemp = Temperature;
		origScale = transform.localScale;
		timeRevived = Time.fixedTime;
	}
	
	// Update is called once per frame
	void Update () {
		//simple code to controll the temperature. KELVIN
		// if we are cool enough, make it transparent then dispose slowly.
		if(Temperature <= 0.0f) {
			// Fades out by 0.01 alpha per frame, so fade time depends on frame rate.
			float alpha = spriteRenderer.color.a - 0.01f;
			if (alpha <= 0.0f) {
				// Reset before going back into the pool, so the next use starts hot and at
				// original scale.
				Revive ();
				ObjectPool.ExhaustCircles.Enqueue (this.gameObject);
				this.gameObject.SetActive (false);
				return;
			} else {
				spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, alpha);
				return;
			}
		}
		
		// Cooling is timed from the last revival, not summed per frame, so frame rate does not
		// affect it.
		Temperature = startTemp - (Time.fixedTime - timeRevived) * coolingRate;

		float tempRatio = Temperature / startTemp; // get ratio between temps, this always needs to be 1 or below 1.
		// Inverse of the temperature ratio: the ring brightens and grows as it cools, e.g. at a
		// fifth of the start temperature it is five times the size.
		float growthRatio = 1.0f / tempRatio;
		
		// make transparency decrease at same rate as cooling rate
		spriteRenderer.color = new Color(origSpriteColor.r * growthRatio, origSpriteColor.g * growthRatio, origSpriteColor.b * growthRatio, origSpriteColor.a * tempRatio);
		innerSpriteRenderer.color = new Color(origInnerSpriteColor.r * growthRatio, origInnerSpriteColor.g * growthRatio, origInnerSpriteColor.b * growthRatio, origInnerSpriteColor.a * tempRatio);

		// limit to be only 5 times original scale
		if (growthRatio > 5.0f) {
			growthRatio = 5.0f;
			Temperature = 0.0f;
		}

		transform.localScale = origScale * growthRatio;//tiny bit of growth.
	}

	private void Revive() {
		timeRevived = Time.fixedTime;
		Temperature = startTemp;
		// Colours and scale are restored only after Start has cached them.
		if (spriteRenderer != null && innerSpriteRenderer != null) {
			spriteRenderer.color = origSpriteColor;
			innerSpriteRenderer.color = origInnerSpriteColor;
			transform.localScale = origScale;
		}
	}

	/// <summary>
	/// Sets the start temperature and cooling rate for the next burst and restarts it at once.
	/// </summary>
	public void SetTemperature(float temp, float coolRate) {
		startTemp = temp;
		coolingRate = coolRate;
		Revive ();
	}
}
