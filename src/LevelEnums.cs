namespace Labyrinth
{
    /// <summary>
    /// Object ids LevelLoader creates by name. They share ObjectLoader's id space; the AI
    /// section of getMap also passes GATE, FRUIT_LOCK, FRUIT_TREE and CONTINUOUS_BUD to
    /// AI.loadAI as creature kinds.
    /// </summary>
    enum ObjectType
    {
        FRUIT_LOCK = 2,
        GATE = 3,
        FRUIT_TREE = 5,
        GIANT_BUD = 7,
        WALL_BLOSSOM = 8,
        POLLEN_BLOSSOM = 8,         // the same blossom, named "pollenblossoms" by getObjectName
        TALL_BUDDING_FLOWER = 10,   // "buddingflowers" in getObjectName; ObjectLoader has no case
        AI_STARTER = 14,            // the sword; its child is the index of the AI holding it
        ENDING = 18,                // tower
        ENDING_STANDALONE = 19,     // waypoint
        RANDFALLING = 30,           // dirt pile
        FRUIT_SPIKEY = 31,
        FRUIT_VINE = 32,
        CONTINUOUS_BUD = 37,        // no id in the code; one nothing else uses
        TREE_NORMAL = 108,
        TREE_PINE = 517
    }

    /// <summary>
    /// AI kinds as AI.loadAI numbers them.
    /// </summary>
    enum AIDESC
    {
        RANDOM = 2                  // soldier model, the only kind drawn with the sword in hand
    }
}
