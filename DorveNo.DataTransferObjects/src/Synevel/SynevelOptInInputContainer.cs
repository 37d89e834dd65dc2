/*
 * Bundles a list of car and application opt-in pairs with one token for a single request.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Synevel {
   public class SynevelOptinInputContainer {

        public List<SynevelOptinInput> synevelOptinInputs { get; set; }
        public string tokenSynevel { get; set; }
    }
}
