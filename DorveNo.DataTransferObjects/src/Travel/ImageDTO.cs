/*
 * Carries an image as a name plus its raw content in a byte array.
 */
namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class ImageDTO
    {
        public string Name { get; set; }
        public byte[] Bytes { get; set; }
    }
}
