/*
 * Declares a three-member enum with implicit values 0, 1 and 2.
 */
namespace TeltaLix.UI.Shapes
{
    public enum MessageFireTransition
    {
        Unconditionally,
        OnParticularMessage,
        TrueExpression
    }
}
