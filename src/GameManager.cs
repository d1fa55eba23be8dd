/*
 * Holds the game's shared state and helper routines as static members: level and stage progress,
 * lives, coins and busted-object counts, pause and audio settings, and cached camera lookups.
 * Gameplay code reads and writes these fields directly. GetPlayerScore folds the counters into one
 * score that postScore uploads, and RestartGame resets them before loading build index 0.
 * Recursive hierarchy helpers walk a GameObject and its children to collect objects, toggle
 * collider pairs, sum mass or momentum, or apply forces. Scene and object state goes to XML files
 * under the data path. The coroutines exchange stats and scores with a server as JSON, set the
 * shared loading flag while a request runs, and must be driven by a runner such as a
 * MonoBehaviour's StartCoroutine.
 */
using System.Collections;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.IO;
using Assets.Scripts.Models;
using Assets.Scripts;

/// <summary>
/// Every member is static, so nothing here depends on an instance of this ScriptableObject.
/// </summary>
public class GameManager : ScriptableObject
{
    /// <summary>
    /// Members count up from 0, but Water is pinned to 4, so index 3 is skipped and every later
    /// member moves up by one. UI is 5, CoinLayer is 6 and Bg1BreakWheelLayer is 27. The first five
    /// match Unity's built-in layers, and a member can be cast to int for ChangeLayer.
    /// </summary>
    public enum GameObjectLayers
    {
        Default,
        TransparentFX,
        IgnoreRaycast,
        Water = 4,
        UI,
        CoinLayer,
        FishLayer,
        WheelLineLayer,
        WheelLayer,
        RopeLayer,
        CatLayer,
        DeathGroundLayer,
        BreakWheelLayer,
        ZipLineLayer,
        ZipWheelLayer,
        MineCartLayer,
        OnlyCollidesWithTerrain,
        Background1,
        Background2,
        Background3,
        Background4,
        Bg1WheelLineLayer,
        Bg1WheelLayer,
        Bg1RopeLayer,
        Bg1CatLayer,
        Bg1DeathGroundLayer,
        Bg1BreakWheelLayer,
    }

    /// <summary>
    /// Starts as Playing, not PrePlaying, so code that reads it before any level sets it sees a
    /// running level.
    /// </summary>
    public static LevelState levelState = LevelState.Playing;
    public enum LevelState
    {
        PrePlaying,
        Playing,
        PreSuccess,
        Success,
        Failure
    }

    public enum Stage
    {
        Spring,
        SpringCarnival,
        Cliffs,
        Caves,
        Ice,
        Final
    }
    /// <summary>
    /// RestartGame sets this back to Spring.
    /// </summary>
    public static Stage CurrentStage = Stage.Spring;

    /// <summary>
    /// The starting life count; RestartGame copies it into numBalls.
    /// </summary>
    public static int initialNumBalls = 9;
    /// <summary>
    /// Lives left. Each is worth 100 points in GetPlayerScore and is sent as the end-of-level life
    /// count by postStats and postScore.
    /// </summary>
    public static int numBalls = 9;
    public static int numCoins = 0;
    public static int cratesBusted = 0;
    public static int bottlesBusted = 0;

    public static bool ShowCatAIProjectionLines = true;

    //--------------------------- JUST SETTINGS --------------------------//
    public static float origTimeScale = 1.0f;

    // use this to look up score server-side
    public static String sessionId = "";

    /// <summary>
    /// Set by putScore once its request finishes, whether or not it succeeded, and cleared by
    /// RestartGame.
    /// </summary>
    public static bool highScoreUpdated = false;

    /// <summary>
    /// Stays -1 until getHighScoreRank succeeds. It is 1-based, because one is added to the
    /// server's value.
    /// </summary>
    public static int highScoreRank = -1;

    public static List<FlingyCatHighScores> leaderboard = new List<FlingyCatHighScores>();

    /// <summary>
    /// One flag shared by every request coroutine. If two requests overlap, the first to finish
    /// clears it while the other is still running.
    /// </summary>
    public static bool loading = false;


    /// <summary>
    /// Records the result of Pause. Pause itself decides from Time.timeScale, not from this flag.
    /// </summary>
    public static bool isPaused = false;
    public static bool pointerOverPause = false;
    public static bool musicOn = true;
    public static bool soundOn = true;

    public static float musicVolume = 0.6f;
    public static float soundVolume = 1.0f;

