namespace Assets.Scripts.MapElement
{
    /// <summary>
    /// Each name is also the element's prefab in the MapElement pool. 0 is an empty cell in the
    /// row queue; codes below 200 are numbered blocks, 200 and up are placed without a number.
    /// </summary>
    public enum ElementType
    {
        SquareBlock = 1,
        TriangleLeftDownBlock = 2,
        TriangleLeftUpBlock = 3,
        TriangleRightDownBlock = 4,
        TriangleRightUpBlock = 5,

        BombBlock = 200,
        ColumnBombBlock = 201,
        CollisionRaw = 202,
        CollisionColumn = 203,
        CollisionRange = 204,
        AddBallElement = 205,
        AddCoinElement = 206,
        RandomVelocity = 207,
        TrasferDoor = 208,
    }
}
