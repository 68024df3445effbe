/// <summary>
/// Personality or aptitude; SCAPI uses it to pick the matching metrics API for the current scene.
/// </summary>
public enum LevelType {
    PERSONALITY,
    APTITUDE
}
