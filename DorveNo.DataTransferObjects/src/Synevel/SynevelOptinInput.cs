/*
 * Pairs a car uuid with an application uuid; the constructor takes the car first, then the
 * application.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel {
    public class SynevelOptinInput {

        public SynevelOptinInput(string c, string a) {
            carUuid = c;
            applicationUuid = a;
        }

        public string carUuid { get; set; }
        public string applicationUuid { get; set; }
    }
}
