/*
 * Runs the intro scaffold as stages in Update. The letters are frozen as static bodies until the
 * first fling, then made dynamic. One second later an explosion spawns at the tent and the fires
 * light. When the explosion object is gone the dialog is told, a fade starts 0.8 s later, and
 * scene 1 loads 3 s after. Flags and timestamps keep each stage from running twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroScaffoldScript : MonoBehaviour
{

  public GameObject FadeCanvas;
  private List<GameObject> letters = new List<GameObject>();
  private GameObject[] fires;
  private LauncherController launcherController;
  private bool lettersReleased = false;
  public GameObject ExplosionObject;
  private bool exploded = false;
  private float lettersReleasedTime = -1;
  private GameObject explosion;
  private GameObject tent;
  private float timeToLoadNextScene = -1;
  private bool startedFadeOut = false;

   // Start is called before the first frame update
   void Start()
   {
      // Every object in the hierarchy with a Rigidbody2D, this one included, is treated as a
      // letter.
      foreach (GameObject go in GameManager.GetSelfAndAllChildren(this.gameObject))
        if (go.GetComponent<Rigidbody2D>() != null){
          go.GetComponent<Rigidbody2D>().bodyType =  RigidbodyType2D.Static;
          letters.Add(go);
        }
    fires = GameObject.FindGameObjectsWithTag("Fire");
    foreach (GameObject fire in fires){
      fire.SetActive(false);
    }

    launcherController = FindObjectOfType<LauncherController>();
    tent = GameObject.Find("Tent");
   }

   // Update is called once per frame
   void Update()
   {
    if (!lettersReleased){
      if (launcherController.justFlung){
        lettersReleased = true;
        lettersReleasedTime = Time.time;
        foreach (GameObject go in letters)
          go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
      }
    } else if (lettersReleased && Time.time - lettersReleasedTime > 1.0f && !exploded){
      this.lettersReleasedTime = -1;
      // Let there be Light!
      this.explosion = Instantiate(ExplosionObject);
      this.explosion.transform.position = tent.transform.position;
      exploded = true;
      foreach (GameObject fire in fires){
        fire.SetActive(true);
      }
    } else if (exploded && this.explosion == null && this.timeToLoadNextScene<0){
      this.timeToLoadNextScene = Time.time + 3;
      FindObjectOfType<IntroDialogScript>().exploded = true;
      
    } else if (timeToLoadNextScene > 0 && Time.time >= timeToLoadNextScene - 2.2f){
        this.FadeCanvas.GetComponent<FadeImageScript>().FadeIn = true;
        startedFadeOut = true;
      }      
    // Loading waits on startedFadeOut, so the scene never changes before the fade has begun.
    if (startedFadeOut && Time.time >= timeToLoadNextScene){
      GameManager.NextSceneToLoad = 1; 
       SceneManager.LoadScene(GameManager.NextSceneToLoad);
    }
   }
}
