using UnityEngine;

/// <summary>
/// A hat a cat can wear, with its offset on the head.
/// </summary>
[CreateAssetMenu(fileName = "CatHat", menuName = "Cats/CatHat")]
public class CatHat : ScriptableObject
{
    public Gender Gender;
    public Sprite Hat;
    public Vector3 Offset;
}
