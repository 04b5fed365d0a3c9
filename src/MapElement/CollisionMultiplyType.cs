/*
 * Lists collision-multiply shapes; Host uses Raw, Column and Range, never RawColumn.
 */
namespace Assets.Scripts.MapElement
{
    /// <summary>
    /// 碰撞加倍的范围
    /// </summary>
    public enum CollisionMultiplyType
    {
        Range,
        RawColumn,
        Raw,
        Column,
    }
}
