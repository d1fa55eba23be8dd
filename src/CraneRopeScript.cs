using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a chain of link bodies hanging from this object's Rigidbody2D at RopeAngle, optionally
/// ending in a wrecking ball, and lengthens or shortens it at the anchor end when NumLinks changes.
/// </summary>
public class CraneRopeScript : MonoBehaviour {
	//editor simple properties visible to Unity Editor designer
	public string NameTag = "";
	public Vector2 AnchorOffset; // offsets anchor from bottom center of rope sprite
	public Sprite Link;
	public float LinkMass = .2f;
	public float RopeAngle = 270;
	/// <summary>
	/// At or below 0.01, links after the first are welded with FixedJoint2D instead of limited
	/// hinges.
	/// </summary>
	public float JointAngleLimits = .13f;
	public int NumLinks;
	int prevNumLinks;

	List<GameObject> links;

	public GameObject WreckingBall;
	public Vector2 WreckingBallOffset;

	float linkDistance;

	void Start(){
		prevNumLinks = NumLinks;
		GenerateLinks(false);
	}

	void DestroyChildren(bool immediate, List<GameObject> excluded) { //delete any children with a nametag
		// Iterates backwards so removing a child does not shift the indices still to be visited.
		for (int i = gameObject.transform.childCount-1;i>=0;i--) { //to avoid hell with destroying children, go backwards through the list
			GameObject child = gameObject.transform.GetChild(i).gameObject;
			// Only children whose names start with NameTag are removed, so other children survive
			// regeneration.
			if (!excluded.Contains(child) && child.name.StartsWith(NameTag)) {
				if (immediate) { // wouldnt be used at runtime
					DestroyImmediate(child);
				} else {
					Destroy (child);
				}
			}
		}
	}

	public void SetAngleLimits(float newAngleLimits) {
		JointAngleLimits = newAngleLimits;
		JointAngleLimits2D jointLimits = new JointAngleLimits2D { min = -JointAngleLimits, max = JointAngleLimits };
		for (int i = gameObject.transform.childCount-1;i>=0;i--) {
			GameObject child = gameObject.transform.GetChild(i).gameObject;
			if (child.name.Contains("link")) {
				HingeJoint2D hinge = child.GetComponent<HingeJoint2D>();
				if (hinge != null) {
					hinge.limits = jointLimits;
				}
			}
		}
	}

	public void GenerateLinks(bool immediate) { //public so can be called from the custom editor or externally
		try
		{
			// Skips generation for objects not in a loaded scene; any exception from the check
			// also aborts.
			if (gameObject == null || string.IsNullOrEmpty(gameObject.scene.name)) return;
		}
		catch
		{
			return;
		}
		
		List<GameObject> excluded = new List<GameObject> ();
		DestroyChildren(immediate, excluded); //delete any children 

		links = new List<GameObject>();
		Vector3 rotation = new Vector3 (0f, 0f, RopeAngle+90);
		JointAngleLimits2D jointLimits = new JointAngleLimits2D { min = -JointAngleLimits, max = JointAngleLimits }; 

		SpriteRenderer anchorSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		Rigidbody2D prevBody = gameObject.GetComponent<Rigidbody2D>();

		float anchorRadians = RopeAngle * Mathf.Deg2Rad; // convert to radians

		// generate rope links
		for (int l = 0; l < NumLinks-1; l++) {
			GameObject link = new GameObject(NameTag+"link"+l.ToString());
			links.Add(link);
			link.transform.parent = gameObject.transform;
			link.layer = gameObject.layer;
			// Each link sorts one step behind the previous so the chain draws under the anchor.
			SpriteRenderer linkSpriteRenderer = link.AddComponent<SpriteRenderer>(); linkSpriteRenderer.sprite = Link; linkSpriteRenderer.sortingOrder = anchorSpriteRenderer.sortingOrder - (l+1);
			Rigidbody2D linkBody = link.AddComponent<Rigidbody2D>(); linkBody.mass = LinkMass;
			// linkDistance is still whatever it held before (zero on the first run) when link 0 is
			// placed, so link 0 sits at the anchor plus AnchorOffset.
			Vector2 linkPosOff = new Vector2 (Mathf.Cos(anchorRadians) * linkDistance + prevBody.position.x + (l == 0 ? AnchorOffset.x : 0f),
				Mathf.Sin(anchorRadians) * linkDistance + prevBody.position.y + (l == 0 ? AnchorOffset.y : 0f));
			link.transform.position = new Vector3(linkPosOff.x, linkPosOff.y, 0f);
			link.transform.eulerAngles = rotation;
			if (l == 0) {
				HingeJoint2D hj = link.AddComponent<HingeJoint2D>(); hj.connectedBody = prevBody;
				// The joint to the anchor is unlimited so the whole rope can swing freely.
				hj.useLimits = false;
			} else {
				if (JointAngleLimits < .01f) {
					FixedJoint2D fj = link.AddComponent<FixedJoint2D>(); fj.connectedBody = prevBody;
				} else {
					HingeJoint2D hj = link.AddComponent<HingeJoint2D>(); hj.connectedBody = prevBody;
					hj.useLimits = true; hj.limits = jointLimits;
				}
			}
			prevBody = linkBody;
			// Link spacing in world units is the sprite height minus 3 pixels of overlap, e.g. a
			// 32 px sprite at 100 px per unit gives 0.29.
			linkDistance = Link.rect.height / Link.pixelsPerUnit - 3f/Link.pixelsPerUnit;
		}

		if (WreckingBall != null) {
			WreckingBall.transform.position = prevBody.position + WreckingBallOffset;
			WreckingBall.transform.eulerAngles = new Vector3(0f,0f,RopeAngle);
			// The ball is pinned at WreckingBallOffset to the last link's origin, and the joint is
			// added again on every regeneration.
			HingeJoint2D hj = WreckingBall.AddComponent<HingeJoint2D>(); hj.autoConfigureConnectedAnchor = false; hj.anchor = WreckingBallOffset; hj.connectedAnchor = new Vector2(0f,0f);
			hj.connectedBody = prevBody;
			hj.useLimits = true; hj.limits = jointLimits;
		}
	}

