namespace Assets.Scripts.Audio
{
    /// <summary>
    /// Each name is also the clip's file under "Audio/eff/".
    /// </summary>
    public enum AudioPlayType
    {
        AddBallElement,
        WarningTip,
        BombBlockExploded,
        CollisionMultiply,
        Thunder,
        ElementCollision,
        ButtonClick,
        ClearedUi,
        BeginPlayTip,
        AddTempBall,
    }
}
