/*
 * Parses command-line switches into flags, then requires administrator rights and exits with code
 * 2 without them. In silent mode it calls install or uninstall directly. Each progress report goes
 * to the log as an indented percentage line, and any exception sets exit code 1. Otherwise it
 * routes UI-thread exceptions to the log and a message box, then runs the setup window with the
 * uninstall flag and target folder.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace DallaRo
{
    static class Programa
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // ---- Parámetros ----
            bool silencioso = false;
            bool desinstalar = false;
            bool conJuego = false;
            bool forzar = false;
            string dirParam = "";
            string dirJuego = "";
            foreach (string a in args)
            {
                // Null arguments become empty strings that match no switch. Matching ignores case.
                // A repeated /D= or /J= overwrites the earlier value.
                string x = (a ?? "").Trim();
                if (x.Equals("/S", StringComparison.OrdinalIgnoreCase) || x.Equals("/silent", StringComparison.OrdinalIgnoreCase) || x.Equals("/silencioso", StringComparison.OrdinalIgnoreCase)) silencioso = true;
                else if (x.Equals("/uninstall", StringComparison.OrdinalIgnoreCase) || x.Equals("/desinstalar", StringComparison.OrdinalIgnoreCase)) desinstalar = true;
                else if (x.Equals("/juego", StringComparison.OrdinalIgnoreCase)) conJuego = true;
                else if (x.Equals("/forzar", StringComparison.OrdinalIgnoreCase)) forzar = true;
                else if (x.StartsWith("/D=", StringComparison.OrdinalIgnoreCase)) dirParam = x.Substring(3).Trim(new char[] { '"', ' ' });
                else if (x.StartsWith("/J=", StringComparison.OrdinalIgnoreCase)) dirJuego = x.Substring(3).Trim(new char[] { '"', ' ' });
            }
            // An executable whose name starts with "uninstall" in any case, such as Uninstall.exe,
            // enters uninstall mode even without a switch.
            if (!desinstalar)
            {
                string nombre = Path.GetFileNameWithoutExtension(Application.ExecutablePath).ToLowerInvariant();
                if (nombre.StartsWith("uninstall")) desinstalar = true;
            }

            // ---- Privilegios de administrador ----
            if (!Inst.EsAdmin())
            {
                Inst.Anotar("sin permisos de administrador");
                if (!silencioso)
                    MessageBox.Show("NorroRio Setup necesita permisos de administrador.\n\nCierra esta ventana y vuelve a abrirlo con «Ejecutar como administrador».",
                        "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.ExitCode = 2;
                return;
            }

            // ---- Modo silencioso ----
            if (silencioso)
            {
                try
                {
                    // Uninstall receives the /juego flag but not the /J= path. The /forzar and /D=
                    // values reach only the install call.
                    if (desinstalar) Inst.Desinstalar(Inst.Instalada(), conJuego, false, (p, t) => Inst.Anotar("  " + p + "% " + t));
                    else Inst.Instalar(dirParam, dirJuego, (p, t) => Inst.Anotar("  " + p + "% " + t), forzar);
                    Inst.Anotar("silencioso: terminado");
                }
                catch (Exception ex) { Inst.Anotar("silencioso: error " + ex.Message); Environment.ExitCode = 1; }
                return;
            }

            // Nada de visor de errores de Windows: un error inesperado queda en el historial, con un aviso amable.
            Application.ThreadException += delegate(object s, ThreadExceptionEventArgs e)
            {
                Inst.Anotar("excepcion: " + e.Exception.ToString());
                MessageBox.Show("Error inesperado: " + e.Exception.Message + "\n\nDetalles en:\n" + Inst.LogRuta,
                    "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };

            try
            {
                // Only the uninstall flag and /D= reach the window. The /J= and /forzar values are
                // used only in silent mode.
                Application.Run(new Ventana(desinstalar, dirParam));
            }
            catch (Exception ex)
            {
                // This catches exceptions that escape Application.Run itself. UI-thread exceptions
                // go to the handler above and do not end the message loop.
                Inst.Anotar("fatal: " + ex.ToString());
                MessageBox.Show("Error inesperado: " + ex.Message + "\n\nDetalles en:\n" + Inst.LogRuta,
                    "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.ExitCode = 1;
            }
        }
    }
}
