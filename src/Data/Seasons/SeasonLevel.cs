using System;
using System.Collections.Generic;

namespace Data.Seasons
{
    /// <summary>
    /// One level as src/Resources/Levels/season_S_level_L.json holds it: the goals, the terms, the
    /// chances of the tiles that come, the board, and each piece's settings.
    /// </summary>
    [Serializable]
    public class SeasonLevel
    {
        public Dictionary<TaskType, int> tasks = new Dictionary<TaskType, int>();
        public LevelTerms terms = new LevelTerms();
        /// <summary>
        /// Weights of the colours of the tiles that fill the board.
        /// </summary>
        public ColorWeight colors = new ColorWeight();
        /// <summary>
        /// Eight rows, top first, a character a cell: '.' a tile of a chance colour, '#' no cell,
        /// r g b y p o w a tile of that colour. Cells named in items hold what they say.
        /// </summary>
        public string[] field = new string[0];
        public List<CellValue> items = new List<CellValue>();
        public SpreadInfo spread = new SpreadInfo();
        public BeeInfo bee = new BeeInfo();
        public MoleInfo mole = new MoleInfo();
        /// <summary>
        /// Most bees and snails on the board at once; 0 is no limit.
        /// </summary>
        public int maxBees;
        public int maxSnails;
        /// <summary>
        /// The twister's rules; null when the level has no twister.
        /// </summary>
        public TwisterValue twister;
    }

    /// <summary>
    /// What one cell holds beyond a plain tile: its piece (type, level), the layers over it,
    /// the piece under it (back) and the settings of lairs, creek cells, hives and sheep.
    /// </summary>
    [Serializable]
    public class CellValue : ValueData
    {
        public int i;
        public int j;
        /// <summary>
        /// The piece on the cell; Empty keeps the field's tile.
        /// </summary>
        public ItemType type;
        /// <summary>
        /// The piece's strength: bush, back item and beds level, cannon lives, bee, locust and
        /// butterfly level, crow lives are fixed.
        /// </summary>
        public int level;
        public FigureType super;
        public int upperLock;
        public int upperBlock;
        /// <summary>
        /// 1 a worm, 2 a red bug.
        /// </summary>
        public int upperLayer;
        public int root;
        public int explosive;
        public bool spread;
        public bool net;
        public bool cocoon;
        public bool snail;
        public bool rabbit;
        /// <summary>
        /// A bee or a locust of this level sitting on the cell's piece; 0 none.
        /// </summary>
        public int bee;
        public int locust;
        /// <summary>
        /// The piece under the cell's piece: BackItem, Beds, Crop, Creek, SnailLair, RabbitLair.
        /// </summary>
        public ItemType back;
        public int backLevel;
        public CropType crop;
        public LairValue lair;
        public CreekValue creek;
        /// <summary>
        /// A creek cell that starts with a leaf on its water.
        /// </summary>
        public bool leaf;
        public BeeHiveValue hive;
        public int[] sheepSteps;
        public bool[] sheepClockWise;
    }
}
