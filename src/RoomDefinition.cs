/*
 * Stores one room layout as a flat, row-major array of CellsWide by CellsTall cells. Each cell
 * holds wall types for its corner post, top edge and left edge, plus a spawn type; info holds
 * per-room tuning values. The setup methods rebuild the grid through Reset and then paint walls.
 * The last row and column carry only the lower and right borders, so CleanupEdgeCells clears edges
 * that would extend beyond them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Room (new)", menuName = "FURY - Room Definition", order = 1)]

public class RoomDefinition : ScriptableObject
{
    /// <summary>
    /// After Reset, every field keeps its type default except ottoTimeout, which is 45, and
    /// spawnTimer, which is 5.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public int robotShotCountModifier;
        public float robotShotFrequencyModifier;
        public float ottoStartSpeedModifier;
        public float ottoTimeout = 45;
        public float robotMovementSpeedModifier;
        public float tankMovementSpeedModifier;
        public float spawnTimer = 5f;
        public bool smarterEasyBots;
        public GameObject backgroundPrefab;
    }
    public Level info;

    // This is sample preset wall generator setting up border walls
    public void SetupBorderWalls(WallType mainWallType = WallType.Brick,
                                 WallType cornerWallType = WallType.Brick)
    {
        // Reset replaces both cells and info, so any previous layout and tuning values are
        // discarded before painting.
        Reset();

        for (int cellX = 0; cellX < RoomManager.CellsWide; cellX++)
        {
            // Top edges on row 0 and on the last row form the upper and lower borders. With
            // CellsTall 5, the lower border sits on row 4, whose cells carry only that edge.
            GetCellFromCellXY(cellX, 0).cornerWallType = cornerWallType;
            GetCellFromCellXY(cellX, 0).topWallType = mainWallType;

            var cellY = RoomManager.CellsTall - 1;
            GetCellFromCellXY(cellX, cellY).cornerWallType = cornerWallType;
            GetCellFromCellXY(cellX, cellY).topWallType = mainWallType;
        }

        for (int cellY = 0; cellY < RoomManager.CellsTall; cellY++)
        {
            // Left edges on column 0 and the last column form the side borders. Corner cells are
            // written by both loops with the same values.
            GetCellFromCellXY(0, cellY).cornerWallType = cornerWallType;
            GetCellFromCellXY(0, cellY).leftWallType = mainWallType;

            var cellX = RoomManager.CellsWide - 1;
            GetCellFromCellXY(cellX, cellY).cornerWallType = cornerWallType;
            GetCellFromCellXY(cellX, cellY).leftWallType = mainWallType;
        }

        // The loops above leave a left edge on both bottom corners and a top edge on both right
        // corners. Those would draw stubs below the lower border and right of the right border, so
        // they are cleared here.
        CleanupEdgeCells();
    }

    public void SetupAllWalls()
    {
        // Fills every edge of every cell with brick, then relies on the cleanup to trim those
        // outside the border.
        Reset();
        for (int y = 0; y < RoomManager.CellsTall; y++)
        {
            for (int x = 0; x < RoomManager.CellsWide; x++)
            {
                var cell = GetCellFromCellXY(x, y);
                cell.cornerWallType = WallType.Brick;
                cell.topWallType = WallType.Brick;
                cell.leftWallType = WallType.Brick;
            }
        }
        CleanupEdgeCells();
    }

    // This is sample class for wall generator setting up border walls
    public void SetupSampleRoom()
    {
        // Starts from the brick border, so Reset has already cleared info and all other cells.
        SetupBorderWalls();

        // Interior walls are built from corner posts plus top or left edges. For example, cells
        // (1,1), (2,1) and (3,1) set corner and top to form a horizontal destroyable line, and the
        // corner of (4,1) caps its end.
        GetCellFromCellXY(1, 0).leftWallType = WallType.Destroy;

        GetCellFromCellXY(1, 1).cornerWallType = WallType.Destroy;
        GetCellFromCellXY(1, 1).topWallType = WallType.Destroy;

        GetCellFromCellXY(2, 1).cornerWallType = WallType.Destroy;
        GetCellFromCellXY(2, 1).topWallType = WallType.Destroy;

        GetCellFromCellXY(3, 1).cornerWallType = WallType.Destroy;
        GetCellFromCellXY(3, 1).topWallType = WallType.Destroy;

        GetCellFromCellXY(4, 1).cornerWallType = WallType.Destroy;

        GetCellFromCellXY(5, 1).cornerWallType = WallType.Reflect;
        GetCellFromCellXY(5, 1).leftWallType = WallType.Reflect;

        GetCellFromCellXY(5, 2).cornerWallType = WallType.Reflect;
        GetCellFromCellXY(5, 2).leftWallType = WallType.Reflect;

        GetCellFromCellXY(5, 3).cornerWallType = WallType.Reflect;

        GetCellFromCellXY(3, 3).cornerWallType = WallType.Reflect;
        GetCellFromCellXY(3, 3).topWallType = WallType.Reflect;

        GetCellFromCellXY(4, 3).cornerWallType = WallType.Reflect;
        GetCellFromCellXY(4, 3).topWallType = WallType.Reflect;

        GetCellFromCellXY(2, 3).cornerWallType = WallType.Destroy;
        GetCellFromCellXY(2, 3).leftWallType = WallType.Destroy;

        // These four assignments open gaps in the left, right, top and bottom borders: (6,1) left
        // is on the right border and (3,4) top is on the lower border.
        GetCellFromCellXY(6, 1).leftWallType = WallType.None;
        GetCellFromCellXY(0, 1).leftWallType = WallType.None;
        GetCellFromCellXY(3, 0).topWallType = WallType.None;
        GetCellFromCellXY(3, 4).topWallType = WallType.None;
    }

    /// <summary>
    /// Clears the left edge of every bottom-row cell and the top edge of every last-column cell,
    /// since these segments would lie outside the outer border.
    /// </summary>
    public void CleanupEdgeCells()
    {
        for (int x = 0; x < RoomManager.CellsWide; x++)
        {
            GetCellFromCellXY(x, RoomManager.CellsTall - 1).leftWallType = WallType.None;
        }
        for (int y = 0; y < RoomManager.CellsTall; y++)
        {
            GetCellFromCellXY(RoomManager.CellsWide - 1, y).topWallType = WallType.None;
        }
    }

    /////////// Internal implementation ///////////
    public enum WallType
    {
        None, Brick, Destroy, Reflect
    }

    public enum SpawnType
    {
        None, Easy, Tank, Spawner, Power, Jelly, Health, Shield, PowerUp, Nuke
    }

    [System.Serializable]
    public class Cell
    {
        public WallType cornerWallType;
        public WallType topWallType;
        public WallType leftWallType;
        public SpawnType spawnType;
    }

    [NonReorderable]
    public Cell[] cells;

    /// <summary>
    /// As a ScriptableObject Reset, the editor also calls this when an asset is created or reset
    /// from the inspector, giving it a blank grid of CellsWide × CellsTall cells.
    /// </summary>
    private void Reset()
    {
        cells = new Cell[RoomManager.CellsWide * RoomManager.CellsTall];
        for (var i = 0; i < cells.Length; i++)
        {
            cells[i] = new Cell();
        }
        info = new Level();
    }

    public Cell GetCellFromCellXY(int cellX, int cellY)
    {
        // Row-major indexing: with CellsWide 7, (3,2) maps to 2 * 7 + 3 = 17. A cellX outside 0 to
        // 6 addresses a cell in a neighbouring row.
        var index = cellY * RoomManager.CellsWide + cellX;
        return cells[index];
    }

    public void GetCellXYFromIndex(int index, out int cellX, out int cellY)
    {
        var cellsWide = RoomManager.CellsWide;
        // Inverse of the index formula: 17 gives x = 17 % 7 = 3 and y = 17 / 7 = 2.
        cellX = index % cellsWide;
        cellY = index / cellsWide;
    }
}
