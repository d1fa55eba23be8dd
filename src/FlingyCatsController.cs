using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's pointer input and its catalogue of cats. Each frame it reads the mouse, or one
/// touch, in world units: Dragging while pressed, DragStartPosition where the press began and
/// DragPosition where it is now. A press released within MaxTapDistance of its start sets DidTap,
/// which its users read and clear. A press over the pause button or while paused is not input.
/// </summary>
public class FlingyCatsController : MonoBehaviour
{
    public GameObject RubberBallPrefab;
    public GameObject CatPrefab;
    public List<CatObject> AllCatObjects = new List<CatObject>();
    public List<CatShirt> AllCatShirts = new List<CatShirt>();
    public List<CatHat> AllCatHats = new List<CatHat>();

    public float MaxTapDistance = 0.2f;

    public bool Dragging;
    public Vector2 DragStartPosition;
    public Vector2 DragPosition;
    public bool DidTap;

    bool pressed;

    void Update()
    {
        bool down = Input.GetMouseButton(0);
        Vector3 screenPosition = Input.mousePosition;
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            screenPosition = touch.position;
        }

        if (down && !pressed)
        {
            pressed = true;
            if (GameManager.isPaused || GameManager.pointerOverPause)
            {
                return;
            }
            Dragging = true;
            DragStartPosition = Camera.main.ScreenToWorldPoint(screenPosition);
        }

        if (!Dragging)
        {
            pressed = down;
            return;
        }

        DragPosition = Camera.main.ScreenToWorldPoint(screenPosition);
        if (!down)
        {
            pressed = false;
            Dragging = false;
            DidTap = Vector2.Distance(DragPosition, DragStartPosition) <= MaxTapDistance;
        }
    }
}
