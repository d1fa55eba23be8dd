using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gathers every child of ParentPathPoints except itself as path points; nothing moves along them
/// yet.
/// </summary>
public class FollowPath : MonoBehaviour
{
    public GameObject ParentPathPoints;
    private List<GameObject> childPathPoints;
    private int pathPointIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
        childPathPoints = new List<GameObject>();
        foreach (GameObject gameObj in GameManager.GetSelfAndAllChildren(ParentPathPoints, false)) {
            if (gameObj != this.gameObject)
            {
                childPathPoints.Add(gameObj);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
