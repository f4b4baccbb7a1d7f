/// <summary>
/// Two worker races, normal and sea; Normal is the default value.
/// </summary>
public enum WorkerRace
{
    Normal,
    Sea,
}
