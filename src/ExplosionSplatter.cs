/*
 * On Start, spawns NumSplatters copies of Splatter at this position and pushes each one away as a
 * dynamic body.
 */
using UnityEngine;

public class ExplosionSplatter : MonoBehaviour {

	public int NumSplatters;
	public float ExplosionForce = 10f;

	public GameObject Splatter;

	void Start () {
		if (Splatter != null) {
		for (int i = 0; i < NumSplatters; i++) {
			GameObject newSplatter = GameObject.Instantiate(Splatter);
			newSplatter.transform.position = transform.position;
			Rigidbody2D rb = newSplatter.GetComponent<Rigidbody2D>();
			rb.bodyType = RigidbodyType2D.Dynamic;
			// Splits ExplosionForce between the axes so that |x|+|y| equals it, for example 10 as
			// 3 and 7, and then flips each sign at random.
			float x = Random.Range(0f, ExplosionForce);
			float y = ExplosionForce - x;
			float sign = Random.Range(0,2) > 0 ? 1f : -1f;
			x *= sign;
			sign = Random.Range(0,2) > 0 ? 1f : -1f;
			y *= sign;
			rb.AddForce(new Vector2(x,y));
		}
		}
	}
}
