/*
 * Plays a short sequence measured from Start. Between TimeToBeFrightened and TimeToBeScared
 * seconds the cat is Frightened, and the scared meow plays once. After that the cat is set to
 * Scared and this component disables itself. For example, with 0 and 0.5 the cat is frightened for
 * the first half second.
 */
using UnityEngine;

public class TransitionSceneChoreography : MonoBehaviour
{
    public float TimeToBeFrightened;
    public float TimeToBeScared = 0.5f;

    private CatControllerScript catControllerScript;
    private float startTime;
    private bool playedScaredMew;

    // Start is called before the first frame update
    void Start()
    {
        catControllerScript = FindObjectOfType<CatControllerScript>();
        startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if (startTime + TimeToBeFrightened <= Time.time && startTime + TimeToBeScared > Time.time)
        {
            catControllerScript.Emotion = CatControllerScript.Emotions.Frightened;

            if(!playedScaredMew)
            {
                catControllerScript.PlaySound(CatControllerScript.CatSound.ScaredMeow, false);
                playedScaredMew = true;
            }
        }
        else if(startTime + TimeToBeScared <= Time.time)
        {
            catControllerScript.Emotion = CatControllerScript.Emotions.Scared;
            // Disabling stops Update, so the Scared state is set only once.
            this.enabled = false;
        }        
    }
}
