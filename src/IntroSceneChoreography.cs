/*
 * Times the opening scene from Start's timestamp with a small state machine, keeping
 * FlingyCatsController disabled meanwhile. At panelFadeStart the world panel is shown. At
 * panelFadeEnd the panel image and text fade out, and at canvasFadeOut the canvas fade starts.
 * After that, once the canvas script's FadeIn reads false, the controller is enabled again and the
 * next scene is requested. Separately, the first MineCart to enter the trigger is stopped and the
 * cat is frightened.
 */
using UnityEngine;
using TMPro;

public class IntroSceneChoreography : MonoBehaviour
{
   public GameObject FadeCanvas;
   private FadeImageScript canvasFadeImageScript;

   public GameObject WorldPanel;
   private FadeImageScript worldPanelFadeImageScript;

   private FadeUITextScript worldPanelFadeUITextScript;

   public GameObject cat;

   private IntroEvents currentEvent;

   public float fadeTime = 3.0f;
   public float panelFadeStart = 2.5f;
   public float panelFadeEnd = 5.5f;
   public float canvasFadeOut = 10.0f;


   private enum IntroEvents { FadingIn, ShowingPanel, WatchingCat, FadingOut };

   private UnityEngine.UI.Image WorldPanelImage;
   private TextMeshProUGUI worldPanelTextText;

   private float startTime;

   // Start is called before the first frame update
   void Start()
   {
      GameManager.EstablishSessionId();
      FindObjectOfType<FlingyCatsController>().enabled = false;
      this.WorldPanelImage = WorldPanel.GetComponent<UnityEngine.UI.Image>();
      this.worldPanelTextText = GameManager.getDescendant(WorldPanel, "StagePanelText").GetComponent<TextMeshProUGUI>();
      canvasFadeImageScript = FadeCanvas.GetComponent<FadeImageScript>();
      worldPanelFadeImageScript = WorldPanel.GetComponent<FadeImageScript>();
      this.worldPanelFadeUITextScript = this.worldPanelTextText.GetComponent<FadeUITextScript>();
      startTime = Time.time;
   }

   // Update is called once per frame
   void Update()
   {

      float timeSinceStart = Time.time - startTime;
      // currentEvent starts as FadingIn, the enum's default. With the default 2.5 s the panel
      // appears once and the state jumps straight to WatchingCat.
      if (this.currentEvent == IntroEvents.FadingIn && this.panelFadeStart <= timeSinceStart && !this.WorldPanel.activeSelf)
      {
         this.WorldPanel.SetActive(true);
         this.currentEvent = IntroEvents.WatchingCat;
      }

      if (this.currentEvent == IntroEvents.WatchingCat)
      {
         // Checking FadeOut first makes the panel fade start only once. It starts at 5.5 s with
         // the default.
         if (panelFadeEnd <= timeSinceStart && !worldPanelFadeImageScript.FadeOut)
         {
            worldPanelFadeImageScript.FadeIn = false;
            worldPanelFadeImageScript.FadeOut = true;
            worldPanelFadeUITextScript.FadeIn = false;
            worldPanelFadeUITextScript.FadeOut = true;
         }

         // The canvas fade starts at 10 s with the default, and the switch to FadingOut keeps it
         // from starting again.
         if (canvasFadeOut <= timeSinceStart && !canvasFadeImageScript.FadeIn)
         {
            canvasFadeImageScript.FadeIn = true;
            canvasFadeImageScript.FadeOut = false;
            this.currentEvent = IntroEvents.FadingOut;
         }
      }

      if (this.currentEvent == IntroEvents.FadingOut)
      {
         // Moves on only after the canvas fade script reports FadeIn as false again.
         if (!canvasFadeImageScript.FadeIn)
         {
            FindObjectOfType<FlingyCatsController>().enabled = true;
            FindObjectOfType<LevelEndScript>().goToNextScene();
         }
      }

   }
   /// <summary>
   /// One-shot flag so a cart re-entering the trigger does nothing.
   /// </summary>
   bool triggered = false;

   private void OnTriggerEnter2D(Collider2D collision)
   {
      // Carts are recognised by the "MineCart" name prefix, not by tag or component.
      if (!this.triggered && collision.gameObject.name.StartsWith("MineCart"))
      {
         this.triggered = true;
         collision.gameObject.GetComponent<MineCartRiderScript>().MotorSpeed = 0.0f;
         this.cat.GetComponent<CatControllerScript>().Emotion = CatControllerScript.Emotions.Frightened;
         this.cat.GetComponent<CharacterDialog>().Speak("EEEEEK!");
      }
   }
}
