/*
 * Shows a question with one button per answer and records which answer is clicked. Prompt writes
 * the question, labels the original button with the first answer, clones that button for each
 * further answer and lays them out. A click stores the clicked button's label in DecisionMade,
 * destroys the clones and lets the next Prompt through. The original button stays in place and is
 * relabeled and rewired on every prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class DecisionScript : MonoBehaviour
{
    private GameObject origButton;
    public string DecisionMade = "";
    private List<GameObject> otherButtons = new List<GameObject>();
    private bool isPrompted = false;
    private GameObject decisionText;

    // Start is called before the first frame update
    void Start()
    {
        origButton = GameManager.getDescendant(gameObject, "Button");
        
        decisionText = GameManager.getDescendant(gameObject, "DecisionText");
    }

    public void Prompt(string question, List<string> decisions)
    {
        // A second Prompt before any answer is clicked is dropped, so the buttons of an open
        // question are never duplicated.
        if (isPrompted)
        {
            return;
        }
        
        // Prompt may run before Start, so both lookups are repeated here while they are still
        // unset.
        if (decisionText == null)
        {
            decisionText = GameManager.getDescendant(gameObject, "DecisionText");
        }

        decisionText.GetComponent<TextMeshProUGUI>().text = question;


        if (origButton == null)
        {
            origButton = GameManager.getDescendant(gameObject, "Button");
        }

        TextMeshProUGUI buttonText = GameManager.getDescendant(origButton, "ButtonText").GetComponent<TextMeshProUGUI>();
        // decisions must hold at least one entry, because the first one is always read.
        buttonText.text = decisions[0];
        // The original button is reused, so the last prompt's handler is taken off before this
        // one's is added; a click answers only this prompt.
        origButton.GetComponent<Button>().onClick.RemoveAllListeners();
        origButton.GetComponent<Button>().onClick.AddListener(delegate { ButtonClicked(decisions[0]); });

        for (int i=1; i < decisions.Count; i++)
        {
            GameObject newButton = Instantiate(origButton, transform);
            otherButtons.Add(newButton);

            buttonText = GameManager.getDescendant(newButton, "ButtonText").GetComponent<TextMeshProUGUI>();
            buttonText.text = decisions[i];
            // buttonText is declared outside the loop, so a delegate capturing it would read
            // whatever it last pointed at; this per-iteration copy keeps each handler tied to its
            // own clone, whose label is read at click time.
            TextMeshProUGUI newButtonText = buttonText;
            newButton.GetComponent<Button>().onClick.AddListener(delegate { ButtonClicked(newButtonText.text); });

           
        }

        arrangeButtons();

        isPrompted = true;
    }

    private void arrangeButtons()
    {
        RectTransform origButtonRT = origButton.GetComponent<RectTransform>();
        // With no clones the single button sits at y = -40. One or two clones are spaced 60 apart
        // around that point, and clones beyond two are not moved here.
        origButtonRT.anchoredPosition = new Vector2(0, -40);

        if (otherButtons.Count == 1)
        {            
            origButtonRT.anchoredPosition = new Vector2(0, -10);
            otherButtons[0].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -70);
        }
        else if (otherButtons.Count == 2)
        {
            origButtonRT.anchoredPosition = new Vector2(0, 10);
            otherButtons[0].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -40);
            otherButtons[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -100);
        }
    }

    public void ButtonClicked(string buttonText)
    {
        // DecisionMade keeps this answer until the next click, and clearing the flag lets a new
        // Prompt in.
        DecisionMade = buttonText;
        foreach(GameObject button in otherButtons)
        {
            Destroy(button);
        }
        otherButtons.Clear();

        isPrompted = false;
    }


  
}
