/*
 * Drives a train of mine carts. At Start it gathers the rider scripts under this object and pushes
 * the motor speed and torque to those flagged as motorized all the time. It also picks the cart
 * nearest the train's centre to carry the looping rolling sound, which the play and stop methods
 * control.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MineCartTrainController : MonoBehaviour
{
    public float MotorSpeed;
    public float MotorTorque;

    List<MineCartRiderScript> mineCartRiderScripts;

    public AudioClip MineCartTrainRolling;
    GameObject midCart;
    AudioSource midCartAudioSource;


    void Start()
    {
        mineCartRiderScripts = new List<MineCartRiderScript>();
        MineCartRiderScript[] scripts = FindObjectsOfType<MineCartRiderScript>();
        for (int i = 0; i < scripts.Length; i++)
        {
            // FindObjectsOfType searches the whole scene, so only riders inside this object's
            // hierarchy are kept.
            if (GameManager.isDescendantOf(scripts[i].gameObject, this.gameObject))
            {
                mineCartRiderScripts.Add(scripts[i]);
            }
        }

        SetMotorSpeedAndTorque(MotorSpeed, MotorTorque);

        midCart = getMiddleCart();
        midCartAudioSource = midCart.GetComponent<AudioSource>();
    }

    public void SetMotorSpeedAndTorque(float motorSpeed, float motorTorque)
    {
        // The values are stored even when no rider is flagged; only flagged riders receive them.
        MotorSpeed = motorSpeed;
        MotorTorque = motorTorque;
        foreach(MineCartRiderScript mineCartRiderScript in mineCartRiderScripts)
        {
            if (mineCartRiderScript.isMotorizedAllTheTime)
            {
                mineCartRiderScript.SetSpeedAndTorque(MotorSpeed, MotorTorque);
            }
        }
    }

    GameObject getMiddleCart()
    {
        // Averages the cart positions and keeps the closest cart, e.g. carts at x 0, 2 and 10 give
        // a centroid of 4 and pick the one at 2; on equal distances the earlier cart wins because
        // the comparison is strict.
        Vector3 centroid = Vector3.zero;
        foreach (MineCartRiderScript mineCartRiderScript in mineCartRiderScripts)
        {
            centroid += mineCartRiderScript.transform.position;
        }
        centroid = centroid / mineCartRiderScripts.Count;

        GameObject mostCentroidalCart = mineCartRiderScripts[0].gameObject;
        float minDistance = Vector3.Distance(mostCentroidalCart.transform.position, centroid);
        foreach(MineCartRiderScript mineCartRiderScript in mineCartRiderScripts)
        {
            float distance = Vector3.Distance(mineCartRiderScript.transform.position, centroid);
            if( distance < minDistance)
            {
                minDistance = distance;
                mostCentroidalCart = mineCartRiderScript.gameObject;
            }
        }

        return mostCentroidalCart;
    }

    public void PlayMineCartTrainRollingLoop()
    {
        midCartAudioSource.clip = MineCartTrainRolling;
        midCartAudioSource.loop = true;
        midCartAudioSource.Play();
    }

    public void StopMineCartTrainRollingLoop()
    {
        if(midCartAudioSource.isPlaying)
        {
            midCartAudioSource.Stop();
        }
    }
}
