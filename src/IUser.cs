/*
 * Marker interface with no members.
 */
namespace VWC
{
    public interface IUser
    {
    }
}
