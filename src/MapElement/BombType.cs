/*
 * Lists bomb blast shapes; Host gives BombBlock Range and ColumnBombBlock Column.
 */
namespace Assets.Scripts.MapElement
{
    /// <summary>
    /// 炸弹爆炸范围
    /// </summary>
    public enum BombType
    {
        Range,
        RawColumn,
        Raw,
        Column,
    }
}
