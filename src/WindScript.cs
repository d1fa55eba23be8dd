/*
 * Keeps a contiguous row of wind boxes across the background camera's view plus a margin, drifting
 * them sideways and recycling them. Start caches the view edges and box width, then
 * generateWindBoxes centres this object on the camera and fills or trims the row. Update rebuilds
 * when the left view edge moves, then drifts every box and moves one box past maxX to the left
 * end. Box positions are local to this object, so minX and maxX are kept relative to the camera x.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindScript : MonoBehaviour {

	/// <summary>
	/// The prefab needs a BoxCollider2D, whose size sets the box spacing, and a WindBoxScript.
	/// </summary>
	public GameObject WindBoxPrefab;
	public List<GameObject> WindBoxes;

	public Vector2 MinWindSpeed;
	public Vector2 MaxWindSpeed;

	public Vector3 MinRotationSpeed;
	public Vector3 MaxRotationSpeed;

	/// <summary>
	/// Box-sized areas outside the view: the left one starts two box widths past the left edge, the
	/// right one starts one width past the right edge, and both are vertically centred on the
	/// camera.
	/// </summary>
	public Rect LeftBoxRect, RightBoxRect;

	private Vector2 boxSize;
	/// <summary>
	/// Local-x limits: the view edges widened by two box widths and shifted by the camera x.
	/// </summary>
	private float minX, maxX;

	private float screenTop, screenBottom, screenLeft, screenRight;
	private Camera camera;

	public float DriftSpeed = 1;

	private float lastTimeGeneratedWindboxes;

	void Start () {
		camera = GameManager.getDescendant(Camera.main.gameObject, "BackgroundCamera1").GetComponent<Camera>();

		screenLeft = camera.ViewportToWorldPoint(new Vector3(0, 0)).x;
        screenRight = camera.ViewportToWorldPoint(new Vector3(1, 0)).x;
        screenTop = camera.ViewportToWorldPoint(new Vector3(0, 1)).y;
        screenBottom = camera.ViewportToWorldPoint(new Vector3(0, 0)).y;
		boxSize = WindBoxPrefab.GetComponent<BoxCollider2D>().size;

		minX = screenLeft - boxSize.x * 2 - camera.transform.position.x;
		maxX = screenRight + boxSize.x * 2 - camera.transform.position.x;

		WindBoxes = new List<GameObject>();

		generateWindBoxes();

		// Left box
        LeftBoxRect = new Rect(new Vector2(screenLeft - boxSize.x * 2, camera.transform.position.y - boxSize.y * 0.5f), boxSize);
        RightBoxRect = new Rect(new Vector2(screenRight + boxSize.x, camera.transform.position.y - boxSize.y * 0.5f), boxSize);
	}

	private void generateWindBoxes() {
		transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y, transform.position.z);

		minX = screenLeft - boxSize.x * 2 - camera.transform.position.x;
		maxX = screenRight + boxSize.x * 2 - camera.transform.position.x;

		// Find extremes
		GameObject leftBox = null, rightBox = null;
		foreach (GameObject box in WindBoxes) {
			if (leftBox == null || box.transform.localPosition.x < leftBox.transform.localPosition.x) leftBox = box;
			if (rightBox == null || box.transform.localPosition.x > rightBox.transform.localPosition.x) rightBox = box;
		}

		// Example: a view of -5..5 with box width 2 and the camera at 0 gives minX -9. A leftmost
		// box below -15 is trimmed together with the rightmost one. A leftmost box above -9 gets a
		// neighbour added at each end. Each case recurses until the leftmost box lies in -15..-9.
		if (leftBox != null && leftBox.transform.localPosition.x < minX - boxSize.x * 3) {// So far off to the left that it should be removed and generateWindBoxes should be called again
			// Remove takes effect immediately while Destroy waits until the end of the frame, so
			// the recursive call already sees the shorter list.
			WindBoxes.Remove(leftBox);
			Destroy(leftBox);
			WindBoxes.Remove(rightBox);
			Destroy(rightBox);
			generateWindBoxes();
		}
		else if (leftBox != null && leftBox.transform.localPosition.x > minX) {// We need to add more boxes off the left and call generateWindBoxes again
			instantiateWindBox(leftBox.transform.localPosition - new Vector3(boxSize.x, 0));
			instantiateWindBox(rightBox.transform.localPosition + new Vector3(boxSize.x, 0));
			generateWindBoxes();
		}
		else if (leftBox == null) {// Generate the boxes
			// With an empty list the row is filled one box per width; the example numbers give 9
			// boxes at -9, -7, …, 7.
			for (float x = screenLeft - boxSize.x * 2; x < screenRight + boxSize.x * 2; x += boxSize.x) {
				instantiateWindBox(new Vector3(x - transform.position.x, 0, 0));
			}
		}
	}

	private void instantiateWindBox(Vector3 location) {
		GameObject newBox = Instantiate(WindBoxPrefab);
		newBox.transform.parent = transform;
		newBox.layer = gameObject.layer;
		newBox.transform.localPosition = location;

		WindBoxScript script = newBox.GetComponent<WindBoxScript>();
		// Each axis is drawn independently within its own min and max.
		script.WindVectors = new Vector2(
			Random.Range(MinWindSpeed.x, MaxWindSpeed.x),
			Random.Range(MinWindSpeed.y, MaxWindSpeed.y));
		script.WindRotationVectors = new Vector3(
			Random.Range(MinRotationSpeed.x, MaxRotationSpeed.x),
			Random.Range(MinRotationSpeed.y, MaxRotationSpeed.y),
			Random.Range(MinRotationSpeed.z, MaxRotationSpeed.z));

		WindBoxes.Add(newBox);
	}

	private void Update() {
		
		// Check if the screen size has increased/changed
		if (screenLeft != camera.ViewportToWorldPoint(new Vector3(0, 0)).x) {
			// Only the left edge is compared, so horizontal camera movement also triggers a
			// rebuild, not just a size change.
			screenLeft = camera.ViewportToWorldPoint(new Vector3(0, 0)).x;
	        screenRight = camera.ViewportToWorldPoint(new Vector3(1, 0)).x;
	        screenTop = camera.ViewportToWorldPoint(new Vector3(0, 1)).y;
	        screenBottom = camera.ViewportToWorldPoint(new Vector3(0, 0)).y;

	        generateWindBoxes();
	        LeftBoxRect = new Rect(new Vector2(screenLeft - boxSize.x * 2, camera.transform.position.y - boxSize.y * 0.5f), boxSize);
	        RightBoxRect = new Rect(new Vector2(screenRight + boxSize.x, camera.transform.position.y - boxSize.y * 0.5f), boxSize);
		}

		// Drift the boxes, and save some reference values
		GameObject rightBox = null, leftBox = null;
		// Drifting uses a two-argument Vector3, which resets z to 0. If several boxes reach maxX,
		// only the last one in list order is recycled this frame.
		foreach (GameObject box in WindBoxes) {
			// Drift the boxes
			box.transform.localPosition = new Vector3(box.transform.localPosition.x + DriftSpeed * Time.deltaTime, box.transform.localPosition.y);
			// Make sure the boxes move around to stay in view
			if (box.transform.localPosition.x >= maxX) rightBox = box;
			if (leftBox == null || box.transform.localPosition.x < leftBox.transform.localPosition.x) leftBox = box;
		}
		// The recycled box is placed one width left of the current leftmost, so the row stays
		// contiguous without creating new objects.
		if (rightBox != null) rightBox.transform.localPosition = new Vector3(leftBox.transform.localPosition.x - boxSize.x, rightBox.transform.localPosition.y);
	}
}
