/*
 * Types a speaker's statement into a dialog panel at a fixed letter rate, animates the speaking
 * head and hat beside it, and hides the panel once the text has been held on screen. Callers set
 * statement, statementStartTime and Speaker, then activate the panel. DoUpdate runs every frame
 * and can also be called directly: it works out from the elapsed time how many characters to show,
 * picks the head sprite for that count, and hides the panel when the line is done. Head sprites
 * come either from digit cues embedded in the statement or, with AutoTalk, from the letter being
 * typed, which also plays a short voice clip. getCatSprite turns a sprite index into one of the
 * bound cat's head sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogScript : MonoBehaviour
{
    public enum Speakers
    {
        Cat,
        CatFacingLeft,
        WaterBoss
    }

    public string statement;
    /// <summary>
    /// Typing time is the length divided by this rate, so 40 characters take 2 s.
    /// </summary>
    public float lettersPerSecond = 20f;
    /// <summary>
    /// Seconds the full text stays on screen after typing, before the panel hides.
    /// </summary>
    public float holdTimeAfterStatement = 2f;

    /// <summary>
    /// Maps a count of shown characters to a sprite index. It is built from the digit cues of the
    /// current statement and cleared whenever the statement changes.
    /// </summary>
    public Dictionary<int, int> indexSprites = null;
    public float statementStartTime;
    public Speakers Speaker = Speakers.Cat;
    private GameObject dialogText;
    private RectTransform dialogTextPanelRectTransform;
    
    private TextMeshProUGUI dialogTextText;
    private GameObject headPanel;
    private Image headPanelImage;
    private RectTransform headPanelRectTransform;
    private Image headImage;
    private GameObject hatPanel;
    private RectTransform hatPanelRectTransform;
    private Vector2 origHatPanelRectTransformPivot;
    private Image hatImage;
    private Image panelImage;
    /// <summary>
    /// Start replaces this with the panel image's own alpha, so the dragging test compares against
    /// the value actually in use.
    /// </summary>
    private float normalPanelAlpha = (200f / 255f);
    /// <summary>
    /// While dragging, every alpha is divided by this value, and it is multiplied back once
    /// dragging stops.
    /// </summary>
    private float translucentShift = 3f;
    private bool didStart = false;
    /// <summary>
    /// Starts as a character that no letter case matches, so the first typed letter always picks a
    /// mouth sprite.
    /// </summary>
    private string prevLetter = "*";
    private FlingyCatsController flingyCatsController;
    private CatControllerScript catControllerScript;
    public List<Sprite> WaterBossSprites;
    public bool AutoTalk = false;
    public bool TapToSkip = false;

    public AudioClip catDialogM;
    public AudioClip catDialogA;
    public AudioClip catDialogE;
    public AudioClip catDialogO;
    private AudioSource audioSource;
    string prevStatement;
    /// <summary>
    /// Starting at -1 lets the sound for index 0 play.
    /// </summary>
    int prevIndex = -1;


    // Start is called before the first frame update
    void Start()
    {
        dialogText = GameManager.getDescendant(gameObject, "DialogText");
        dialogTextPanelRectTransform = dialogText.GetComponent<RectTransform>();
        dialogTextText = dialogText.GetComponent<TextMeshProUGUI>();
        dialogTextText.text = "";
        headPanel = GameManager.getDescendant(gameObject, "HeadPanel");
        headPanelImage = headPanel.GetComponent<Image>();
        headPanelRectTransform = headPanel.GetComponent<RectTransform>();
        headImage = GameManager.getDescendant(headPanel, "HeadImage").GetComponent<Image>();
        hatPanel = GameManager.getDescendant(headPanel, "HatImage");
        hatPanelRectTransform = hatPanel.GetComponent<RectTransform>();
        origHatPanelRectTransformPivot = hatPanelRectTransform.pivot;
        hatImage = hatPanel.GetComponent<Image>();
        // For a cat speaker this reads catControllerScript, so the controller must be set before
        // Start runs.
        setHeadPanelPositionAndSprite(0);
      
        flingyCatsController = FindObjectOfType<FlingyCatsController>();
       

        didStart = true;
        panelImage = GetComponent<Image>();
        normalPanelAlpha = panelImage.color.a;
    }

    private void OnDisable()
    {
        // The panel hides itself when a line ends, and that also ends the cat's talking state.
        if (catControllerScript != null)
        {
            catControllerScript.catIsTalking = false;
        }
    }

    public void SetCatControllerScript(CatControllerScript ccs)
    {
        catControllerScript = ccs;
        // catIsTalking is cleared again by OnDisable or, with AutoTalk, once typing ends.
        catControllerScript.catIsTalking = true;
        // Before Start the head image has not been looked up yet, and Start sets the sprite
        // itself.
        if (headImage != null)
        {
            headImage.sprite = getCatSprite(0);
        }

        if (catControllerScript != null && catControllerScript.head != null)
        {
            audioSource = catControllerScript.head.GetComponent<AudioSource>();
            // Clips then play from the cat's head at the cat's own pitch. Without a head, the
            // parent's AudioSource is looked up on the first sound.
            audioSource.pitch = catControllerScript.catObject.voicePitch;
        }
    }

    public CatControllerScript GetCatControllerScript()
    {
        return catControllerScript;
    }
    // Update is called once per frame
    void Update()
    {
        DoUpdate();
    }

    public void DoUpdate()
    {
        // Other scripts can call DoUpdate right after activating the panel, before Start has
        // cached the child components.
        if (!didStart)
        {
            return;
        }

        if (flingyCatsController != null)
        {
            // The alpha test makes each switch happen only once. For example, a normal alpha of
            // 0.784 becomes 0.261 on the first dragging frame and goes back to 0.784 when dragging
            // stops.
            if (flingyCatsController.Dragging && panelImage.color.a == normalPanelAlpha)
            {
                panelImage.color = new Color(panelImage.color.r, panelImage.color.g, panelImage.color.b, normalPanelAlpha / translucentShift);
                dialogTextText.color = new Color(dialogTextText.color.r, dialogTextText.color.g, dialogTextText.color.b, dialogTextText.color.a / translucentShift);
                headPanelImage.color = new Color(headPanelImage.color.r, headPanelImage.color.g, headPanelImage.color.b, headPanelImage.color.a / translucentShift);
                headImage.color = new Color(headImage.color.r, headImage.color.g, headImage.color.b, headImage.color.a / translucentShift);
                hatImage.color = new Color(hatImage.color.r, hatImage.color.g, hatImage.color.b, hatImage.color.a / translucentShift);

            } else if (!flingyCatsController.Dragging && panelImage.color.a != normalPanelAlpha)
            {
                panelImage.color = new Color(panelImage.color.r, panelImage.color.g, panelImage.color.b, normalPanelAlpha);
                dialogTextText.color = new Color(dialogTextText.color.r, dialogTextText.color.g, dialogTextText.color.b, dialogTextText.color.a * translucentShift);
                headPanelImage.color = new Color(headPanelImage.color.r, headPanelImage.color.g, headPanelImage.color.b, headPanelImage.color.a * translucentShift);
                headImage.color = new Color(headImage.color.r, headImage.color.g, headImage.color.b, headImage.color.a * translucentShift);
                hatImage.color = new Color(hatImage.color.r, hatImage.color.g, hatImage.color.b, hatImage.color.a * translucentShift);
            }
        }

        // A tap made before a new statement starts must not skip it, and the cues of the last
        // statement do not carry over to it.
        if (statement != prevStatement)
        {
            if (flingyCatsController != null)
            {
                flingyCatsController.DidTap = false;
            }
            prevStatement = statement;
            indexSprites = null;
        }
        
        if (TapToSkip && flingyCatsController != null && flingyCatsController.DidTap)
        {
            flingyCatsController.DidTap = false;
            // Example: 40 characters at 20 per second take 2 s. A tap during typing moves the
            // start back so all the text shows now and the 2 s hold begins. A tap after typing
            // moves it back by a further hold time, so elapsed becomes 4 s and the panel hides
            // this same frame.
            float skipStartTime = Time.time - (statement.Length / lettersPerSecond);
            if (skipStartTime < statementStartTime)
            {
                statementStartTime = skipStartTime;
            }
            else
            {
                statementStartTime = skipStartTime - holdTimeAfterStatement;
            }

        }
        
        float dialogElapsed = Time.time - statementStartTime;

        int indexSprite = 0;
        // Cues are parsed only when the statement begins with a digit. After parsing, the cleaned
        // text usually no longer does, so this runs once per statement.
        if (statement.Length > 0 && int.TryParse(statement.Substring(0, 1), out indexSprite))
        {
            // int.TryParse accepts surrounding white space, so "5 " would read as a two-character
            // cue and swallow the space. Spaces become underscores while parsing to prevent that.
            statement = statement.Replace(" ", "_");
            indexSprites = new Dictionary<int, int>();
            // Example: "12Hi 3there" becomes "Hi there" with cues {0: 12, 3: 3}, each cue keyed by
            // the number of visible characters before it. Removing a cue shifts the rest of the
            // text left, and the loop then steps past the character that took its place.
            for (int i = 0; i < statement.Length; i++)
            {
                if (i < statement.Length - 1 && int.TryParse(statement.Substring(i, 2), out indexSprite))
                {
                    indexSprites.Add(i, indexSprite);
                    if (indexSprite < 10)
                    {
                        if (statement.Substring(i, 1) == indexSprite.ToString())
                        {
                            statement = statement.Substring(0, i) + statement.Substring(i + 1);
                        }
                                                
                        
                    }
                    else
                    {
                        statement = statement.Substring(0, i) + statement.Substring(i + 2); 
                    }
                   
                }
                else if (int.TryParse(statement.Substring(i, 1), out indexSprite))
                {
                    indexSprites.Add(i, indexSprite);
                    statement = statement.Substring(0, i) + statement.Substring(i + 1);
                    
                }
            }
            statement = statement.Replace("_", " ");
            // The statement without its cues is the same statement, not a new one.
            prevStatement = statement;
        }


        // At 20 letters per second, 0.5 s elapsed shows 10 characters. The count is capped at the
        // statement's length.
        int countStatementChars = (int)(dialogElapsed * lettersPerSecond);
        if (countStatementChars > statement.Length)
        {
            countStatementChars = statement.Length;
        }
        dialogTextText.text = statement.Substring(0, countStatementChars);
      
        // The panel hides after the typing time plus the hold, for example 2 s + 2 s for 40
        // characters. Between those two points, AutoTalk clears the talking state so the head
        // falls back to its emotion sprite.
        if (dialogElapsed / ((statement.Length / lettersPerSecond) + holdTimeAfterStatement) >= 1)
        {
            gameObject.SetActive(false);
        } else if (catControllerScript != null && (dialogElapsed / (statement.Length / lettersPerSecond)) >= 1 && AutoTalk)
        {
            catControllerScript.catIsTalking = false;

        }


        // The shown-character count serves both as the cue key and as the position of the next
        // letter to be typed.
        setHeadPanelPositionAndSprite(countStatementChars);


    }

    private void setHeadPanelPositionAndSprite(int index)
    {
        // Cat heads sit on the left at x = 75 and other speakers on the right at 575, with the
        // text shifted to match. The comparisons move them only when they are out of place.
        // CatFacingLeft counts as a non-Cat speaker here, so it also goes right.
        if (Speaker == Speakers.Cat && headPanelRectTransform.anchoredPosition.x > 75f)
        {
            headPanelRectTransform.anchoredPosition = new Vector2(75f, headPanelRectTransform.anchoredPosition.y);
            dialogTextPanelRectTransform.anchoredPosition = new Vector2(80f, dialogTextPanelRectTransform.anchoredPosition.y);
           
        } else if (Speaker != Speakers.Cat && headPanelRectTransform.anchoredPosition.x < 575)
        {
            headPanelRectTransform.anchoredPosition = new Vector2(575f, headPanelRectTransform.anchoredPosition.y);
            dialogTextPanelRectTransform.anchoredPosition = new Vector2(-60f, dialogTextPanelRectTransform.anchoredPosition.y);
         
        }


        // A silent cat shows the sprite for its emotion instead of a mouth shape. An emotion not
        // listed in the switch keeps the character count as the index.
        if (Speaker == Speakers.Cat || Speaker == Speakers.CatFacingLeft)
        {
            if (!catControllerScript.catIsTalking)
            {
                if (catControllerScript != null)
                {
                    switch (catControllerScript.Emotion)
                    {
                        case CatControllerScript.Emotions.Angry:
                            index = 5;
                            break;
                        case CatControllerScript.Emotions.Frightened:
                            index = 6;
                            break;
                        case CatControllerScript.Emotions.Normal:
                            index = 0;
                            break;
                        case CatControllerScript.Emotions.Sad:
                            index = 7;
                            break;
                        case CatControllerScript.Emotions.Scared:
                            index = 9;
                            break;
                    }
                }

                headImage.sprite = getCatSprite(index);
            } else
            {
                headImage.sprite = getSprite(headImage.sprite, index);
            }
        } else
        {
            headImage.sprite = getSprite(headImage.sprite, index);
        }


        if (Speaker == Speakers.CatFacingLeft)
        {
            // CatFacingLeft mirrors the head by turning it 180 degrees about the vertical axis.
            headPanelRectTransform.rotation = Quaternion.Euler(new Vector3(0, 180f, 0));
            
        } else
        {
            headPanelRectTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }


        if (Speaker == Speakers.Cat || Speaker == Speakers.CatFacingLeft)
        {
            if (catControllerScript != null)
            {
                // With no hat the method ends here, after the head sprite has already been set.
                if (catControllerScript.catHat == null)
                {
                    hatPanel.SetActive(false);
                    return;
                }

                if (!hatPanel.activeSelf)
                {
                    hatPanel.SetActive(true);
                }
                // The hat's size and position are recomputed only when its sprite changes.
                if (hatImage.sprite != catControllerScript.catHat.Hat)
                {
                    hatImage.sprite = catControllerScript.catHat.Hat;
                    // The hat's offset is scaled by the hat sprite's pixels per unit to give its
                    // panel position.
                    hatPanelRectTransform.localPosition = catControllerScript.catHat.Offset * hatImage.sprite.pixelsPerUnit;

                    // The head's longer side maps to 100 units, and the hat is scaled by the same
                    // ratio. A 200 x 150 head gives 0.5, so an 80 x 40 hat becomes 40 x 20.
                    float ratioImgToViewer = headImage.sprite.rect.width > headImage.sprite.rect.height ? 100f / headImage.sprite.rect.width : 100f / headImage.sprite.rect.height;
                    hatPanelRectTransform.sizeDelta = hatImage.sprite.rect.size * ratioImgToViewer;
                  
                }
              
              

            }
        }
    }

    private Sprite getSprite(Sprite currentSprite, int index)
    {
        // Without AutoTalk only cues change the sprite. A count with no cue keeps the current
        // sprite, so each cue holds until the next one.
        if (!AutoTalk)
        {
            int spriteIndex = 0;
            if (indexSprites != null && indexSprites.Count > 0 && indexSprites.TryGetValue(index, out spriteIndex))
            {
                switch (Speaker)
                {
                    case Speakers.Cat:
                        return getCatSprite(spriteIndex);

                    // For the WaterBoss, the cue value is an index into WaterBossSprites; other
                    // speakers use cat head sprites.
                    case Speakers.WaterBoss:
                        return WaterBossSprites[spriteIndex];

                    default:
                        return getCatSprite(spriteIndex);
                }
               
            }
        }
        else if (index < statement.Length)
        {
            // index equals the count already shown, so the letter read here is the next one to
            // appear. Once all the text is out, the sprite no longer changes.
            string letter = statement.Substring(index, 1);
            playDialogSound(letter, index);
            // A repeated letter, as in "ll", keeps the current mouth. The pair "th" shows the same
            // sprite for both letters.
            if (letter != prevLetter)
            {
                int spriteIndex = 0;
                switch (letter.ToLower())
                {
                    case "a":
                    case "e":
                    case "i":
                    case "o":
                    case "u":
                    case "y":
                        spriteIndex = 2;
                        break;

                    case "b":
                    case "m":
                    case "p":
                        // About one in five b, m or p letters picks sprite 4 instead of 3.
                        spriteIndex = Random.value > .8 ? 4 : 3;
                        break;

                    case "t":
                        if (statement.Length > (index + 1) && statement.Substring(index + 1, 1).ToLower() == "h")
                        {
                            spriteIndex = 1;
                        }
                        else
                        {
                            spriteIndex = 0;
                        }
                        break;

                    case "h":
                        // prevLetter holds the last letter that changed the mouth, so an "h" after
                        // a "t" stays on sprite 1.
                        if (prevLetter.ToLower() == "t")
                        {
                            spriteIndex = 1;
                        }
                        else {
                            spriteIndex = 0;
                        }
                        break;


                    case "c":
                    case "d":
                    case "f":
                    case "g":
                    case "j":
                    case "k":
                    case "l":
                    case "n":
                    case "q":
                    case "r":
                    case "s":
                    case "v":
                    case "w":
                    case "x":
                    case "z":
                        spriteIndex = 0;
                        break;

                    default:
                        // Spaces, punctuation and digits keep the current sprite and leave
                        // prevLetter unchanged.
                        return currentSprite;
                }

                prevLetter = letter;
                return getCatSprite(spriteIndex);
            }
        }


        return currentSprite;
    }

  
    private void playDialogSound(string letter, int index)
    {
        // Each character position sounds at most once, even though DoUpdate runs many frames while
        // it is current.
        if (index == prevIndex)
        {
            return;
        }

        prevIndex = index;
      
        if  (audioSource == null)
        {
            audioSource = transform.parent.GetComponent<AudioSource>();
        }
        // While a clip is playing the letter stays silent, so only some letters are voiced.
        if (audioSource == null || audioSource.isPlaying)
        {
            return;
        }
                    
        // a, e and o play their own clips, and i, u and y pick one of those three at random. Each
        // listed consonant has even odds of a random vowel clip or the M clip. Any other
        // character, including b and k, makes no sound.
        bool randomSound = false;
        switch(letter.ToLower())
        {
            case "a":
                audioSource.PlayOneShot(catDialogA);
                break;
            case "e":
                audioSource.PlayOneShot(catDialogE);
                break;
            case "o":
                audioSource.PlayOneShot(catDialogO);
                break;

            case "i":
            case "u":
            case "y":
                randomSound = true;
                break;

            case "c":
            case "d":
            case "f":
            case "g":
            case "h":
            case "j":
            case "l":
            case "m":
            case "n":
            case "p":
            case "q":
            case "r":
            case "s":
            case "t":
            case "v":
            case "w":
            case "x":
            case "z":
                if (Random.value > .5f)
                {
                    randomSound = true;
                }
                else
                {
                    audioSource.PlayOneShot(catDialogM);
                }
             
                    break;


        }

        if (randomSound)
        {
            // Random.Range with int bounds excludes the upper bound, so this gives 0, 1 or 2.
            switch (Random.Range(0, 3)) 
            {
                case 0:
                    audioSource.PlayOneShot(catDialogA);
                    break;

                case 1:
                    audioSource.PlayOneShot(catDialogE);
                    break;

                case 2:
                    audioSource.PlayOneShot(catDialogO);
                    break;
            
            }
              
        }


    }


    /// <summary>
    /// Indices 0 to 4 select talking mouth shapes and 5 to 9 select emotion heads. The first
    /// matching head whose emotion equals the cat's current emotion wins. Failing that, the last
    /// matching head of any emotion is used, and with no match at all the first head. When a match
    /// exists, its position is written back to the cat's headIndex. The method returns null when
    /// the cat has no heads.
    /// </summary>
    private Sprite getCatSprite(int imgIndex)
    {
  
        Sprite emotionCatSprite = null;
        Sprite fallbackSprite = null;
        int headIndex = -1;
        if (catControllerScript.catObject != null && catControllerScript.catObject.Heads != null && catControllerScript.catObject.Heads.Count > 0)
        {
            fallbackSprite = catControllerScript.catObject.Heads[0].HeadSprite;
            foreach (CatHead catHead in catControllerScript.catObject.Heads)
            {
                bool match = false;
                switch (imgIndex)
                {
                    case 0:
                        if (catHead.talking == Talking.OtherConsonant)
                        {
                            match = true;
                        }
                        break;

                    case 1:
                        if (catHead.talking == Talking.Th)
                        {
                            match = true;
                        }
                        break;
                    case 2:
                        if (catHead.talking == Talking.Vowel)
                        {
                            match = true;
                        }
                        break;
                    case 3:
                        if (catHead.talking == Talking.MouthClosed)
                        {
                            match = true;
                        }
                        break;
                    case 4:
                        if (catHead.talking == Talking.B_M_P_Blink)
                        {
                            match = true;
                        }
                        break;
                    case 5:
                        if (catHead.Emotion == CatControllerScript.Emotions.Angry)
                        {
                            if (catHead.talking == Talking.OtherConsonant || catHead.talking == Talking.NotTalking)
                            {
                                match = true;
                            }
                          
                        }
                        break;
                    case 6:
                        if (catHead.Emotion == CatControllerScript.Emotions.Frightened)
                        {
                            if (catHead.talking == Talking.Vowel || catHead.talking == Talking.NotTalking)
                            {
                                match = true;
                            }
                            
                        }
                        break;
                    case 7:
                        if (catHead.Emotion == CatControllerScript.Emotions.Sad )
                        {
                            if (catHead.talking == Talking.MouthClosed || catHead.talking == Talking.NotTalking)
                            {
                                match = true;
                            }

                        }
                        break;
                    case 8:
                        if (catHead.Emotion == CatControllerScript.Emotions.Scared && catHead.looking == Looking.Left) 
                        {
                            match = true;
                        }
                        break;
                    case 9:
                        if (catHead.Emotion == CatControllerScript.Emotions.Scared && catHead.looking == Looking.Right)
                        {
                            match = true;
                        }
                        break;
                }

                if (match)
                {
                    headIndex = catControllerScript.catObject.Heads.IndexOf(catHead);
                    if (catControllerScript.Emotion == catHead.Emotion)
                    {
                        emotionCatSprite = catHead.HeadSprite;
                        break;
                    } else
                    {
                        fallbackSprite = catHead.HeadSprite;
                    }

                }

            }
          
            emotionCatSprite = emotionCatSprite == null ? fallbackSprite : emotionCatSprite;
            if (headIndex >= 0)
            {
                catControllerScript.headIndex = headIndex;
            }
        }


        return emotionCatSprite;
    }

}
