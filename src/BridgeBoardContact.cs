using UnityEngine;

public class BridgeBoardContact : MonoBehaviour
{
    public BridgeGenerator bridgeGenerator;
    public BridgeGeneratorMountainBridge bridgeGeneratorMountainBridge;
	public bool isFragileBoard = false;

    private void OnCollisionStay2D(Collision2D collision) {
        // Contacts with boards under the same parent are skipped, so only outside bodies add time.
        if (bridgeGenerator != null && collision.collider.transform.parent != this.transform.parent) {
            // yep, not one of our own boards...it's 'the players'
            bridgeGenerator.TotalImpactTime += Time.fixedDeltaTime;
        } else if (bridgeGeneratorMountainBridge != null && collision.collider.transform.parent != this.transform.parent) {
            // yep, not one of our own boards...it's 'the players'
            bridgeGeneratorMountainBridge.TotalImpactTime += Time.fixedDeltaTime;

			// ok, if we're a fragile board, all we now need to do is change our joints break match to be the regulart breaking for the bridge
			if (isFragileBoard) {
				// A fragile board takes the bridge's fragile break force once touched from
				// outside.
				HingeJoint2D hj = GetComponent<HingeJoint2D>();
				if (hj != null) {
					hj.breakForce = bridgeGeneratorMountainBridge.FragileBoardBreakForce;
				}
			}
		}
    }
}
