namespace Ax5Helpers.Entities
{
    public class Metadata
    {
        public MetadataVersions Versions { get; set; }
        public MetadataPayloads Payloads { get; set; }
    }

    /// <summary>Respuesta de /api/versions: { "launcher": { "hash": "..." } }</summary>
    public class MetadataVersions
    {
        public MetadataVersion Launcher { get; set; }
    }

    public class MetadataVersion
    {
        public string Hash { get; set; }
    }

    /// <summary>Respuesta de /api/payloads: { "launcher": "url del zip" }</summary>
    public class MetadataPayloads
    {
        public string Launcher { get; set; }
    }
}
