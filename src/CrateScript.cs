/*
 * Makes a crate that smashes when hit hard enough or by a saw blade. On a break it frees every
 * joint tied to it and scatters pooled board pieces with random impulses. It can also spawn flung
 * balls and extra balls, shake the camera and play a sound whose volume follows the impact speed.
 * It then strips its own collider, renderer and body. Every collision, breaking or not, is first
 * passed to a listener event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class CrateCollisionEvent : UnityEvent<Collision2D>{};

public class CrateScript : MonoBehaviour {
	public float BreakForce = 20f;
	public int minBrokenBoards = 2;
	public int maxBrokenBoards = 5;
	public List<GameObject> BrokenBoards;
	public float MaxExplodeForce = 10f;
	public float MaxExplodeTorque = 30f;
	public bool SpawnLooseBall = false;
	public int NumLooseBallsToSpawn = 1;
	public bool SpawnExtraBall = false;
	public int NumExtraBallsToSpawn = 1;
	public GameObject BallPrefab;
	List<Joint2D> dependentJoints;
	Rigidbody2D crateBody;
	Sprite ballSprite;
	/// <summary>
	/// Declared with the generic event type, but filled with the serializable subclass above when
	/// it is empty.
	/// </summary>
	public UnityEvent<Collision2D> CrateCollisionEvent;
	bool blewUp = false;
	private AudioSource audioSource;

	// Use this for initialization
	void Start () {
		if(CrateCollisionEvent == null) CrateCollisionEvent = new CrateCollisionEvent();
		audioSource = GetComponent<AudioSource>();
		if (BallPrefab != null) {
			ballSprite = BallPrefab.GetComponent<SpriteRenderer>().sprite;
		}
		fillDependentJoints();
	}

	/// <summary>
	/// Scans the scene only once at Start, so joints created later are not destroyed when the crate
	/// breaks.
	/// </summary>
	void fillDependentJoints() {
		dependentJoints = new List<Joint2D>();
		crateBody = GetComponent<Rigidbody2D> ();
		foreach (Joint2D joint in Object.FindObjectsOfType<Joint2D> ()) {
			// A joint counts if it is attached to the crate's body from either side.
			if (joint.connectedBody == crateBody || joint.GetComponent<Rigidbody2D> () == crateBody) { // .connectedBody is supposed to get the attached body if attached to this joint, but it doesnt seem to be doing that for HingeJoint2D or SpringJoint2D
				dependentJoints.Add(joint);
			}
		}
	}

	/// <summary>
	/// blewUp makes the break happen once; afterwards collisions are ignored entirely, including
	/// the event.
	/// </summary>
	void OnCollisionEnter2D(Collision2D collision){
		if(blewUp){
			return;
		}
		if(CrateCollisionEvent == null) CrateCollisionEvent = new CrateCollisionEvent();
		CrateCollisionEvent.Invoke(collision);
		
		if (collision.rigidbody != null) {
			// A break needs a hit from a body with a Rigidbody2D, so static colliders never break
			// the crate. The hit counts if relative speed times the other body's mass exceeds
			// BreakForce: for example 5 units/s against mass 5 gives 25 > 20. A hit from an object
			// tagged "SawBlade" always counts.
			if (collision.relativeVelocity.magnitude * collision.rigidbody.mass > BreakForce || collision.gameObject.tag == "SawBlade") {
				foreach (Joint2D joint in dependentJoints) {
					Destroy (joint);
				}
				if(collision.gameObject.tag == "Player"){
					GameManager.cratesBusted++;
				}
				blewUp = true;
				
				if (EZCameraShake.CameraShaker.Instance != null) {
					EZCameraShake.CameraShaker.Instance.ShakeOnce(.8f, 8f, .1f, .5f);
				}
				foreach (GameObject brokenBoard in BrokenBoards) {
					// The integer Random.Range excludes its maximum. Because of that, each entry
					// yields between minBrokenBoards and maxBrokenBoards-1 pieces, 2 to 4 with the
					// defaults.
					for (int i = 0; i < Random.Range(minBrokenBoards, maxBrokenBoards); i++) {
						//spawn some smashed cubes where I used to be.
						Vector3 cubeBounds = GetComponent<SpriteRenderer>().bounds.extents;
						// Each piece starts at a random point inside the crate sprite's bounds.
						Vector3 cubePos = new Vector3(transform.position.x + Random.Range(-cubeBounds.x,cubeBounds.x), 
							transform.position.y + Random.Range(-cubeBounds.y,cubeBounds.y), transform.position.z);
						var boardBit = ObjectPool.GetNewBrokenBoard(brokenBoard, cubePos, transform.rotation);
						Rigidbody2D boardRb = boardBit.GetComponent<Rigidbody2D>();
						boardRb.AddForce(new Vector2(Random.Range(-MaxExplodeForce,MaxExplodeForce),Random.Range(-MaxExplodeForce,MaxExplodeForce)),ForceMode2D.Impulse);
						boardRb.AddTorque(Random.Range(-MaxExplodeTorque,MaxExplodeTorque),ForceMode2D.Impulse);
					}
				}
				if (SpawnLooseBall) {
					for (int i = 0; i < NumLooseBallsToSpawn; i++) {
						//spawn a ball that gets smashed out
						GameObject Ball = GameObject.Instantiate(BallPrefab);
						Ball.GetComponent<FlingBall>().SetIsFlinged();
						Ball.transform.position = transform.position;
						Rigidbody2D rb = Ball.GetComponent<Rigidbody2D>();
						// Loose balls get up to twice the board impulse on each axis.
						float maxExpforce = MaxExplodeForce*2;
						rb.AddForce(new Vector2(Random.Range(-maxExpforce,maxExpforce),Random.Range(-maxExpforce,maxExpforce)),ForceMode2D.Impulse);
						rb.AddTorque(Random.Range(-MaxExplodeTorque,MaxExplodeTorque),ForceMode2D.Impulse);
					}
				}
				if(SpawnExtraBall){
					for(int i = 0; i < NumExtraBallsToSpawn; i++) {
						// Extra balls are built from scratch rather than from the prefab, using
						// only its sprite.
						GameObject ballObj = new GameObject("ExtraBall");
						ExtraBallScript ball = ballObj.AddComponent<ExtraBallScript>();
						ball.ballSprite = ballSprite;
						// Each extra ball is offset diagonally by its index: ball 0 sits on the
						// crate and ball 1 one unit right and one unit down.
						ballObj.transform.position = this.transform.position + new Vector3(i,-i);
						ball.startPosition = this.transform.position + new Vector3(i,-i);
					}
				}
				if(audioSource != null){
					// Volume follows impact speed, so 10 units/s gives 0.5.
					audioSource.volume = collision.relativeVelocity.magnitude * 0.05f;
					audioSource.Play();
				}
				// remove these components
				Destroy(GetComponent<BoxCollider2D>());
				Destroy(GetComponent<SpriteRenderer>());
				Destroy(GetComponent<Rigidbody2D>());
			}
		}
	}
}
