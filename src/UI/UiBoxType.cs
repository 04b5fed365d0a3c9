/*
 * Names the UI boxes; Host names each box's GameObject after its member.
 */
namespace Assets.Scripts.UI
{
    public enum UiBoxType
    {
        MainUi,
        GameUi,
        GameEndUi,
        GameMenuUi,
        GuideUi,
        AskUi,
        TipUi,
        BallChangeUi,
        ChallengeSelectUi,
    }
}
