/// <summary>
/// The project's layer numbers (GameManager.GameObjectLayers) under the names the bridge, board
/// and wheel scripts use, numbered as their twins BrokenGlassScript, BridgeGenerator and
/// ZipLineGenerator number them.
/// </summary>
public enum UnityLayer
{
    RaceTrackMinus1 = (int)GameManager.GameObjectLayers.WheelLayer,
    RaceTrackPlus3 = (int)GameManager.GameObjectLayers.ZipLineLayer,
    DestructibleTile2MinusOne = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain,
    LastIndesturctableTile = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain,
    DestructibleTile3 = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer,
    Wheels = (int)GameManager.GameObjectLayers.Bg1WheelLayer
}

public static class PhysicsLayer
{
    public const int Wheel = (int)GameManager.GameObjectLayers.WheelLayer;
}

public static class BaseGameManager
{
    public enum LEVEL_LAYERS
    {
        ORIGINAL_WHEEL_LEVEL = (int)GameManager.GameObjectLayers.WheelLayer,
        ORIGINAL_ZIPLINE = (int)GameManager.GameObjectLayers.ZipLineLayer,
        START = (int)GameManager.GameObjectLayers.Background1,
        ZIPLINE = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer,
        WHEEL_LEVEL = (int)GameManager.GameObjectLayers.Bg1WheelLayer
    }
}
