namespace DorveNo.DataTransferObjects.DTO.Travel
{
    /// <summary>
    /// An airport found by the flight service; no field of it is read by the app.
    /// </summary>
    public class Airport
    {
    }
}
