/*
 * Kills whatever lands on the death ground and lines its surface with copies of a rocky collider.
 * Once the player exists, one row of rocks centred on the player's x is raycast downward. Each
 * rock is placed on the highest tagged surface in its column, or disabled if there is none. Cats
 * are killed on contact unless they are riding a handlebar after the level is won. AliveTest
 * objects are killed, and fish are marked dead.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeathGroundCollision : MonoBehaviour {
	public GameObject RockyCollider;
	List<GameObject> rocks;
	float rockWidth;
	public int LayerToCheck = (int)GameManager.GameObjectLayers.DeathGroundLayer;
	public string TagToCheck = "DeathTerrain";

	LayerMask castMask;
	RaycastHit2D topHit;
	List<RaycastHit2D> hitInfo = new List<RaycastHit2D>();
	public int numRocks = 20;

	ContactFilter2D contactFilter;
	bool foundPlayer = false;

	/// <summary>
	/// Does nothing until the player is found; Update keeps retrying until then, so rocks are built
	/// exactly once.
	/// </summary>
	private void init() {
		if (RockyCollider != null) {
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if(player==null) return; // Player not in the scene yet. Trying again in Update.
			foundPlayer = true;
			rocks = new List<GameObject>();
			rocks.Add (RockyCollider);
			rockWidth = RockyCollider.GetComponent<SpriteRenderer> ().bounds.extents.x * 2f;
			// The original plus numRocks copies gives numRocks+1 rocks, 21 by default.
			for (int x = 0; x < numRocks; x++) {
				GameObject newRock = Instantiate(RockyCollider);
				rocks.Add(newRock);
			}
		
			// Only LayerToCheck is cast against.
			castMask = 0; //get rid of everything currently in layermask
			if (LayerToCheck >= 0) {
				castMask |= 1 << LayerToCheck;
			}
			contactFilter = new ContactFilter2D();
			contactFilter.SetLayerMask(castMask);

			// With 21 rocks halfRockNum is 11, so rock 0 lands 10.5 widths left of the player and
			// rock 20 lands 9.5 widths right, side by side.
			int halfRockNum = (rocks.Count+1)/2;
			float halfRockWidth = rockWidth * 0.5f;
			for (int i = 0; i < rocks.Count; i++) {
				
				float rockX = player.transform.position.x + (i - halfRockNum) * rockWidth + halfRockWidth;
				// Each column runs from 100 units above the player to 100 units below this object.
				Vector2 RockPosition = new Vector2(rockX, player.transform.position.y + 100f);
				Vector2 BottomDeathPosition = new Vector2(rockX, transform.position.y - 100f);
				int hits = Physics2D.Linecast(RockPosition, BottomDeathPosition, contactFilter, hitInfo);
				if (hits > 0) {
					bool foundTagged = false;
					for (int h = 0; h < hits; h++) {
						// When TagToCheck is set, hits on other tags are skipped.
						if (!string.IsNullOrEmpty(TagToCheck) && !hitInfo[h].collider.tag.Equals(TagToCheck)) continue;
						// Keeps the highest tagged hit in the column; foundTagged makes the first
						// one replace whatever topHit held from an earlier column.
						if (hitInfo[h].point.y > topHit.point.y || !foundTagged) {
							topHit = hitInfo[h];
							foundTagged = true;
						}
					}
					if (foundTagged) {
						// Sinks the rock half a unit below the surface and turns its up axis to
						// the surface normal.
						rocks[i].transform.position = topHit.point + new Vector2(0f,-.5f);
						rocks[i].transform.rotation = Quaternion.FromToRotation(new Vector3(0f,1f,0f), topHit.normal);
					} else {
						rocks[i].SetActive(false); //don't want some floating rocky colliders
					}

				} else {
					rocks[i].SetActive(false);
				}
			}
		}
	}

	void Start () {
		init();
	}

	void Update() {
		if(!foundPlayer) {
			init();
		}
	}

	void OnCollisionEnter2D(Collision2D collision) {
		GameObject hitObject = collision.gameObject;
		// The cat controller may sit on the hit object or on an ancestor of it.
		CatControllerScript CatController = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(hitObject)?.GetComponent<CatControllerScript>();
		bool riding = false;
		if(CatController != null){
			// Is the object handle bar bike thing and are they riding it.
			if (CatController.ConnectedHandleBar != null && GameManager.levelState == GameManager.LevelState.Success) {
				riding = true;
			} else {
				// kill
				CatController.KillCat(true);
			}
		}
		AliveTest aliveTest = hitObject.GetComponent<AliveTest>();
		if (aliveTest != null && aliveTest.enabled && !riding) {
			aliveTest.Kill(collision.relativeVelocity);
		}
		FishScript fishScript = hitObject.GetComponent<FishScript>();
		if (fishScript != null && fishScript.enabled) {
			// Fish are only flagged dead here.
			fishScript.isDead = true;
		}
	}
}
