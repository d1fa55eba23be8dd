/*
 * Serializable snapshot of an object's identity, pose and camera size.
 */
using UnityEngine;

public class GameObjectState
{
    public int InstanceId;
    public string Name;
    public Vector3 Position;
    public Quaternion Rotation;
    public float CameraOrthographicSize;
}
