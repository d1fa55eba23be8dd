/*
 * Breaks a bridge board by destroying all its Joint2D components a set time after its first
 * collision begins or first ends, and shakes the camera once. Each timer is off while its delay is
 * zero or negative.
 */
using UnityEngine;

public class BridgeBoardBreak : MonoBehaviour
{
    public float timeAfterCollisionToBreak = -1;
    public float timeAfterExitCollisionToBreak = -1;
    float collisionTime = -1;
    float collisionExitTime = -1;
    bool didBreak = false;
    // Update is called once per frame
    void Update()
    {

        // With timeAfterCollisionToBreak 2 and first contact at fixedTime 3, the board breaks on
        // the first Update after time 5.
        if (!didBreak) {
            if ((timeAfterCollisionToBreak > 0 && collisionTime > 0 && Time.fixedTime > (collisionTime + timeAfterCollisionToBreak)) ||
               (timeAfterExitCollisionToBreak > 0 && collisionExitTime > 0 && Time.fixedTime > (collisionExitTime + timeAfterExitCollisionToBreak))) {
                breakBoard();
            }
        }

    }

    void breakBoard() {
        didBreak = true;
        Joint2D[] joints = this.gameObject.GetComponents<Joint2D>();
        foreach (Joint2D joint in joints) {
            Destroy(joint);
        }

        // CAMERA SHAKE START
        if (EZCameraShake.CameraShaker.Instance != null) {
            EZCameraShake.CameraShaker.Instance.ShakeOnce(0.5f, 1.0f, 0.1f, 0.2f);
        }

    }

    private void OnCollisionEnter2D(Collision2D collision) {
        // Only the first contact is recorded, because -1 marks the time as unset; later contacts
        // don't restart the countdown.
        if (collisionTime < 0) {
            collisionTime = Time.fixedTime;
        }
    }

    private void OnCollisionExit2D(Collision2D collision) {
        if (collisionExitTime < 0) {
            collisionExitTime = Time.fixedTime;
        }
    }
}
