using System;
using System.Collections.Generic;
using UnityEngine;

public enum Gender
{
    Neutral,
    Male,
    Female
}

/// <summary>
/// One cat's look and voice: the sprite for every body part, its faces (Heads) and the phrases it
/// says by emotion. CatControllerScript dresses its rig from it; flagged cats are left out of
/// random spawns.
/// </summary>
[CreateAssetMenu(fileName = "CatObject", menuName = "Cats/CatObject")]
public class CatObject : ScriptableObject
{
    public bool isPlayer1;
    public bool ExcludeFromRandomSpawn;
    public Gender Gender;
    public float voicePitch = 1f;

    public Sprite BodySprite;
    public Sprite LeftArmSprite;
    public Sprite LeftForearmSprite;
    public Sprite LeftHandSprite;
    public Sprite RightArmSprite;
    public Sprite RightForearmSprite;
    public Sprite RightHandSprite;
    public Sprite LeftLegSprite;
    public Sprite LeftFootSprite;
    public Sprite RightLegSprite;
    public Sprite RightFootSprite;
    public Sprite TailEndSprite;
    public Sprite ShortTailSprite;
    public Sprite LongTailSprite;

    public List<CatHead> Heads = new List<CatHead>();
    public List<CatPhrase> RandomPhrases = new List<CatPhrase>();
}

/// <summary>
/// A phrase a cat may say at random while it feels Emotion.
/// </summary>
[Serializable]
public class CatPhrase
{
    public CatControllerScript.Emotions Emotion;
    public string Phrase;
}
