/*
 * Checks that object transforms and camera state round-trip through XML files under
 * Application.dataPath/Data. The constructor points Application.dataPath at a fresh temporary
 * folder for each test, and Dispose deletes it, so no test sees another's files. Gravity is zeroed
 * so physics cannot move objects between saving and loading.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J05 save and restore state as XML under Application.dataPath/Data.</summary>
public class SaveStateTests : GameTest, System.IDisposable
{
    /// <summary>
    /// Full path of the Data folder the save code writes into.
    /// </summary>
    readonly string data;

    public SaveStateTests()
    {
        Application.dataPath = Path.Combine(Path.GetTempPath(), "FlingyCatData" + System.Guid.NewGuid().ToString("N"));
        data = Directory.CreateDirectory(Path.Combine(Application.dataPath, "Data")).FullName;
        Physics2D.gravity = Vector2.zero;
    }

    public void Dispose() { Directory.Delete(Application.dataPath, true); }

    [Fact]
    public void The_save_scene_button_saves_every_transform_and_loading_puts_them_back()
    {
        GameObject crate = null, board = null;
        EngineHost.Build(() =>
        {
            new GameObject("Cat").AddComponent<PlayerControllerScript>();
            crate = new GameObject("Crate");
            crate.transform.position = new Vector3(1, 2);
            board = Level.Child(crate, "Board", new Vector3(0.5f, 0));
            board.transform.rotation = Quaternion.Euler(0, 0, 30);
        });
        PlayerControllerScript player = Object.FindObjectOfType<PlayerControllerScript>();
        player.SaveSceneButtonPointerDown();
        // Pressing alone must not save; the file appears only once the pointer is released.
        EngineHost.Frame();
        Assert.False(File.Exists(Path.Combine(data, "Title.xml")));
        player.SaveSceneButtonPointerUp();
        EngineHost.Frame();
        Assert.Contains("<Name>Board</Name>", File.ReadAllText(Path.Combine(data, "Title.xml")));

        crate.transform.position = new Vector3(-4, 0);
        board.transform.rotation = Quaternion.identity;
        // Loading must move the crate back and restore the board's rotation; the board's world
        // position follows from its parent, (1, 2) plus the local (0.5, 0) giving (1.5, 2).
        GameManager.LoadCurrentScene();

        Assert.Equal(new Vector3(1, 2), crate.transform.position);
        Assert.Equal(new Vector3(1.5f, 2), board.transform.position);
        Assert.Equal(30, board.transform.eulerAngles.z, 3);
    }

    /// <summary>The camera rig CameraBounds works on: the holder, the main camera with a background
    /// camera under it, and the three edge objects placed on the view's edges so that Update
    /// leaves the holder and the size where they are.</summary>
    static CameraBounds CameraRig()
    {
        CameraBounds bounds = null;
        EngineHost.Build(() =>
        {
            GameObject holder = new GameObject("CameraHolder");
            GameObject main = Level.Child(holder, "Main Camera", new Vector3(0, 0, -10));
            main.tag = "MainCamera";
            main.AddComponent<Camera>().orthographicSize = 5;
            Level.Child(main, "BackgroundCamera").AddComponent<Camera>().orthographicSize = 8;
            bounds = holder.AddComponent<CameraBounds>();
            bounds.useCameraGameObjects = true;
            bounds.cameraTopObj = Level.Child(holder, "CameraTop", new Vector3(0, 5));
            bounds.cameraBottomObj = Level.Child(holder, "CameraBottom", new Vector3(0, -5));
            // With orthographic size 5 the view is 10 units tall; at a 1920 by 1080 aspect its
            // half width is 5 × 1920 / 1080, about 8.89, so the side marker sits exactly on the
            // left edge.
            bounds.cameraSideObj = Level.Child(holder, "CameraSide", new Vector3(-5 * 1920f / 1080f, 0));
        });
        EngineHost.Frame();
        return bounds;
    }

    [Fact]
    public void Camera_bounds_save_the_holder_with_the_camera_size_and_load_and_delete_it()
    {
        CameraBounds bounds = CameraRig();
        Camera main = Camera.main;
        Camera background = GameObject.Find("BackgroundCamera").GetComponent<Camera>();
        bounds.SaveBounds = true;
        EngineHost.Frame();
        // SaveBounds acts as a one-shot request that is cleared after the frame that saves.
        Assert.False(bounds.SaveBounds);
        Assert.Equal(5, GameManager.LoadGameObjectState(bounds.gameObject).CameraOrthographicSize, 3);
        Assert.Equal(8, GameManager.LoadGameObjectState(background.gameObject).CameraOrthographicSize, 3);
        // An object without a camera is saved with −1 as its orthographic size.
        Assert.Equal(-1, GameManager.LoadGameObjectState(bounds.cameraTopObj).CameraOrthographicSize);

        bounds.cameraTopObj.transform.position = new Vector3(0, 9);
        main.orthographicSize = 12;
        background.orthographicSize = 1;
        bounds.LoadBounds = true;
        EngineHost.Frame();

        Assert.Equal(5, main.orthographicSize, 3);
        Assert.Equal(8, background.orthographicSize, 3);
        Assert.Equal(5, bounds.cameraTopObj.transform.position.y, 3);
        // The holder still sits at the origin after loading, since the restored edge objects again
        // match the view.
        Assert.Equal(0, bounds.transform.position.magnitude, 3);
        // Loading deletes the saved files, leaving the Data folder empty.
        Assert.Empty(Directory.GetFiles(data));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_state_never_saved_throws_and_an_unreadable_one_loads_as_null()
    {
        GameObject crate = new GameObject("Crate");
        // A state that was never saved has no file, and the load lets the FileNotFoundException
        // escape.
        Assert.Throws<FileNotFoundException>(() => GameManager.LoadGameObjectState(crate));

        // A truncated document makes the load return null instead of throwing.
        File.WriteAllText(Path.Combine(data, "TitleCrate.xml"), "<GameObjectState><Position>");
        Assert.Null(GameManager.LoadGameObjectState(crate));
    }
}
