using System.Drawing;

namespace Ax5Helpers
{
    /// <summary>
    /// Los archivos de las fuentes no se incluyen: con la familia instalada se usa, si no el sistema toma su fuente por omisión.
    /// </summary>
    public static class FontHelp
    {
        public static Font GetRaleway(float size) => new Font("Raleway", size);

        public static Font GetNoto(float size) => new Font("Noto Sans", size);
    }
}
