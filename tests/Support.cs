using System.Collections.Generic;
using Assets.Scripts.Models;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from a fresh world and a fresh run: the engine reset to the build list below
/// with its first scene loaded, and the game's run state as a new game has it.
/// </summary>
public abstract class GameTest
{
    public static readonly string[] BuildScenes = { "Title", "01Gratitude01", "01Gratitude02", "Courage_01", "TransitionScene" };

    protected GameTest()
    {
        EngineHost.Reset(BuildScenes);
        GameManager.levelState = GameManager.LevelState.Playing;
        GameManager.numBalls = GameManager.initialNumBalls;
        GameManager.numCoins = GameManager.cratesBusted = GameManager.bottlesBusted = 0;
        GameManager.isPaused = GameManager.pointerOverPause = GameManager.loading = GameManager.highScoreUpdated = false;
        GameManager.musicOn = GameManager.soundOn = true;
        GameManager.highScore = null;
        GameManager.highScoreRank = -1;
        GameManager.leaderboard = new List<FlingyCatHighScores>();
        GameManager.CurrentGameplayScene = 1;
        GameManager.NextSceneToLoad = 0;
        GameManager.NumLives = 0;
        GameManager.CanLoseLives = false;
        GameManager.OriginalBallVariables = null;
    }

    /// <summary>The example's level, built as its scene holds it, after its first frames.</summary>
    protected static void PlayLevel()
    {
        EngineHost.Build(Level.Build);
        EngineHost.Frames(3);
    }

    protected static Vector2 ScreenPoint(Vector3 world)
    {
        Vector3 viewport = Camera.main.WorldToViewportPoint(world);
        return new Vector2(viewport.x * Screen.width, viewport.y * Screen.height);
    }

    /// <summary>Presses at one world point, drags to another over a few frames and lets go.</summary>
    protected static void Drag(Vector3 from, Vector3 to, int frames = 5)
    {
        for (int i = 0; i <= frames; i++)
        {
            EngineHost.SetMouse(ScreenPoint(from + (to - from) * ((float)i / frames)), true);
            EngineHost.Frame();
        }
        EngineHost.SetMouse(ScreenPoint(to), false);
        EngineHost.Frame();
    }
}
