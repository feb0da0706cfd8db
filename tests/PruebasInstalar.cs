/*
 * Tests of the install: silent, as a user runs it with /S, /D= and /J=, and through the wizard up
 * to its finish page, whose "Abrir NorroRio ahora" starts the installed launcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DallaRo {
	public class PruebasInstalar {
		private static void ComprobarInstalado(string carpeta, string juego) {
			Assert.True(File.Exists(Path.Combine(carpeta, "NorroRio.exe")));
			Assert.True(File.Exists(Path.Combine(carpeta, "Uninstall.exe")));
			// Each shortcut's text names the launcher twice, in its file URL and in IconFile.
			foreach(string acceso in Ayuda.Accesos) Assert.Contains("NorroRio.exe", File.ReadAllText(acceso));
			// carpeta has no trailing separator, so Normalizar leaves it unchanged and the
			// recorded InstallLocation compares equal.
			Assert.Equal(carpeta, Inst.Instalada());
			Assert.True(Directory.Exists(juego));
		}

		[Fact]
		public void LaInstalacionSilenciosaDejaTodoEnSuSitio() {
			string tmp = Ayuda.CarpetaTemporal();
			string carpeta = Path.Combine(tmp, "NorroRio"), juego = Path.Combine(tmp, "Juego");
			try {
				// LogDe keeps only what this run appended. "/D=" is quoted whole so that the
				// launcher folder stays one argument.
				string log = Ayuda.LogDe(() => Assert.Equal(0, Ayuda.Ejecutar("mono", "\"" + Ayuda.Setup + "\" /S \"/D=" + carpeta + "\" /J=" + juego)));
				ComprobarInstalado(carpeta, juego);
				Assert.Contains("  100% ", log);
				Assert.Contains("silencioso: terminado", log);
			} finally {
				// conJuego removes the game folder recorded in the registry, even when an
				// assertion above failed, and the next test starts without an entry.
				Inst.Desinstalar(carpeta, true, false, (p, t) => {});
				Directory.Delete(tmp, true);
			}
		}

		[Fact]
		public void ElAsistenteInstalaYAbreNorroRio() {
			string tmp = Ayuda.CarpetaTemporal();
			string carpeta = Path.Combine(tmp, "NorroRio");
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			try {
				using(Ventana v = new Ventana(false, carpeta)) {
					v.Show();
					Ayuda.Boton(v, "Siguiente").PerformClick();
					Ayuda.Boton(v, "Instalar").PerformClick();
					Ayuda.Esperar(() => Ayuda.Controles(v).OfType<Button>().Any(b => b.Visible && b.Text == "Cerrar"));
					// Only the launcher folder was given, so the game folder followed it and both
					// are the same path.
					ComprobarInstalado(carpeta, carpeta);
					Assert.Contains(Ayuda.Controles(v).OfType<Label>(), l => l.Visible && l.Text == carpeta);

					Ayuda.Boton(v, "Cerrar").PerformClick();
				}
				string exe = Path.Combine(carpeta, "NorroRio.exe");
				Process lanzador = null;
				// The launcher is found through its command line from /proc, which holds the
				// installed exe path as one of its arguments.
				Ayuda.Esperar(() => (lanzador = Process.GetProcesses().FirstOrDefault(p => Linea(p).Contains(exe))) != null);
				lanzador.Kill();
			} finally {
				Inst.Desinstalar(carpeta, true, false, (p, t) => {});
				Directory.Delete(tmp, true);
			}
		}

		private static string Linea(Process p) {
			// Processes that exit during the scan, or whose command line can't be read, count as
			// no match.
			try { return File.ReadAllText("/proc/" + p.Id + "/cmdline"); } catch (Exception) { return ""; }
		}
	}
}
