/*
 * Facial expressions an avatar can be asked to show. The expression components take the member's
 * name as the expression name (matched without regard to case by the expressions data).
 */
namespace QuateVia.avatar
{
    public enum ExpressionName
    {
        NoExpression,
        Normal,
        Smile,
        Happy,
        Laugh,
        Sad,
        Disappointed,
        Angry,
        Surprised,
        Dislike,
        Disgust,
        smiley,
        laughing,
        sad,
        crying,
        angry,
        angry2,
    }
}