    /// <summary>
    /// Each call makes a new GUID. postStats and postScore send it with their data, and RestartGame
    /// leaves it unchanged.
    /// </summary>
    public static void EstablishSessionId() {
        sessionId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Scans the CatControllerScript instances found in the scene and returns the first one flagged
    /// isPlayer1, or null if none is.
    /// </summary>
    public static GameObject GetPlayer1()
    {
        foreach (CatControllerScript c in FindObjectsOfType<CatControllerScript>())
        {
            if (c.isPlayer1)
            {
                return c.gameObject;
            }
        }
        return null;
    }
    /// <summary>
    /// For example, scene index 3, 5 lives, 42 coins, 2 bottles and 4 crates give 300 + 500 + 42 +
    /// 10 + 20 = 872.
    /// </summary>
    public static int GetPlayerScore() {
        // player gets 100 points for each level
        int playerScore = (CurrentGameplayScene * 100)
                          // player gets 100 points for each life remaining
                          + (numBalls * 100)
                          // player gets one point for every coin
                          + numCoins
                          // player gets five points for each busted bottle or crate
                          + (bottlesBusted * 5) + (cratesBusted * 5);
        return playerScore;
    }

    /// <summary>
    /// A toggle keyed on Time.timeScale. Zero or less restores origTimeScale, and anything else
    /// freezes time at 0, so calling it twice returns to the starting state.
    /// </summary>
    public static void Pause()
    {
        if (Time.timeScale <= 0.0f)
        {
            Time.timeScale = origTimeScale;
            isPaused = false;
        } else
        {
            Time.timeScale = 0.0f;
            isPaused = true;
        }
    }

    /// <summary>
    /// Builds the list in pre-order: the parent first, then each child's whole subtree in child
    /// order. With recursive false it returns only the parent and its direct children.
    /// </summary>
    public static List<GameObject> GetSelfAndAllChildren(GameObject parent, bool recursive = true) {
        List<GameObject> allChildren = new List<GameObject>();
        allChildren.Add(parent);
        for (int childIndex = 0; childIndex < parent.transform.childCount; childIndex++) {
            if (recursive) {
                allChildren.AddRange(GetSelfAndAllChildren(parent.transform.GetChild(childIndex).gameObject, true));
            } else {
                allChildren.Add(parent.transform.GetChild(childIndex).gameObject);
            }
        }
        return allChildren;
    }

    /// <summary>
    /// Disables collisions between every pair of colliders in the subtree, including colliders on
    /// the same object. The outer loop runs to the last object too, so its own colliders are
    /// covered. The work grows with the square of the collider count.
    /// </summary>
    public static void IgnoreAllChildCollisions(GameObject topParent) {
        // Take care of collisions shared between the children of this topParent
        List<GameObject> gameObjectsToIgnore = GetSelfAndAllChildren(topParent);
        // Each object is paired with itself and with every later object in the list, so each
        // unordered pair of objects is visited once.
        for (int i = 0; i < gameObjectsToIgnore.Count; i++) {
            Collider2D[] colliders = gameObjectsToIgnore[i].GetComponents<Collider2D>();
            if (colliders != null) {
                for (int d = 0; d < colliders.Length; d++) {
                    // Starting j at i rather than 0 avoids repeating pairs already handled from
                    // the other side. When j equals i, the object's own colliders are paired with
                    // each other.
                    for (int j = i; j < gameObjectsToIgnore.Count; j++) {
                        Collider2D[] otherColliders = gameObjectsToIgnore[j].GetComponents<Collider2D>();
                        if (otherColliders != null) {
                            for (int e = 0; e < otherColliders.Length; e++) {
                                Physics2D.IgnoreCollision(colliders[d], otherColliders[e], true);							
                            }		
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs every collider in parent1's subtree with every collider in parent2's subtree. The
    /// ignore flag also lets the same walk turn collisions back on. Objects whose names appear in
    /// exceptionNames are skipped on either side.
    /// </summary>
    public static void IgnoreAllCollisions(GameObject parent1, GameObject parent2, bool ignore, List<string> exceptionNames = null) {
        List<GameObject> gameObject1s = GetSelfAndAllChildren(parent1);

        // Take care of collisions between the topParent and the topParentToIgnore's subtree
        List<GameObject> gameObject2s = GetSelfAndAllChildren(parent2);

        foreach (GameObject bo in gameObject2s) {
            // The match is on the exact object name, so every object sharing an excepted name is
            // skipped, wherever it sits in either tree.
            if (exceptionNames != null && exceptionNames.Contains(bo.name)) {
                continue;
            }
            Collider2D[] collider2Ds = bo.GetComponents<Collider2D>();
            foreach (Collider2D bc in collider2Ds) {
                foreach (GameObject go in gameObject1s) {
                    if (exceptionNames != null && exceptionNames.Contains(go.name)) {
                        continue;
                    }
                    Collider2D[] collider1Ds = go.GetComponents<Collider2D>();
                    foreach (Collider2D gc in collider1Ds) {
                        Physics2D.IgnoreCollision(gc, bc, ignore);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The flag is inverted: the default false enables colliders and true disables them. With
    /// recursive false, only the parent's own colliders change.
    /// </summary>
    public static void EnableColliders(GameObject parent, bool disable = false, bool recursive = true) {
        if (recursive) {
            foreach (GameObject bo in GetSelfAndAllChildren(parent)) {
                Collider2D[] collider2DS = bo.GetComponents<Collider2D>();
                foreach (Collider2D bc in collider2DS) {
                    bc.enabled = !disable;
                }
            }
        } else {
            Collider2D[] collider2Ds = parent.GetComponents<Collider2D>();
            foreach (Collider2D bc in collider2Ds) {
                bc.enabled = !disable;
            }
        }
    }

    public static OriginalObjectVariables OriginalBallVariables { get; set; }

    //---------------------------------- CAMERAS ---------------------------//
    private static GameObject _cameraHolder = null;
    /// <summary>
    /// Resolved lazily and cached. It prefers the CameraController's object and falls back to a
    /// scene search for an object named CameraHolder.
    /// </summary>
    public static GameObject CameraHolder {
        get {
            // Unity's overloaded == treats a destroyed object as null, so a holder lost when a
            // scene unloads is looked up again on the next access.
            if (_cameraHolder == null) {
                _cameraHolder = CameraController != null ? CameraController.gameObject : null;
                if (_cameraHolder == null) {
                    _cameraHolder = GameObject.Find("CameraHolder");
                }
            }
            return _cameraHolder;
        }
    }

    /// <summary>
    /// Needs CameraHolder to resolve to an object that has a FollowPlayer component. Otherwise the
    /// GetComponent result is dereferenced as null.
    /// </summary>
    public static void DisableCameraFollow() {
        CameraHolder.GetComponent<FollowPlayer>().enabled = false;
    }

    public static void EnableCameraFollow() {
        CameraHolder.GetComponent<FollowPlayer>().enabled = true;
    }

    private static CameraController _cameraController = null;
    /// <summary>
    /// Cached after the first scene search and searched again once the cached controller is
    /// destroyed.
    /// </summary>
    public static CameraController CameraController {
        get {
            if (_cameraController == null) {
                _cameraController = FindObjectOfType<CameraController>();
            }
            return _cameraController;
        }
    }

    private static List<Camera> _backgroundCameras = null;
    public static List<Camera> BackgroundCameras {
        get {
            // The cache is rebuilt when it was never filled, came back empty, or its first camera
            // has been destroyed. If the main camera has no camera children, the scan runs on
            // every access.
            if (_backgroundCameras == null || _backgroundCameras.Count == 0 || _backgroundCameras[0] == null) {
                _backgroundCameras = new List<Camera>();
                if (Camera.main != null) {
                    // The non-recursive walk looks only at direct children of the main camera. The
                    // main camera itself is first in that list and is filtered out.
                    foreach (GameObject bgCamGo in GetSelfAndAllChildren(Camera.main.gameObject, false)) {
                        if (bgCamGo != Camera.main.gameObject && bgCamGo.GetComponent<Camera>() != null) {
                            _backgroundCameras.Add(bgCamGo.GetComponent<Camera>());
                        }
                    }
                }
            }
            return _backgroundCameras;
        }
    }

    private static AuthorContainer _authorContainer;

    /// <summary>
    /// Only the transform's pivot is tested. It must fall inside the 0 to 1 viewport range on x and
    /// y and not behind the camera (z at least 0). A sprite that is partly on screen but has its
    /// pivot off screen counts as not visible. Camera.main must exist.
    /// </summary>
    public static bool IsVisibleToCamera(Transform transform)
    {
        Vector3 position = Camera.main.WorldToViewportPoint(transform.position);
        return position.x >= 0 && position.y >= 0 && position.x <= 1 && position.y <= 1 && position.z >= 0;
    }

    /// <summary>
    /// Starts from the parent's bodies and its children's bodies, then makes one pass over all
    /// joints, adding the far end of any joint that touches the set. Because this is a single pass,
    /// a body two joints away is only caught if the joint order happens to allow it. The parent's
    /// own body is added once, directly, and skipped among its children's bodies.
    /// </summary>
    public static List<Rigidbody2D> getBodiesConnectedByJoints(GameObject parent) {
        List<Rigidbody2D> connectedBodies = new List<Rigidbody2D>();
        Joint2D[] allJoints = FindObjectsOfType<Joint2D>();
        Rigidbody2D parentBody = parent.GetComponent<Rigidbody2D>();
        if (parentBody != null) {
            connectedBodies.Add(parentBody);
        }
        connectedBodies.AddRange(Array.FindAll(parent.GetComponentsInChildren<Rigidbody2D>(), body => body != parentBody));

        for (int i = 0; i < allJoints.Length; i++) {
            if (allJoints[i].connectedBody != null) {
                Rigidbody2D jointBody = allJoints[i].GetComponent<Rigidbody2D>();
                if (jointBody != null) {
                    bool connectedBodyListed = connectedBodies.Contains(allJoints[i].connectedBody);
                    bool jointBodyListed = connectedBodies.Contains(jointBody);
                    // A far end is added only when exactly one end of the joint is already listed.
                    // Joints with both ends listed, or neither, leave the list unchanged. For
                    // example, if body A is listed and a joint on B connects to A, B is added, and
                    // a later joint from C to B then adds C.
                    if (connectedBodyListed && !jointBodyListed) {
                        connectedBodies.Add(jointBody);
                    } else if (!connectedBodyListed && jointBodyListed) {
                        connectedBodies.Add(allJoints[i].connectedBody);
                    }
                }
            }
        }
        return connectedBodies;
    }

    /// <summary>
    /// Sums the masses of the bodies getBodiesConnectedByJoints finds, so it covers bodies outside
    /// the hierarchy but is limited by that method's single pass. A null object gives 0.
    /// </summary>
    public static float getTotalMassViaJoints(GameObject theGameObject) {
        float totalMass = 0.0f;
        if (theGameObject == null)
        {
            return totalMass;
        }

        // just get the total mass connected by joints, irrespective of parent structure
        List<Rigidbody2D> connectedBodies = getBodiesConnectedByJoints(theGameObject);
        foreach (Rigidbody2D body in connectedBodies) {
            totalMass += body.mass;
        }

        return totalMass;
    }

    /// <summary>
    /// Adds the object's own Rigidbody2D mass, if any, to the recursive totals of all its children,
    /// whatever their joints. Objects without a body add 0, so an empty tree gives 0.
    /// </summary>
    public static float getTotalMass(GameObject theGameObject) {
        float totalMass = 0.0f;
        if (theGameObject == null)
        {
            return totalMass;
        }
        Rigidbody2D rb = theGameObject.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            totalMass = rb.mass;
        }
        for (int i = theGameObject.transform.childCount - 1; i >= 0; i--) {
            totalMass += getTotalMass(theGameObject.transform.GetChild(i).gameObject);
        }    
        return totalMass;
    }

    /// <summary>
    /// Sums mass times velocity over the object and all its descendants that have a Rigidbody2D.
    /// Reverse child order does not change the sum.
    /// </summary>
    public static Vector2 getTotalMomentum(GameObject theGameObject) {
        Vector2 momentum = Vector2.zero;
        if (theGameObject == null)
        {
            return momentum;
        }
        Rigidbody2D rb = theGameObject.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            momentum = rb.mass * rb.velocity;
        }
        for (int i = theGameObject.transform.childCount - 1; i >= 0; i--) {
            momentum += getTotalMomentum(theGameObject.transform.GetChild(i).gameObject);
        }    
        return momentum;
    }

    /// <summary>
    /// Depth-first search that checks the object itself before any child, and children from last to
    /// first. When names repeat, the match under the later child wins, and the object itself wins
    /// over any descendant.
    /// </summary>
    public static GameObject getDescendant(GameObject predecessor, string name) {
        if (predecessor.name == name) {
            return predecessor;
        }
        for (int i = predecessor.transform.childCount - 1; i >= 0; i--) {
            GameObject descendant = getDescendant(predecessor.transform.GetChild(i).gameObject, name);
            if (descendant != null) {
                return descendant;
            }
        }
        return null;
    }

    /// <summary>
    /// Climbs to the root of the hierarchy. A root object returns itself and null returns null.
    /// </summary>
    public static GameObject getTopLevelParent(GameObject child) {
        if (child == null || child.transform.parent == null) {
            return child;
        }
        return getTopLevelParent(child.transform.parent.gameObject);
    }

    /// <summary>
    /// Walks up parent links only, so an object is never its own descendant. A root object, or a
    /// null ancestor, gives false.
    /// </summary>
    public static bool isDescendantOf(GameObject descendant, GameObject ancestor) {
        if (descendant == null || descendant.transform.parent == null) {
            return false;
        }
        if (descendant.transform.parent.gameObject == ancestor) {
            return true;
        }
        return isDescendantOf(descendant.transform.parent.gameObject, ancestor);
    }

    /// <summary>
    /// The "null" text check treats Unity's fake-null placeholder component as missing. Returns null
    /// when no ancestor has the component.
    /// </summary>
    public static GameObject getMeOrAncestorHavingComponent<T>(GameObject child) {
        var result = child.GetComponent<T>();
        bool hasComponent = true;
        if (result == null || result.ToString().ToLower() == "null") {
            hasComponent = false;
        }

        if (child == null || hasComponent) {
            return child;
        }
        // Reaching the root without finding the component ends the climb with null.
        if (child.transform.parent == null) {
            return null;
        }
        return getMeOrAncestorHavingComponent<T>(child.transform.parent.gameObject);
    }

    /// <summary>
    /// Pre-order search that returns the first object holding the component. The object itself is
    /// checked first, then each child's subtree in child order, and null is returned if none has
    /// it.
    /// </summary>
    public static GameObject getMeOrDescendantHavingComponent<T>(GameObject parent) {
        var result = parent.GetComponent<T>();
        bool hasComponent = true;
        if (result == null || result.ToString().ToLower() == "null") {
            hasComponent = false;
        }

        if (parent == null || hasComponent) {
            return parent;
        }

        GameObject descendent = null;

        for (int i = 0; i < parent.transform.childCount; i++) {
            descendent = getMeOrDescendantHavingComponent<T>(parent.transform.GetChild(i).gameObject);
            if (descendent != null) {
                break;
            }
        }
        return descendent;
    }	

    /// <summary>
    /// The added force equals the body's weight under Physics2D.gravity, pointing up, and it acts
    /// for one physics step only. Gravity is therefore cancelled only while this is called every
    /// step, for the object and every descendant.
    /// </summary>
    public static void negateGravity(GameObject theGameObject) {
        if (theGameObject == null)
        {
            return;
        }
        Rigidbody2D rb = theGameObject.GetComponent<Rigidbody2D>();
        if (rb != null) {
            rb.AddForce(-Physics2D.gravity * rb.mass);
        }

        for (int i = theGameObject.transform.childCount - 1; i >= 0; i--) {
            negateGravity(theGameObject.transform.GetChild(i).gameObject);
        }
    }

    public static void negateGravityAndVerticalVelocity(GameObject theGameObject) {
        if (theGameObject == null)
        {
            return;
        }
        Rigidbody2D rb = theGameObject.GetComponent<Rigidbody2D>();
        if (rb != null) {
            rb.AddForce(-Physics2D.gravity * rb.mass);
            // An impulse of -vy times mass changes velocity by -vy, which brings vertical speed to
            // zero at once. Descendants go through negateGravity, so only this object's own
            // vertical speed is zeroed.
            rb.AddForce(new Vector2(0.0f, -rb.velocity.y * rb.mass), ForceMode2D.Impulse);
        }

        for (int i = theGameObject.transform.childCount - 1; i >= 0; i--) {
            negateGravity(theGameObject.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// For each body in the tree, the vertical velocity is zeroed first. A force then cancels
    /// gravity and adds jumpForce times mass, so the resulting acceleration equals jumpForce
    /// whatever the mass.
    /// </summary>
    public static void Jump(GameObject theGameObject, Vector2 jumpForce) {
        if (theGameObject == null)
        {
            return;
        }
        Rigidbody2D rb = theGameObject.GetComponent<Rigidbody2D>();
        if (rb != null) {
            rb.AddForce(new Vector2(0.0f, -rb.velocity.y * rb.mass), ForceMode2D.Impulse);
            rb.AddForce(-Physics2D.gravity * rb.mass + jumpForce * rb.mass);
        }

        for (int i = theGameObject.transform.childCount - 1; i >= 0; i--) {
            Jump(theGameObject.transform.GetChild(i).gameObject, jumpForce);
        }
    }

    /// <summary>
    /// Matches the exact material name, case-sensitively. A null material and unknown names share
    /// the default -0.1.
    /// </summary>
    public static float GetBuoyancy(PhysicsMaterial2D physicsMaterial) {
        if (physicsMaterial == null) { return -0.1f; }

        switch (physicsMaterial.name)
        {
            case "Stone":
                return 0.4f;
            case "Wood":
                return -0.5f;
            case "Metal":
                return 0.2f;
            default:
                return -0.1f;
        }
    }

    /// <summary>
    /// Atan2 is called as (x, y), so the angle is measured clockwise from the +y axis. Negative x
    /// values are shifted into the upper half of a full turn, giving a range of 0 up to 360 degrees
    /// or 2π. For example, (1, 0) gives 90 and (-1, 0) gives -90 + 360 = 270.
    /// </summary>
    public static float VectorToAngle (Vector2 p_vector2, bool inDegrees) {
        float unitFactor = inDegrees ? Mathf.Rad2Deg : 1;

        if (p_vector2.x < 0)
        {
            return (inDegrees ? 360 : 2 * Mathf.PI) - (Mathf.Atan2 (p_vector2.x, p_vector2.y) * unitFactor * -1);
        }

        return (Mathf.Atan2 (p_vector2.x, p_vector2.y) * unitFactor);
    }

    /// <summary>
    /// Gameplay is resolved to a concrete scene name through CurrentGameplayScene, while every
    /// other value loads the scene whose name equals the enum member's name. CurrentLoadedScene is
    /// updated right after the load call.
    /// </summary>
    public static void LoadScene(GameScenes scene)
    {
        SceneManager.LoadScene(scene == GameScenes.Gameplay ? GetGameplayScene(CurrentGameplayScene) : scene.ToString());
        CurrentLoadedScene = scene;
    }
    public enum GameScenes
    {
        Title,
        Level1,
        TransitionScene,
        CatDead,
        PreLevel,
        Gameplay,
        BonusLevel_HighJump,
        BonusLevel_HillJump,
        BonusLevel_HangGlider
    }
    public static int NextSceneToLoad = 0;
    public static GameScenes CurrentLoadedScene = GameScenes.Title;
    public static int CurrentGameplayScene = 1;
    public static int NumLives = 0;
    public static bool CanLoseLives = false;

    public static string GetGameplayScene(int gameplayScene)
    {
        // An out-of-range index has a side effect: it resets CurrentGameplayScene to 1 and returns
        // that scene. For example, 9 becomes 1. Index 8 passes this check but has no case and
        // falls to the default.
        if (gameplayScene < 0 || gameplayScene > 8)
        {
            CurrentGameplayScene = 1;
            return GetGameplayScene(CurrentGameplayScene);
        }
        switch(gameplayScene)
        {
            case 0:
                return "01Gratitude01";
            case 1:
                return "01Gratitude02";
            case 2:
                return "Courage_01";
            case 3:
                return "03Courage01";
            case 4:
                return "03Courage03";
            case 5:
                return "BonusLevel_HillJump"; 
            case 6:
                return "BonusLevel_HighJump";
            case 7:
                return "BonusLevel_HangGlider";
            default:
                return "01Gratitude01";
        }        
    }

    private static GameStateContainer _gameStateContainer = null;

    /// <summary>
    /// The container is created on first use and kept. The file is named after the active scene,
    /// under a Data folder in Application.dataPath.
    /// </summary>
    public static void SaveCurrentScene()
    {
        if (_gameStateContainer == null)
        { 
            _gameStateContainer = new GameStateContainer();
        }
        string fileDataPath = Path.Combine(Application.dataPath, "Data/" + SceneManager.GetActiveScene().name + ".xml");
        _gameStateContainer.SaveScene(SceneManager.GetActiveScene(), fileDataPath);
    }

    /// <summary>
    /// Replaces the cached container with the one read from the active scene's file, then applies
    /// it to the scene. File.ReadAllText throws if that file has not been saved yet.
    /// </summary>
    public static void LoadCurrentScene()
    {
        _gameStateContainer = XMLSerializer.DeserializeObject<GameStateContainer>(
            File.ReadAllText(Path.Combine(Application.dataPath, "Data/" + SceneManager.GetActiveScene().name + ".xml")));
        _gameStateContainer.LoadScene(SceneManager.GetActiveScene());
    }

    public static void SaveGameObjectState(GameObject gameObject, 
        float cameraOrthographicSize = -1)
    {
        if (_gameStateContainer == null)
        {
            _gameStateContainer = new GameStateContainer();
        }
        // The scene name and object name are joined with nothing between them. For example, scene
        // Level and object Cat give LevelCat.xml. LoadGameObjectState and DeleteGameObjectState
        // rebuild the same path.
        string fileDataPath = Path.Combine(Application.dataPath, "Data/" + SceneManager.GetActiveScene().name + gameObject.name + ".xml");
        _gameStateContainer.SaveObject(gameObject, fileDataPath, cameraOrthographicSize);
    }

    public static GameObjectState LoadGameObjectState(GameObject gameObject)
    {
        return XMLSerializer.DeserializeObject<GameObjectState>(
            File.ReadAllText(Path.Combine(Application.dataPath, "Data/" + SceneManager.GetActiveScene().name + gameObject.name + ".xml")));
    }

    public static void DeleteGameObjectState(GameObject gameObject) {
        File.Delete(Path.Combine(Application.dataPath, "Data/" + SceneManager.GetActiveScene().name + gameObject.name + ".xml"));
    }

    /// <summary>
    /// Sets the layer on the object and every descendant. ChangeSortingLayer does the same for
    /// sorting layers, but only objects with a SpriteRenderer change.
    /// </summary>
    public static void ChangeLayer(GameObject gameObject, int layer) {
        gameObject.layer = layer;
        for(int i = gameObject.transform.childCount-1; i >= 0; i--) {
            ChangeLayer(gameObject.transform.GetChild(i).gameObject, layer);
        }
    }

    public static void ChangeSortingLayer(GameObject gameObject, string sortingLayerName) {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        if (sr != null) {
            sr.sortingLayerName = sortingLayerName;
        }
        for(int i = gameObject.transform.childCount-1; i >= 0; i--) {
            ChangeSortingLayer(gameObject.transform.GetChild(i).gameObject, sortingLayerName);
        }
    }


    /// <summary>
    /// Treats p1-p2 and p3-p4 as segments. It returns their crossing point, or positiveInfinity
    /// when they miss. Parallel lines give either the average of the four points or
    /// positiveInfinity, depending on parallelOK.
    /// </summary>
    public static Vector2 FindIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, bool parallelOK)
    {
        // get the segments' parameters.
        var dx12 = p2.x - p1.x;
        var dy12 = p2.y - p1.y;
        var dx34 = p4.x - p3.x;
        var dy34 = p4.y - p3.y;

        // solve for intersection
        var denominator = dy12 * dx34 - dx12 * dy34;

        // A zero denominator makes this division infinite or NaN, and that is how parallel lines
        // are detected. For example, p1=(0,0), p2=(2,2), p3=(0,2), p4=(2,0) give a denominator of
        // 8, t1 = 4/8 = 0.5 and the point (1,1).
        var t1 = ((p1.x - p3.x) * dy34 + (p3.y - p1.y) * dx34) / denominator;
        if (float.IsNaN(t1) || float.IsInfinity(t1))
        {
            // the lines are parallel.
            // if they are parallel, return the midpoint between the lines.
            Vector2 parallelIntersection;
            if (parallelOK) {
                parallelIntersection = new Vector2((p1.x + p2.x +p3.x + p4.x) / 4.0f, (p1.y + p2.y +p3.y + p4.y) / 4.0f);
            } else {
                parallelIntersection = Vector2.positiveInfinity;
            }
            return parallelIntersection;
            // otherwise, we found our intersection, or there is no intersection at all.
        }

        var t2 = ((p3.x - p1.x) * dy12 + (p1.y - p3.y) * dx12) / -denominator;
        var intersection = new Vector2(
            p1.x + dx12 * t1,
            p1.y + dy12 * t1);

        // line1 is a segment and line2 is a segment, they intersect if:
        if (t1 >= 0 && t1 <= 1 && t2 >= 0 && t2 <= 1){
            return intersection;
        } else {
            return Vector2.positiveInfinity;
        }
    }

    /// <summary>
    /// Builds a slash-separated path from the root down. For example, a Wheel under Cart under
    /// Level gives "Level/Cart/Wheel".
    /// </summary>
    public static string GetGameObjectPath(GameObject gameObject) {
        string path = gameObject.name;
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent) {
            path = parent.gameObject.name + "/" + path;
        }
        return path;
    }

    public static GameObject GetGameObjectFromPath(string path) {
        string[] parsedPath = path.Split('/');

        // GameObject.Find looks up the first segment by name among active objects.
        GameObject curr = GameObject.Find(parsedPath[0]);
        if (curr == null) {
            return null;
        }
        for (int i = 1; i < parsedPath.Length; i++) {
            // Each later segment is searched at any depth under the current object, not just among
            // direct children. It can also match the current object itself if the names repeat, so
            // a round trip from GetGameObjectPath is exact only when names are unique.
            curr = getDescendant(curr, parsedPath[i]);
            if (curr == null) {
                return null;
            }
        }
        return curr;
    }

    public static void RestartGame() {
        // Unpauses first so the new scene does not start with time frozen.
        if (GameManager.isPaused) {
            GameManager.Pause();
        }
        GameManager.numCoins = 0;
        GameManager.cratesBusted = 0;
        GameManager.bottlesBusted = 0;
        GameManager.numBalls = GameManager.initialNumBalls;
        GameManager.highScore = null;
        GameManager.highScoreRank = -1;
        GameManager.leaderboard = new List<FlingyCatHighScores>();
        GameManager.highScoreUpdated = false;
        GameManager.CurrentStage = GameManager.Stage.Spring;
        // Restarts at scene index 0, the first gameplay scene, while the field's initial value is
        // 1.
        GameManager.CurrentGameplayScene = 0;
        GameManager.NextSceneToLoad = 0;
        GameManager.loading = false;
        // NextSceneToLoad is used here as a build index, so this loads the first scene in the
        // build settings.
        SceneManager.LoadScene(GameManager.NextSceneToLoad);
    }

    /// <summary>
    /// Read once when the class is first set up. The environment variable overrides the built-in
    /// default, and every request path is appended directly, so the value needs a trailing slash.
    /// </summary>
    private static string serverUrl = Environment.GetEnvironmentVariable("SCORE_SERVER_URL") ?? "https://scores.flingycat.example/";

    /// <summary>
    /// The caller supplies the level's starting time, lives and coins. The end values come from the
    /// current clock and the static counters. loading is cleared on both success and failure.
    /// </summary>
    public static IEnumerator postStats (DateTime startTime, int startLives, int startCoins) {
        loading = true;
        FlingyCatLevelStats theStats = new FlingyCatLevelStats {
            sessionId = sessionId,
            levelName = SceneManager.GetActiveScene().name,
            startTime = startTime,
            endTime = DateTime.Now,
            startLives = startLives,
            endLives = GameManager.numBalls,
            startCoins = startCoins,
            endCoins = GameManager.numCoins
        };

        String jsonifiedLevelStats = JsonConvert.SerializeObject(theStats);

        // UnityWebRequest.Post is given a placeholder form body. The next line replaces the upload
        // handler, so the request actually carries the JSON bytes.
        using (UnityWebRequest www = UnityWebRequest.Post(serverUrl + "api/flingy-cat-level-stats?key=" + Uri.EscapeDataString(CryptKeeper.generateKeyo()), "POST")){
            www.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonifiedLevelStats));
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.LogError(www.error);
                loading = false;
            } else {
                loading = false;
            }
        }
    }

    /// <summary>
    /// Builds the score from the current static counters and GetPlayerScore, with an empty player
    /// name and comments. PlayerName and PlayerComments can later be filled in and sent through
    /// putScore.
    /// </summary>
    public static IEnumerator postScore() {
        loading = true;
        FlingyCatHighScores theScore = new FlingyCatHighScores {
            sessionId = sessionId,
            LevelsCompleted = GameManager.CurrentGameplayScene,
            NumLivesAtEnd = GameManager.numBalls,
            NumCoins = GameManager.numCoins,
            BottlesBusted = GameManager.bottlesBusted,
            CratesBusted = GameManager.cratesBusted,
            TotalScore = GameManager.GetPlayerScore(),
            PlayerName = "",
            PlayerComments = ""
        };

        String jsonifiedHighScore = JsonConvert.SerializeObject(theScore);

        using (UnityWebRequest www = UnityWebRequest.Post(serverUrl + "api/flingy-cat-high-scores?key=" + Uri.EscapeDataString(CryptKeeper.generateKeyo()), "POST")){
            www.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonifiedHighScore));
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Access-Control-Allow-Origin", "*");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.LogError(www.error);
                loading = false;
            } else {
                // On success, the server's reply replaces highScore, so later calls such as
                // putScore and getHighScoreRank work from the stored record. On failure, highScore
                // keeps its previous value.
                GameManager.highScore = JsonConvert.DeserializeObject<FlingyCatHighScores>(System.Text.Encoding.Default.GetString(www.downloadHandler.data));

                loading = false;
            }
        }
    }

    /// <summary>
    /// Sends the whole record to a URL keyed by its ID, so the score passed in should be one
    /// returned by the server.
    /// </summary>
    public static IEnumerator putScore(FlingyCatHighScores score) {
        loading = true;
        String jsonifiedScore = JsonConvert.SerializeObject(score);

        using (UnityWebRequest www = UnityWebRequest.Put(serverUrl + "api/flingy-cat-high-scores/" + score.ID.ToString() + "?key=" + Uri.EscapeDataString(CryptKeeper.generateKeyo()), jsonifiedScore)){
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Access-Control-Allow-Origin", "*");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.LogError(www.error);

                // Set on failure too, so code waiting on this flag moves on either way. highScore
                // is replaced only on success.
                GameManager.highScoreUpdated = true;
                loading = false;
            } else {
                GameManager.highScore = JsonConvert.DeserializeObject<FlingyCatHighScores>(System.Text.Encoding.Default.GetString(www.downloadHandler.data));
                GameManager.highScoreUpdated = true;
                loading = false;
            }
        }
    }

    public static IEnumerator getHighScoreRank(int highScoreId) {
        loading = true;
        using (UnityWebRequest www = UnityWebRequest.Get(serverUrl + "api/flingy-cat-high-scores/" + highScoreId.ToString() + "/place?key=" + Uri.EscapeDataString(CryptKeeper.generateKeyo()))){
            www.SetRequestHeader("Access-Control-Allow-Origin", "*");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.LogError(www.error);
                loading = false;
            } else {
                // The server's integer is stored plus one. For example, 0 is stored as rank 1.
                GameManager.highScoreRank = JsonConvert.DeserializeObject<int>(System.Text.Encoding.Default.GetString(www.downloadHandler.data)) + 1;
                loading = false;
            }
        }
    }

    /// <summary>
    /// loading is set only after the request object is built. On failure, the current leaderboard
    /// list is kept unchanged.
    /// </summary>
    public static IEnumerator getLeaderboard() {
        using (UnityWebRequest www = UnityWebRequest.Get(serverUrl + "api/flingy-cat-high-scores?key=" + Uri.EscapeDataString(CryptKeeper.generateKeyo()))) {
            www.SetRequestHeader("Access-Control-Allow-Origin", "*");

            loading = true;
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.LogError(www.error);
                loading = false;
            } else {
                loading = false;
                GameManager.leaderboard = JsonConvert.DeserializeObject<List<FlingyCatHighScores>>(System.Text.Encoding.Default.GetString(www.downloadHandler.data));
            }
        }
    }
    #region Highjump HighScore and Scores
    public static Assets.Scripts.Models.FlingyCatHighScores highScore;
    /// <summary>
    /// Integer scores for the high-jump bonus level, while the hill-jump and hang-glider scores
    /// below are floats.
    /// </summary>
    public static int HighJumpScore = 0;
    public static int HighJumpHighScore = 0;
    #endregion
    public static float HillJumpScore = 0f;
    public static float HillJumpHighScore = 0f;
    public static float HangGliderScore = 0f;
    public static float HangGliderHighScore = 0f;

    ///<summary>
    /// returns number as a formatted string, 12 is "12th", 1 is "1st", 3 is "3rd".
    ///</summary>
    public static string NumberToPlace(int number) {
        // Padding to two digits ensures there is always a second-to-last digit. For example, 1
        // becomes "01" and ends as "1st". A tens digit of 1 forces "th", so 12 and 112 give "12th"
        // and "112th".
        string placenumber = number.ToString().PadLeft(2, '0');
        string secondtolastdigit = placenumber.Substring(placenumber.Length - 2, 1);
        string lastdigit = placenumber.Substring(placenumber.Length - 1, 1);

        if (secondtolastdigit == "1") {
            placenumber += "th";
        } else if(lastdigit == "1") {
            placenumber += "st";
        } else if(lastdigit == "2") {
            placenumber += "nd";
        } else if(lastdigit == "3") {
            placenumber += "rd";
        } else {
            placenumber += "th";
        }

        // Strips the single padding zero, so 0 gives "0th".
        if (placenumber.StartsWith("0")) {
            placenumber = placenumber.Substring(1);
        }
        return placenumber;
    }


    ///<summary>
    /// returns number as words, 123 is "one hundred and twenty-three", 1 is "one", 3 is "three", and 12 is "twelve"; with place, the last word is ordinal ("first", "third").
    ///</summary>
    public static string NumberToWords(int number, bool place = true) {
        // Zero returns "zero" even when place is true. A negative number is spelled as "minus"
        // plus the words for its absolute value.
        if (number == 0)
            return "zero";

        if (number < 0)
            return "minus " + NumberToWords(Math.Abs(number), place);
        string words = "";

        // Larger groups are spelled recursively as cardinals, with place false, so only the final
        // word can become ordinal. For example, 2,005 gives "two thousand and fifth".
        if ((number / 1000000) > 0) {
            words += NumberToWords(number / 1000000, false) + " million ";
            number %= 1000000;
        }
        if ((number / 1000) > 0) {
            words += NumberToWords(number / 1000, false) + " thousand ";
            number %= 1000;
        }
        if ((number / 100) > 0) {
            words += NumberToWords(number / 100, false) + " hundred ";
            number %= 100;
        }
        if (number > 0) {
            // "and" is inserted only when a larger group came before. For example, 105 as a
            // cardinal is "one hundred and five", while 5 is just "five".
            if (words != "") {
                words += "and ";
            }
            var unitsMap = new[] { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
            var placeMap = new[] { "th", "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth", "tenth", "eleventh", "twelfth", "thirteenth", "fourteenth", "fifteenth", "sixteenth", "seventeenth", "eighteenth", "nineteenth" };
            var tensMap = new[] { "zero", "ten", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
            if (number < 20) {
                words += place ? placeMap[number] : unitsMap[number];
            } else {
                words += tensMap[number / 10];
                // A whole tens value as a place turns "twenty" into "twentieth" by dropping the
                // final y and adding "ieth". For example, 23 as a place is "twenty-third".
                if ((number % 10) > 0)
                    words += "-" + (place ? placeMap[number % 10] : unitsMap[number % 10]);
                else if (place)
                    words = words.Substring(0, words.Length - 1) + "ieth";
            }
        } else {
            // A whole hundred, thousand or million: "one hundred" or, as a place, "one hundredth".
            words = words.TrimEnd() + (place ? "th" : "");
        }
        return words;
    }
}
