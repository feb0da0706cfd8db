/*
 * Tests of the uninstall: the wizard from its confirmation through the progress page to the
 * finish page, the installed Uninstall.exe run silently with and without /juego, the error when
 * nothing is installed, and the rule that removes the launcher's data only when asked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DallaRo {
	/// <summary>
	/// Both tests pass the launcher folder here. Desinstalar deletes it only when nothing is left
	/// inside, so its absence shows that nothing was left behind. Instalada gives "" only once the
	/// uninstall entry is gone from the registry.
	/// </summary>
	public class PruebasDesinstalar {
		private static void ComprobarQuitado(string carpeta) {
			Assert.False(Directory.Exists(carpeta));
			foreach(string acceso in Ayuda.Accesos) Assert.False(File.Exists(acceso));
			Assert.Equal("", Inst.Instalada());
		}

		[Fact]
		public void ElAsistenteConfirmaMuestraElProgresoYLoQuitaTodo() {
			string tmp = Ayuda.CarpetaTemporal();
			string carpeta = Path.Combine(tmp, "NorroRio");
			try {
				// The install runs directly, so the wizard has something to remove. forzar is
				// false, so a temporary disk with less than 9 GB free makes this throw IOException
				// before the test starts.
				Inst.Instalar(carpeta, carpeta, (p, t) => {}, false);
				using(Ventana v = new Ventana(true, ""))
				using(Timer confirmar = new Timer { Interval = 100 }) {
					v.Show();
					// Answers the confirmation, which Mono's message box asks with an English "Yes".
					confirmar.Tick += delegate {
						// Forms and buttons are copied into arrays before clicking, because
						// answering closes the form and changes OpenForms while it is being
						// walked.
						foreach(Form f in Application.OpenForms.Cast<Form>().Where(f => f != v).ToArray())
							foreach(Button b in Ayuda.Controles(f).OfType<Button>().Where(b => b.Text == "Yes").ToArray()) b.PerformClick();
					};
					confirmar.Start();
					Ayuda.Boton(v, "Desinstalar").PerformClick();
					confirmar.Stop();
					// The click has returned, but the removal is still running, so only the
					// progress page's title is checked here. The Cerrar button shows when it ends.
					Assert.Contains(Ayuda.Controles(v).OfType<Label>(), l => l.Visible && l.Text == "Quitando NorroRio");

					Ayuda.Esperar(() => Ayuda.Controles(v).OfType<Button>().Any(b => b.Visible && b.Text == "Cerrar"));
					ComprobarQuitado(carpeta);
				}
			} finally {
				// Cleanup is harmless after a full removal: Borrar skips missing paths, and
				// DeleteSubKeyTree is called with false, so a missing key does not throw.
				Inst.Desinstalar(carpeta, true, false, (p, t) => {});
				Directory.Delete(tmp, true);
			}
		}

		[Fact]
		public void ElDesinstaladorSilenciosoLoQuitaTodoYElJuegoSoloConJuego() {
			string tmp = Ayuda.CarpetaTemporal();
			string carpeta = Path.Combine(tmp, "NorroRio"), juego = Path.Combine(tmp, "Juego");
			string instalar = "\"" + Ayuda.Setup + "\" /S /D=" + carpeta + " /J=" + juego;
			string desinstalar = "\"" + Path.Combine(carpeta, "Uninstall.exe") + "\" /S";
			try {
				Assert.Equal(0, Ayuda.Ejecutar("mono", instalar));
				Assert.Equal(0, Ayuda.Ejecutar("mono", desinstalar));
				ComprobarQuitado(carpeta);
				// Without /juego the game folder survives. It lies outside carpeta, so the check
				// above still finds carpeta gone.
				Assert.True(Directory.Exists(juego));

				Assert.Equal(0, Ayuda.Ejecutar("mono", instalar));
				// /juego also deletes the game folder recorded in the registry.
				Assert.Equal(0, Ayuda.Ejecutar("mono", desinstalar + " /juego"));
				Assert.False(Directory.Exists(carpeta));
				Assert.False(Directory.Exists(juego));
			} finally {
				Inst.Desinstalar(carpeta, true, false, (p, t) => {});
				Directory.Delete(tmp, true);
			}
		}

		[Fact]
		public void SinNadaInstaladoLaDesinstalacionSilenciosaFallaConCodigo1() {
			// This depends on earlier tests having removed their install. The tests run one at a
			// time, and each one uninstalls in finally.
			string log = Ayuda.LogDe(() => Assert.Equal(1, Ayuda.Ejecutar("mono", "\"" + Ayuda.Setup + "\" /S /uninstall")));
			Assert.Contains("silencioso: error", log);
		}

		[Fact]
		public void LosDatosDelLanzadorSoloSeBorranSiSePide() {
			string tmp = Ayuda.CarpetaTemporal();
			// This is the roaming data folder of the user who runs the tests, so finally removes
			// it in any case.
			string datos = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorroRio");
			Directory.CreateDirectory(datos);
			File.WriteAllText(Path.Combine(datos, "ajustes.ini"), "cuenta=prueba");
			try {
				// tmp is a fresh empty folder, so this first call also deletes it. The second call
				// finds it missing and skips it.
				Inst.Desinstalar(tmp, false, false, (p, t) => {});
				Assert.True(File.Exists(Path.Combine(datos, "ajustes.ini")));
				Inst.Desinstalar(tmp, false, true, (p, t) => {});
				Assert.False(Directory.Exists(datos));
			} finally {
				if(Directory.Exists(datos)) Directory.Delete(datos, true);
			}
		}
	}
}
