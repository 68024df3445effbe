/*
 * Base for parsed items, exposing the public id field as IItem's idValue.
 */
namespace GameCommon.Aptitude
{
    public abstract class ItemBase : IItem
    {
        public int id;

        public int idValue { get { return id; } }
    }
}
