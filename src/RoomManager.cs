using System.Text.RegularExpressions;
using UnityEngine;

public enum Direction
{
    None = -1,
    Right = 0, DownRight, Down, DownLeft, Left, UpLeft, Up, UpRight,
}

public class RoomManager : MonoBehaviour
{
    public GameObject brickWallPrefab;
    public GameObject destroyWallPrefab;
    public GameObject reflectWallPrefab;

    public RoomDefinition currentRoomDef { get; private set; }
    public Vector2Int currentRoomCoord { get; private set; }

    // This defines the coordinates of the top left corner
    // of the grid  relative to the GameArena's world position.
    public const int orgX = -953;
    public const int orgY = 533;

    // This is the dimension of a room
    public const int CellsWide = 7;
    public const int CellsTall = 5;

    // This is the dimensions of a wall prefab
    // Physical width or height * 100 which is the scale of prefabs in arena
    public const int HorizontalSegmentsPerCell = 20;  
    public const int VerticalSegmentsPerCell = 20;    

    public const int WallPrefabWidth = 13;
    public const int WallPrefabHeight = 13;

    // roomWidth is the total width of the playable area in the unity editor.
    // roomHeight is the total height of the playable area in the unity editor.
    //
    // The color background image is scaled based on these values.
    // Note: The color background image does to match the actual HTML5 code, and so
    // will be visible for some rooms.
    public const int roomHeightInPixels = 1053;
    public const int roomWidthInPixels = 1573;

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    public void InstantiateRoom(GameObject roomRoot, Vector2Int roomCoord)
    {
        var path = GetRoomResourcePathFromCoord(roomCoord);
        var room = Resources.Load<RoomDefinition>(path);
        if (room == null)
        {
            Debug.LogError($"FAILED TO LOAD: {path} ... using SampleRoom");
            room = ScriptableObject.CreateInstance<RoomDefinition>();
            room.SetupSampleRoom();
        }
        currentRoomCoord = roomCoord;
        currentRoomDef = room;
        InstantiateRoom(roomRoot, room);
    }

    public void InstantiateRoom(GameObject roomRoot, RoomDefinition room)
    {
        if (room.cells == null) return;

        // Create a single GameObject to hold all of the walls and place that object
        // under roomRoot. This is done for org purposes so that all the walls get created
        // under one grouping and not littered in the room's root.
        var wallsRoot = new GameObject("Walls...");
        // To insure that this new object is not transformed in any way inherit from the parent
        wallsRoot.transform.SetParent(roomRoot.transform, false);
        roomRoot = wallsRoot;

        for (int cellY = 0; cellY < CellsTall; cellY++)
        {
            for (int cellX = 0; cellX < CellsWide; cellX++)
            {
                var cell = room.GetCellFromCellXY(cellX, cellY);
                var x0 = cellX * HorizontalSegmentsPerCell;
                var x1 = (cellX + 1) * HorizontalSegmentsPerCell;
                var y0 = cellY * VerticalSegmentsPerCell;
                var y1 = (cellY + 1) * VerticalSegmentsPerCell;

                var prefab = GetPrefabForWallType(cell.cornerWallType);
                InstantiateWallSection(roomRoot, prefab, x0, y0, x0 + 1, y0);

                prefab = GetPrefabForWallType(cell.topWallType);
                InstantiateWallSection(roomRoot, prefab, x0 + 1, y0, x1, y0);

                prefab = GetPrefabForWallType(cell.leftWallType);
                InstantiateWallSection(roomRoot, prefab, x0, y0 + 1, x0, y1);
            }
        }

        if (room.info.backgroundPrefab != null)
            Instantiate(room.info.backgroundPrefab, roomRoot.transform);
    }

