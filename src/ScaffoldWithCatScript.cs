/*
 * Sets the mine cart rider's wheel motors once, when the rider first passes this object's x
 * position. The script then disables itself once the rider is more than 5 units past it.
 */
using UnityEngine;

public class ScaffoldWithCatScript : MonoBehaviour
{
    public float MineCartSpeed = -1000.0f;
    public bool MineCartMotorOn = true;
    bool applied = false;
    MineCartRiderScript mineCartRiderScript;
    void Start()
    {
        mineCartRiderScript = FindObjectOfType<MineCartRiderScript>();    
    }

    void Update()
    {
        // Before the rider passes, the script does nothing.
        if(mineCartRiderScript.transform.position.x > transform.position.x)
        {
            if (!applied)
            {
                mineCartRiderScript.setWheelMotors(MineCartMotorOn, MineCartSpeed);
                applied = true;
            }
            if(mineCartRiderScript.transform.position.x - transform.position.x > 5.0f)
            {
                this.enabled = false;
            }
        }
    }
}
