using System;
using UnityEngine;

/// <summary>
/// Mouth shape of a face. A face whose name holds "Blink" has its eyes shut.
/// </summary>
public enum Talking
{
    NotTalking,
    OtherConsonant,
    Th,
    Vowel,
    MouthClosed,
    B_M_P_Blink
}

public enum Looking
{
    Left,
    Right
}

/// <summary>
/// One face of a cat: its sprite, the emotion it shows, its mouth shape and where its eyes look.
/// </summary>
[Serializable]
public class CatHead
{
    public Sprite HeadSprite;
    public CatControllerScript.Emotions Emotion;
    public Talking talking;
    public Looking looking;
}
