/// <summary>
/// Serializable worker kinds, normal or golden; Normal is the zero default.
/// </summary>
[System.Serializable]
public enum WorkerType
{
    Normal,
    Golden
}
