/*
 * Gives an aptitude item one thing every item must expose: an integer idValue.
 */
namespace GameCommon.Aptitude
{
    public interface IItem
    {
        int idValue { get; }
    }
}
