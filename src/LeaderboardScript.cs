/*
 * Rebuilds the leaderboard rows under this object. For each entry in GameManager.leaderboard, it
 * clones the template's place, name and score text children and fills them in.
 */
using Assets.Scripts.Models;
using TMPro;
using UnityEngine;

public class LeaderboardScript : MonoBehaviour
{
    public GameObject contentTemplate;
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("leaderboarScript start");
        UpdateLeaderboard();
    }

    public void UpdateLeaderboard()
    {
        //delete all old leaderboard items
        GameObject[] old = GameManager.GetSelfAndAllChildren(gameObject, false).ToArray();
        foreach (GameObject item in old)
        {
            if (item != this.gameObject && item != contentTemplate)
            {
                Destroy(item);
            }
        }


        // Places are 1-based, so the first entry reads "#1".
        int place = 0;
        foreach (FlingyCatHighScores score in GameManager.leaderboard)
        {
            place += 1;
            // Each clone is parented to this object, added in the order place, name, score, so
            // every entry adds three children.
            GameObject placeItem = Instantiate(GameManager.getDescendant(contentTemplate, "PlaceText"), transform);
            placeItem.GetComponent<TextMeshProUGUI>().text = "#" + place.ToString();

            GameObject nameItem = Instantiate(GameManager.getDescendant(contentTemplate, "NameText"), transform);
            nameItem.GetComponent<TextMeshProUGUI>().text = score.PlayerName;

            GameObject scoreItem = Instantiate(GameManager.getDescendant(contentTemplate, "LBScoreText"), transform);
            scoreItem.GetComponent<TextMeshProUGUI>().text = score.TotalScore.ToString();
        }
    }
}
