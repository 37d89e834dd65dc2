/*
 * Root of a car listing whose _embedded block holds the cars.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelCar
    {
        public SynevelCarList _embedded { get; set; }
    }
}
