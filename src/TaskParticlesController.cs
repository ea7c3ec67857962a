/// <summary>
/// Names of the goal icons on the task panel and the level start window.
/// </summary>
public static class TaskParticlesController
{
    /// <summary>
    /// Maps a goal to the sprite name of its icon, used by the task panel and the level start
    /// window; a goal the switch doesn't list falls back to its enum name, as written.
    /// </summary>
    public static string GetSpriteName(TaskType type)
    {
        switch (type)
        {
            // Colour tile goals use the bare colour name, without the task_ prefix that every
            // other listed goal has.
            case TaskType.TileRed: return "red";
            case TaskType.TileGreen: return "green";
            case TaskType.TileBlue: return "blue";
            case TaskType.TileYellow: return "yellow";
            case TaskType.TilePurple: return "purple";
            case TaskType.TileOrange: return "orange";
            case TaskType.TileWhite: return "white";
            // Acorn takes the stone icon and Acorn2 the acorn icon.
            case TaskType.Acorn: return "task_stone";
            case TaskType.Acorn2: return "task_acorn";
            case TaskType.Boot: return "task_boot";
            case TaskType.Manure: return "task_manure";
            case TaskType.Glove: return "task_glove";
            case TaskType.Hose: return "task_hose";
            case TaskType.Bailer: return "task_bailer";
            case TaskType.BackItem: return "task_back_item";
            case TaskType.Snail: return "task_snail";
            // Collecting any rabbit shows the plain rabbit icon; each single-colour rabbit goal
            // adds its colour as a suffix.
            case TaskType.RabbitAll: return "task_rabbit";
            case TaskType.RabbitRed: return "task_rabbit_red";
            case TaskType.RabbitGreen: return "task_rabbit_green";
            case TaskType.RabbitBlue: return "task_rabbit_blue";
            case TaskType.RabbitYellow: return "task_rabbit_yellow";
            case TaskType.RabbitPurple: return "task_rabbit_purple";
            case TaskType.RabbitOrange: return "task_rabbit_orange";
            case TaskType.RabbitWhite: return "task_rabbit_white";
            case TaskType.Bee: return "task_bee";
            case TaskType.Locust: return "task_locust";
            case TaskType.Mole: return "task_mole";
            case TaskType.Crop: return "task_crop";
            case TaskType.Crow: return "task_crow";
            case TaskType.CabbageButterfly: return "task_butterfly";
            default: return type.ToString();
        }
    }
}
