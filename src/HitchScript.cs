using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hitch (tagged "Hitch") that tows one vehicle behind another: the joint on the anchor body
/// holds the ball body. The cat driving any wheel of the chain drives every wheel hitched to it,
/// and letting go of a towed bar unhooks the hitch instead.
/// </summary>
public class HitchScript : MonoBehaviour
{
    public Rigidbody2D HitchBallBody;
    public Rigidbody2D HitchAnchorBody;

    bool takingControl;

    /// <summary>
    /// Unhooks the ball body: the joints between the two bodies stop holding it.
    /// </summary>
    public void Detach()
    {
        foreach (Joint2D joint in HitchAnchorBody.GetComponents<Joint2D>())
        {
            if (joint.connectedBody == HitchBallBody)
            {
                joint.enabled = false;
            }
        }
        HitchBallBody = null;
    }

    /// <summary>
    /// Hands every wheel of the vehicles joined by hitches to the cat driving one of them.
    /// </summary>
    public void takeControlOfAllWheelsInChain()
    {
        if (takingControl)
        {
            return;
        }
        takingControl = true;

        List<GameObject> vehicles = new List<GameObject>();
        List<HitchScript> chain = new List<HitchScript> { this };
        HitchScript[] allHitches = FindObjectsOfType<HitchScript>();
        for (int i = 0; i < chain.Count; i++)
        {
            foreach (Rigidbody2D body in new[] { chain[i].HitchBallBody, chain[i].HitchAnchorBody })
            {
                GameObject vehicle = body != null ? GameManager.getTopLevelParent(body.gameObject) : null;
                if (vehicle == null || vehicles.Contains(vehicle))
                {
                    continue;
                }
                vehicles.Add(vehicle);
                foreach (HitchScript hitch in allHitches)
                {
                    if (!chain.Contains(hitch) && ((hitch.HitchBallBody != null && GameManager.getTopLevelParent(hitch.HitchBallBody.gameObject) == vehicle)
                        || (hitch.HitchAnchorBody != null && GameManager.getTopLevelParent(hitch.HitchAnchorBody.gameObject) == vehicle)))
                    {
                        chain.Add(hitch);
                    }
                }
            }
        }

        List<WheelController> wheels = new List<WheelController>();
        GameObject driver = null;
        foreach (GameObject vehicle in vehicles)
        {
            foreach (WheelController wheel in vehicle.GetComponentsInChildren<WheelController>())
            {
                wheels.Add(wheel);
                if (driver == null && wheel.cat != null)
                {
                    driver = wheel.cat;
                }
            }
        }
        foreach (HitchScript hitch in chain)
        {
            hitch.takingControl = true;
        }
        foreach (WheelController wheel in wheels)
        {
            if (driver != null && wheel.cat != driver)
            {
                wheel.SetIsActivated(true, driver);
            }
        }
        foreach (HitchScript hitch in chain)
        {
            hitch.takingControl = false;
        }
    }
}
