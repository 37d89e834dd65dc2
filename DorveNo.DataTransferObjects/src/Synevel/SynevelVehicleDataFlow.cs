/*
 * Holds one frame of vehicle readings tied to a device id: frame type and times, engine, speed,
 * intake, battery and fuel values, and running totals. Every numeric field is nullable, so a
 * reading absent from the JSON stays null and can be told apart from a real 0. Whole-number
 * readings are int? and measured ones are double?.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelVehicleDataFlow
    {
        public string effectiveData { get; set; }

        public string deviceId { get; set; }

        public string frameType { get; set; }

        public int? frameTime { get; set; }

        public int? reportingTime { get; set; }

        public int? rpm { get; set; }

        public double? speed { get; set; }

        public double? engineCoolantTemperature { get; set; }

        public double? throttlePosition { get; set; }

        public double? engineDuty { get; set; }

        public double? intakeAirFlow { get; set; }

        public double? intakeAirTemperature { get; set; }

        public double? intakeAirPressure { get; set; }

        public double? batteryVoltage { get; set; }

        public double? fuelLevelInput { get; set; }

        public int? distanceTraveledSinceDtcsCleared { get; set; }

        public int? malfunctionIndicatorLamp { get; set; }

        public int? historicalTotalMileage { get; set; }

        public int? historicalTotalFuelConsumption { get; set; }

        public int? historicalTotalDrivingTime { get; set; }
    }
}
