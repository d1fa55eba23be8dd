using UnityEngine;

/// <summary>
/// A shirt a cat can wear: body and sleeve sprites with their offsets on the rig. The left-facing
/// body sprite is optional.
/// </summary>
[CreateAssetMenu(fileName = "CatShirt", menuName = "Cats/CatShirt")]
public class CatShirt : ScriptableObject
{
    public Gender Gender;
    public Sprite Shirt;
    public Sprite ShirtFacingLeft;
    public Vector3 Offset;
    public Sprite LeftSleeve;
    public Vector3 LeftSleeveOffset;
    public Sprite RightSleeve;
    public Vector3 RightSleeveOffset;
}