    void InstantiateWallSection(GameObject roomRoot, GameObject wallSegmentPrefab, Vector2Int startCoord, Vector2Int endCoord)
    {
        if (wallSegmentPrefab == null) return;

        var cell = startCoord;
        while (cell != endCoord)
        {
            var wall = Instantiate(wallSegmentPrefab, roomRoot.transform);
            wall.transform.position = new Vector3(orgX + cell.x * WallPrefabWidth, orgY - cell.y * WallPrefabHeight, -1f);
            cell.x += cell.x < endCoord.x ? 1 : cell.x > endCoord.x ? -1 : 0;
            cell.y += cell.y < endCoord.y ? 1 : cell.y > endCoord.y ? -1 : 0;
        }
    }

    void InstantiateWallSection(GameObject roomRoot, GameObject wallSegmentPrefab, int x0, int y0, int x1, int y1)
    {
        InstantiateWallSection(roomRoot, wallSegmentPrefab, new Vector2Int(x0, y0), new Vector2Int(x1, y1));
    }

    // wallType - The type of wall 0-none, 1-brick, 2-destroyable, and 3-reflects

    public void DestroyRoom(GameObject roomRoot)
    {
        for (var i = roomRoot.transform.childCount - 1; i >= 0; i--)
        {
            var t = roomRoot.transform.GetChild(i);
            var g = t.gameObject;
            if (Application.isPlaying)
            {
                Destroy(g);
            }
            else
            {
                DestroyImmediate(g);
            }
        }
    }

    GameObject GetPrefabForWallType(RoomDefinition.WallType wallType)
    {
        switch (wallType)
        {
            case RoomDefinition.WallType.None:
                return null;

            case RoomDefinition.WallType.Brick:
                return brickWallPrefab;

            case RoomDefinition.WallType.Destroy:
                return destroyWallPrefab;

            case RoomDefinition.WallType.Reflect:
                return reflectWallPrefab;

            default:
                Debug.LogError($"Unknown WallType {wallType} !");
                return null;
        }
    }

    public static Vector2Int? GetRoomCoordFromName(string roomName)
    {
        var match = new Regex(@"^Room(\d\d)(\d\d)$").Match(roomName);
        if (match.Success)
        {
            return new Vector2Int(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
        }
        return null;
    }

    public static string GetRoomNameFromCoord(Vector2Int roomCoord)
    {
        return string.Format("Room{0,0:d2}{1,0:d2}", roomCoord.x, roomCoord.y);
    }

    public static string GetRoomResourcePathFromCoord(Vector2Int roomCoord)
    {
        string roomName = GetRoomNameFromCoord(roomCoord);
        return "Rooms/" + roomName;
    }

    public static string GetRoomAssetPathFromCoord(Vector2Int roomCoord)
    {
        string roomName = GetRoomNameFromCoord(roomCoord);
        return "Assets/Resources/Rooms/" + roomName + ".asset";
    }

    public static bool IsRoomCoordValid(Vector2Int roomCoord)
    {
        return roomCoord.x >= 0 && roomCoord.x <= 99 && roomCoord.y >= 0 && roomCoord.y <= 99;
    }

    public static Vector2Int GetRelativeRoomCoord(Vector2Int roomCoord, Direction direction)
    {
        switch (direction)
        {
            case Direction.Up: return roomCoord + new Vector2Int(0, -1);
            case Direction.Down: return roomCoord + new Vector2Int(0, 1);
            case Direction.Left: return roomCoord + new Vector2Int(-1, 0);
            case Direction.Right: return roomCoord + new Vector2Int(1, 0);
        }
        Debug.LogError($"Unknown Direction: {direction}");
        return roomCoord;
    }

    //
    // Returns the indicated cell. The cell is determined by cellX and cellY, which are zero based
    // coords into the current room grid structure. CellX can range from 0-6, and cellY from 0-4
    //
    public RoomDefinition.Cell GetCellFromCellXY(int cellX, int cellY)
    {
        var index = cellY * CellsWide + cellX;
        return currentRoomDef.cells[index];
    }
}
