/*
 * Helpers for the tests: starting the built setup the way a user does (with mono, under the same
 * X display), temporary folders, and finding and pumping the wizard's controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

// The tests share the registry entry, the shortcuts and the log: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DallaRo {
	internal static class Ayuda {
		public static readonly string Setup = typeof(Inst).Assembly.Location;

		public static readonly string[] Accesos = {
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "NorroRio.url"),
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", "NorroRio.url")
		};

		/// <summary>
		/// Runs a program to its end and returns its exit code; entorno holds pairs of variable names
		/// and values to set for it.
		/// </summary>
		public static int Ejecutar(string programa, string argumentos, params string[] entorno) {
			ProcessStartInfo psi = new ProcessStartInfo(programa, argumentos) { UseShellExecute = false };
			for(int i = 0; i < entorno.Length; i += 2) psi.EnvironmentVariables[entorno[i]] = entorno[i + 1];
			using(Process p = Process.Start(psi)) {
				if(!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(programa + " " + argumentos); }
				return p.ExitCode;
			}
		}

		public static string CarpetaTemporal() {
			string d = Path.Combine(Path.GetTempPath(), "NorroRioPrueba-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		/// <summary>
		/// What the log gained while accion ran.
		/// </summary>
		public static string LogDe(Action accion) {
			long antes = File.Exists(Inst.LogRuta) ? new FileInfo(Inst.LogRuta).Length : 0;
			accion();
			using(FileStream f = File.OpenRead(Inst.LogRuta)) {
				f.Seek(antes, SeekOrigin.Begin);
				return new StreamReader(f).ReadToEnd();
			}
		}

		public static IEnumerable<Control> Controles(Control c) {
			foreach(Control h in c.Controls) {
				yield return h;
				foreach(Control n in Controles(h)) yield return n;
			}
		}

		public static Button Boton(Form f, string texto) {
			return Controles(f).OfType<Button>().First(b => b.Visible && b.Text == texto);
		}

		/// <summary>
		/// Pumps the window's events until hecho is true, for a minute at most.
		/// </summary>
		public static void Esperar(Func<bool> hecho) {
			DateTime fin = DateTime.Now.AddMinutes(1);
			while(!hecho()) {
				if(DateTime.Now > fin) throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}
	}
}
