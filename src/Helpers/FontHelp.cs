using System.Drawing;

namespace Ax5Helpers
{
    //Sin los archivos de las fuentes: si la familia no está instalada, el sistema usa su fuente por omisión
    public static class FontHelp
    {
        public static Font GetRaleway(float size) => new Font("Raleway", size);

        public static Font GetNoto(float size) => new Font("Noto Sans", size);
    }
}
