/*
 * Destroys its GameObject once more than LifeSpan seconds have passed since Start.
 */
using UnityEngine;

public class DestroyTimer : MonoBehaviour {
	public float LifeSpan = 10f;
	private float startTime;

	void Start(){
		startTime = Time.time;
	}

	void Update(){
		if(Time.time - startTime > LifeSpan){
			Destroy (gameObject);
		}
	}
}
