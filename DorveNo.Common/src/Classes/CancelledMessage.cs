/*
 * Has no members, so an instance conveys information only through its type.
 */
namespace DorveNo.Common.Classes
{
    public class CancelledMessage
    {
        public CancelledMessage()
        {
        }
    }
}
