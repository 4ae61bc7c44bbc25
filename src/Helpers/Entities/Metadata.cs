namespace Ax5Helpers.Entities
{
    /// <summary>
    /// Server metadata: the launcher's expected hash under Versions and its payload entry under
    /// Payloads.
    /// </summary>
    public class Metadata
    {
        public MetadataVersions Versions { get; set; }
        public MetadataPayloads Payloads { get; set; }
    }

    public class MetadataVersions
    {
        public MetadataVersion Launcher { get; set; }
    }

    public class MetadataVersion
    {
        public string Hash { get; set; }
    }

    public class MetadataPayloads
    {
        public string Launcher { get; set; }
    }
}
