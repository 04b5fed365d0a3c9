/*
 * Arranges this object's children in a grid, in edit mode as well as play mode. Ticking ReSort in
 * the inspector triggers one layout pass, and the flag is then cleared.
 */
using UnityEngine;


[ExecuteInEditMode]
public class GridPositon2D : MonoBehaviour
{
    [Tooltip("行间距")]
    public float SpacingX;
    [Tooltip("列间距")]
    public float SpacingY;
    [Tooltip("重新排序")]
    public bool ReSort;
    [Tooltip("行总数")]
    public int Raw = 10;

    void Update()
    {
        if (!ReSort) return;
        ReSort = false;
        var childCount = transform.childCount;
        var sx = SpacingX * 2;
        var sy = SpacingY * 2;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transform.GetChild(i);
            // Raw is the number of children per row, and the spacing is doubled. With Raw 10,
            // child 23 lands in column 3, row 2, at (3·2·SpacingX, 2·2·SpacingY) from this object.
            // Raw 0 throws.
            child.position = transform.position + new Vector3((i % Raw) * sx, (i / Raw) * sy);
        }
        Debug.Log("GridPosition2D Finish!");
    }
}
