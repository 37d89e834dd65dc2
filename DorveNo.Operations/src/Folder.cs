/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace DorveNo.Operations
{
  public  class Folder
    {
        public Folder()
        {
        }
    }
}
