/// <summary>
/// Level goals: what the player has to collect, each counted down by a TaskController report.
/// </summary>
public enum TaskType
{
    TileRed,
    TileGreen,
    TileBlue,
    TileYellow,
    TilePurple,
    TileOrange,
    TileWhite,
    Acorn,
    Acorn2,
    Boot,
    Manure,
    Glove,
    Hose,
    Bailer,
    BackItem,
    Snail,
    RabbitAll,
    RabbitRed,
    RabbitGreen,
    RabbitBlue,
    RabbitYellow,
    RabbitPurple,
    RabbitOrange,
    RabbitWhite,
    Bee,
    Locust,
    Mole,
    Crop,
    Crow,
    CabbageButterfly
}
