/*
 * Captures and restores the positions and rotations of scene objects, using XML text written by
 * XMLSerializer. SaveScene walks every root object and its descendants, records each one into
 * GameObjectStates and writes the whole container to disk. LoadScene reads no file: it matches
 * live objects against the records already in GameObjectStates by instance ID and applies their
 * stored pose. SaveObject and Load handle a single record on its own, which can also carry a
 * camera size.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateContainer
{
    public List<GameObjectState> GameObjectStates = new List<GameObjectState>(); 
    public void SaveScene(Scene scene, string path)
    {
        // Cleared first so that repeated saves don't pile up records from earlier calls.
        GameObjectStates.Clear();
        GameObject[] rootObjects = scene.GetRootGameObjects();
        foreach (GameObject rootObject in rootObjects)
        {
            foreach (var gameObject in GameManager.GetSelfAndAllChildren(rootObject, true))
            {
                var newGameObjectState = new GameObjectState();
                // LoadScene matches objects by this ID, not by Name.
                newGameObjectState.InstanceId = gameObject.GetInstanceID();
                newGameObjectState.Name = gameObject.name;
                newGameObjectState.Position = gameObject.transform.position;
                newGameObjectState.Rotation = gameObject.transform.rotation;

                GameObjectStates.Add(newGameObjectState);
            }
        }

        string xml = XMLSerializer.SerializeObject(this);
        File.WriteAllText(path, xml);
    }

    public void LoadScene(Scene scene)
    {
        GameObject[] rootObjects = scene.GetRootGameObjects();
        foreach (var rootObject in rootObjects)
        {
            foreach (var gameObject in GameManager.GetSelfAndAllChildren(rootObject, true))
            {
                // Linear scan for each object, so the cost grows as objects times records; every
                // record with a matching ID is applied, and the last one wins.
                foreach (GameObjectState gameObjectState in GameObjectStates)
                {
                    if (gameObject.GetInstanceID() == gameObjectState.InstanceId)
                    {
                        gameObject.transform.position = gameObjectState.Position;
                        gameObject.transform.rotation = gameObjectState.Rotation;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When no camera size is given, the default of -1 is written as is.
    /// </summary>
    public void SaveObject(GameObject gameObject, string path, float cameraOrthographicSize = -1)
    {
        var gameObjectState = new GameObjectState
        {
           InstanceId = gameObject.GetInstanceID(),
           Name = gameObject.name,
           Position = gameObject.transform.position,
           Rotation = gameObject.transform.rotation,
           CameraOrthographicSize = cameraOrthographicSize 

        };

        string xml = XMLSerializer.SerializeObject(gameObjectState);
        File.WriteAllText(path, xml);
    }

    public static GameObjectState Load(string path)
    {
        string xml = File.ReadAllText(path);
        return XMLSerializer.DeserializeObject<GameObjectState>(xml);
    }
}
