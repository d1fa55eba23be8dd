/*
 * Turns keyboard keys and on-screen button events into public flags that other code reads, such as
 * MineCartRiderScript steering from PressingLeftButton and PressingRightButton. The pointer
 * handlers only set private down flags. Update converts those flags, together with the A, D, J and
 * L keys, each frame. A cat given an AI type runs its CatAI instead and skips all input.
 */
using UnityEngine;

public class PlayerControllerScript : MonoBehaviour {
	public bool PressingLeftButton;
	bool leftButtonPointerDown;
	public bool PressingRightButton;
	bool rightButtonPointerDown;
	public bool PressingJumpButton;
	bool jumpButtonPointerDown;
	public float jumpButtonPressedTime;
	public float bigJumpTimeThreshold = 0.3f;
	public bool SlamWheelDown;
	public bool DoLittleJump;
	public bool DoBigJump;
	public bool PressingLetGoButton;
	public bool letGoButtonPointerDown;
	public bool LetGo;
	public string SpeakingWords = "";
	public bool PressingPrevSceneButton;
	bool prevSceneButtonPointerDown;
	public bool PressingNextSceneButton;
	bool nextSceneButtonPointerDown;
	public bool PressingSaveSceneButton;
	bool saveSceneButtonPointerDown;
	public enum AICats { Player1, Courage3RescueCat, TrapezeCat };
	public AICats AICat;
	public CatAI CatAI;

	/// <summary>
	/// Player1 keeps CatAI null so Update reads input; the other kinds get their AI object bound to
	/// this cat.
	/// </summary>
	void Start () {
		switch (AICat) {
		case AICats.Player1:
			CatAI = null;
			break;
		case AICats.Courage3RescueCat:
			CatAI = new Courage3RescueCat(gameObject);
			break;
		case AICats.TrapezeCat:
			CatAI = new TrapezeCat(gameObject);
			break;
		}
	}

	void Update() {
		if (CatAI != null) {
			CatAI.ThinkAndDo();
		} else {
			// Scene buttons act on release: the public flag is set while held, and the scene
			// change fires on the first frame after the pointer comes up.
			if (prevSceneButtonPointerDown) {
				PressingPrevSceneButton = true;
			} else {
				if (PressingPrevSceneButton) {
					PressingPrevSceneButton = false;
					GameManager.CurrentGameplayScene--;
					GameManager.LoadScene(GameManager.GameScenes.Gameplay);
				}
			}
			if (nextSceneButtonPointerDown) {
				PressingNextSceneButton = true;
			} else {
				if (PressingNextSceneButton) {
					PressingNextSceneButton = false;
					GameManager.CurrentGameplayScene++;
					GameManager.LoadScene(GameManager.GameScenes.Gameplay);
				}
			}
			if (saveSceneButtonPointerDown) {
				PressingSaveSceneButton = true;
			} else {
				if (PressingSaveSceneButton) {
					PressingSaveSceneButton = false;
					GameManager.SaveCurrentScene();
				}
			}
			if (Input.GetKey(KeyCode.A) || leftButtonPointerDown) {
				PressingLeftButton = true;
			} else {
				PressingLeftButton = false;
			}
			if (Input.GetKey(KeyCode.D) || rightButtonPointerDown) {
				PressingRightButton = true;
			} else {
				PressingRightButton = false;
			}
			// Hold time picks the jump: with the 0.3 s threshold, a 0.2 s press gives DoLittleJump
			// and a 0.5 s press gives DoBigJump. SlamWheelDown is set at press and cleared once
			// the hold reaches the threshold.
			if (Input.GetKey(KeyCode.J) || jumpButtonPointerDown) {
				if (!PressingJumpButton) {
					jumpButtonPressedTime = Time.fixedTime;
					PressingJumpButton = true;
					SlamWheelDown = true;
				} else {
					if (Time.fixedTime - jumpButtonPressedTime >= bigJumpTimeThreshold) {
						SlamWheelDown = false;
					}
				}
			} else {
				if (PressingJumpButton) {
					PressingJumpButton = false;
					if (Time.fixedTime - jumpButtonPressedTime < bigJumpTimeThreshold) {
						DoLittleJump = true;
						DoBigJump = false;
					} else {
						DoLittleJump = false;
						DoBigJump = true;
					}
				} else {
					// The jump result stays set for one frame after release, then all three flags
					// are cleared here.
					if (DoLittleJump || DoBigJump) {
						DoLittleJump = false;
						DoBigJump = false;
						SlamWheelDown = false;
					}
				}
			}
			if (Input.GetKey(KeyCode.L) || letGoButtonPointerDown) {
				PressingLetGoButton = true;
			} else {
				if (PressingLetGoButton) {
					PressingLetGoButton = false;
					// LetGo is raised on release and is not cleared in this class.
					LetGo = true;
				}
			}
		}
	}

	public void PrevSceneButtonPointerDown() { prevSceneButtonPointerDown = true; }
	public void PrevSceneButtonPointerUp() { prevSceneButtonPointerDown = false; }
	public void NextSceneButtonPointerDown() { nextSceneButtonPointerDown = true; }
	public void NextSceneButtonPointerUp() { nextSceneButtonPointerDown = false; }
	public void SaveSceneButtonPointerDown() { saveSceneButtonPointerDown = true; }
	public void SaveSceneButtonPointerUp() { saveSceneButtonPointerDown = false; }
	public void LeftButtonPointerDown() { leftButtonPointerDown = true; }
	public void LeftButtonPointerUp() { leftButtonPointerDown = false; }
	public void RightButtonPointerDown() { rightButtonPointerDown = true; }
	public void RightButtonPointerUp() { rightButtonPointerDown = false; }
	public void JumpButtonPointerDown() { jumpButtonPointerDown = true; }
	public void JumpButtonPointerUp() { jumpButtonPointerDown = false; }
	public void LetGoButtonPointerDown() { letGoButtonPointerDown = true; }
	public void LetGoButtonPointerUp() { letGoButtonPointerDown = false; }
	public void PauseButtonClicked() { GameManager.Pause(); }
}
