/// <summary>
/// Counters of the whole run. GameManager restores them from the save at start and writes them
/// back with the currencies.
/// </summary>
public static class GameStats
{
    public static int TrashAddedToBin;
    public static int TrashProducedByGenerators;
    public static int SeaItemsSold;
}
