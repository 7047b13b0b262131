using UnityEngine;

/// Stores a reference to a scene asset in a way that
/// survives builds.
[System.Serializable]
public class SceneField
{
    [SerializeField]
    private Object m_SceneAsset;

    [SerializeField]
    private string m_SceneName = "";
    public string SceneName { get { return m_SceneName; } }

    // makes it work with the existing Unity methods (LoadLevel/LoadScene)
    public static implicit operator string(SceneField sceneField) => sceneField.SceneName;
}
