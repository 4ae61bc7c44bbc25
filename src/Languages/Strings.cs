using System;
using System.Collections.Generic;

namespace SyviMex.Languages
{
    /// <summary>
    /// Both tables must keep the same keys; looking up a key missing from the chosen table throws
    /// KeyNotFoundException.
    /// </summary>
    public class Strings
    {
        private static readonly Dictionary<string, string> Spanish = new Dictionary<string, string>
        {
            { "errorGrave", "Ocurrió un error grave, el agente se cerrará." },
            { "verificandoConexion", "Verificando conexión..." },
            { "error.sinInternet", "Sin conexión a internet." },
            { "solicitandoInfo", "Solicitando información..." },
            { "errorApi", "No fue posible obtener la información del servidor." },
            { "buscandoAct", "Buscando actualizaciones..." },
            { "descargaFinalizada", "Descarga finalizada." },
            { "noFuePosibleVerificar", "No fue posible verificar el launcher." },
            { "progressDescargando", "Descargando..." },
            { "progressDescargandoDatos", "Descargando datos" },
            { "progressDescargandoCompletado", "Descarga completada" },
            { "instalandoLauncher", "Instalando launcher..." },
            { "inicandoApp", "Iniciando aplicación..." }
        };

        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "errorGrave", "A serious error occurred, the agent will close." },
            { "verificandoConexion", "Checking connection..." },
            { "error.sinInternet", "No internet connection." },
            { "solicitandoInfo", "Requesting information..." },
            { "errorApi", "Could not get the information from the server." },
            { "buscandoAct", "Looking for updates..." },
            { "descargaFinalizada", "Download finished." },
            { "noFuePosibleVerificar", "Could not verify the launcher." },
            { "progressDescargando", "Downloading..." },
            { "progressDescargandoDatos", "Downloading data" },
            { "progressDescargandoCompletado", "Download complete" },
            { "instalandoLauncher", "Installing launcher..." },
            { "inicandoApp", "Starting application..." }
        };

        /// <summary>
        /// Returns the shared static table, so changes made through Lang affect every Strings
        /// instance.
        /// </summary>
        public Dictionary<string, string> Lang { get; }

        public Strings(string culture)
        {
            // Any culture starting with "en", such as en-US or en-GB, gets English; null, empty
            // and every other culture get Spanish.
            Lang = (culture ?? string.Empty).StartsWith("en", StringComparison.OrdinalIgnoreCase) ? English : Spanish;
        }
    }
}