	void Update () {
		//if too long or too short, adjust links
		if (NumLinks > prevNumLinks) {
			// Grows by one per frame: the new link is a clone of link 0, spliced in between link 0
			// and the anchor body, so the anchor-side joint must be a HingeJoint2D.
			GameObject linkCopy = GameObject.Instantiate(links[0]);
			linkCopy.name = links[0].name;
			linkCopy.transform.parent = links[0].transform.parent;
			
			// remove any hinge joints on the copy
			foreach (HingeJoint2D joint in linkCopy.GetComponents<HingeJoint2D> ()) {
				// Destroy is deferred to the end of the frame, so the clone briefly holds both the
				// old and new hinge.
				Destroy(joint);
			}

			linkCopy.transform.position = links[0].transform.position;

			// Attach 0 to copy and copy to connected body.
			HingeJoint2D link0HingeJoint = links[0].GetComponent<HingeJoint2D>();
			Rigidbody2D connectedBody = link0HingeJoint.connectedBody;
			// Manual anchors are set because auto-configuration would lock in the current,
			// overlapping positions.
			link0HingeJoint.autoConfigureConnectedAnchor = false;
			link0HingeJoint.connectedBody = linkCopy.GetComponent<Rigidbody2D>();
			link0HingeJoint.anchor = new Vector2 (0, linkDistance);
			link0HingeJoint.connectedAnchor = Vector2.zero;
			link0HingeJoint.useLimits = true;
			JointAngleLimits2D jointLimits = new JointAngleLimits2D { min = -JointAngleLimits, max = JointAngleLimits }; 
			link0HingeJoint.limits = jointLimits;
			HingeJoint2D newHingeJoint = linkCopy.AddComponent<HingeJoint2D> ();
			newHingeJoint.autoConfigureConnectedAnchor = false;
			newHingeJoint.connectedBody = connectedBody;
			newHingeJoint.anchor = new Vector2 (0, linkDistance);
			newHingeJoint.connectedAnchor = Vector2.zero;
			// Like link 0's when generated, the joint to the anchor is unlimited.
			newHingeJoint.useLimits = false;
			newHingeJoint.limits = jointLimits;

			links.Insert(0, linkCopy);
			prevNumLinks += 1;

		} else if (NumLinks < prevNumLinks) {
			HingeJoint2D link0HingeJoint = links[0].GetComponent<HingeJoint2D>();
			HingeJoint2D link1HingeJoint = links[1].GetComponent<HingeJoint2D>();
			if (link1HingeJoint == null) { // a welded link 1 trades its weld for a hinge
				Destroy(links[1].GetComponent<FixedJoint2D>());
				link1HingeJoint = links[1].AddComponent<HingeJoint2D>();
			}
			// Shrinks by one per frame: link 1 takes link 0's pose and its unlimited anchor
			// connection before link 0 is removed; needs at least two links.
			links[1].transform.SetPositionAndRotation(links[0].transform.position, links[0].transform.rotation);
			link1HingeJoint.connectedBody = link0HingeJoint.connectedBody;
			link1HingeJoint.useLimits = false;
			Destroy (links [0]);
			links.RemoveAt(0);
			prevNumLinks -= 1;
		}

		// Turns off auto connected anchors once they have been computed, so later link changes do
		// not reset them; link 0 is the one link always on a hinge, the others may be welded.
		if (links.Count > 1 && links [0].GetComponent<HingeJoint2D> ().autoConfigureConnectedAnchor) {
			foreach (GameObject link in links) {
				HingeJoint2D hingeJoint = link.GetComponent<HingeJoint2D> ();
				if (hingeJoint != null) {
					hingeJoint.autoConfigureConnectedAnchor = false;
				}
			}
		}
	}
}
