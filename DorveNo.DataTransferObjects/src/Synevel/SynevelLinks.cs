namespace DorveNo.DataTransferObjects.DTO.Synevel {

    /// <summary>
    /// HATEOAS link (remark that the naming in the class is in lower cap to ensure correct serialization without any
    /// name mapping)
    /// </summary>
    public class SynevelLinks {
        /// <summary>
        /// Property names are lower case so they match the JSON keys as they stand. Renaming one
        /// silently stops that link being filled.
        /// </summary>
        public SynevelLink first { get; set; }
        public SynevelLink self { get; set; }
        public SynevelLink next { get; set; }
        public SynevelLink last { get; set; }
    }

    /// <summary>
    /// A single link carries only its target address.
    /// </summary>
    public class SynevelLink {
        public string href { get; set; }
    }
}
