/*
 * Everything the setup does to the machine: administrator check, log, default and normalized
 * folders, disk and free-space checks, the install (launcher, uninstaller, shortcuts and the
 * registry's uninstall entry) and the uninstall that takes it all off again. The window and the
 * silent mode both call it; warnings that don't stop an install are collected in Avisos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace DallaRo {
	internal static class Inst {
		private const string Clave = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\NorroRio";
		private const string Version = "1.1.116";
		private static readonly object cerrojo = new object();

		public static readonly string LogRuta = Path.Combine(Path.GetTempPath(), "NorroRio-setup.log");
		/// <summary>
		/// Warnings of the last install that did not stop it; Instalar clears and fills it.
		/// </summary>
		public static readonly List<string> Avisos = new List<string>();

		public static bool EsAdmin() {
			try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); } catch (Exception) { return false; }
		}

		/// <summary>
		/// Appends one timestamped line to the log; a failure to write is ignored.
		/// </summary>
		public static void Anotar(string texto) {
			try {
				lock(cerrojo) File.AppendAllText(LogRuta, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + texto + Environment.NewLine);
			} catch (Exception) {}
		}

		/// <summary>
		/// The NorroRio folder in Program Files; where the system doesn't answer that folder (Mono on
		/// Linux), the ProgramFiles environment variable names it.
		/// </summary>
		public static string CarpetaDefecto() {
			string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			if(pf.Length == 0) pf = Environment.GetEnvironmentVariable("ProgramFiles") ?? "";
			return Path.Combine(pf, "NorroRio");
		}

		/// <summary>
		/// Full form of a folder, without quotes, surrounding spaces or a trailing separator (a root
		/// keeps its own). Throws with a short reason for an empty or relative path.
		/// </summary>
		public static string Normalizar(string ruta) {
			string r = (ruta ?? "").Trim().Trim('"').Trim();
			if(r.Length == 0) throw new ArgumentException("la carpeta está vacía.");
			bool absoluta = Path.DirectorySeparatorChar == '/' ? r.StartsWith("/") : r.StartsWith(@"\\") || (r.Length > 2 && r[1] == ':' && (r[2] == '\\' || r[2] == '/'));
			if(!absoluta) throw new ArgumentException("escribe la ruta completa, con la unidad.");
			r = Path.GetFullPath(r);
			string raiz = Path.GetPathRoot(r);
			return r.Length > raiz.Length ? r.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : raiz;
		}

		/// <summary>
		/// The drive of this computer that holds the folder (the longest root that contains it), or
		/// null for a UNC or relative path or one on no known drive.
		/// </summary>
		private static DriveInfo Unidad(string ruta) {
			if(ruta.StartsWith(@"\\") || !Path.IsPathRooted(ruta)) return null;
			string completa = Path.GetFullPath(ruta) + Path.DirectorySeparatorChar;
			DriveInfo elegida = null;
			int largo = 0;
			foreach(DriveInfo d in DriveInfo.GetDrives()) {
				string raiz = d.RootDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				if(raiz.Length > largo && completa.StartsWith(raiz, StringComparison.OrdinalIgnoreCase)) { elegida = d; largo = raiz.Length; }
			}
			return elegida;
		}

		public static bool DiscoLocal(string ruta) {
			try {
				DriveInfo d = Unidad(ruta);
				return d != null && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable);
			} catch (Exception) { return false; }
		}

		/// <summary>
		/// Free bytes on the folder's drive, or -1 when they can't be read.
		/// </summary>
		public static long Libre(string ruta) {
			try {
				DriveInfo d = Unidad(ruta);
				return d != null && d.IsReady ? d.AvailableFreeSpace : -1;
			} catch (Exception) { return -1; }
		}

		/// <summary>
		/// Bytes the game needs free on the folder's disk: the 9 GB the pages give.
		/// </summary>
		public static long NecesarioPara(string ruta) {
			return 9L << 30;
		}

		public static string Gb(long bytes) {
			return (bytes / (double)(1L << 30)).ToString("0.0", CultureInfo.GetCultureInfo("es-ES")) + " GB";
		}

		/// <summary>
		/// The folder that the install recorded in the registry, or "" when none is recorded.
		/// </summary>
		public static string Instalada() {
			return Valor("InstallLocation");
		}

		private static string Valor(string nombre) {
			using(RegistryKey k = Registry.LocalMachine.OpenSubKey(Clave))
				return k == null ? "" : k.GetValue(nombre) as string ?? "";
		}

		public static Icon Icono() {
			return new Icon(typeof(Inst).Assembly.GetManifestResourceStream("DallaRo.Icono.ico"));
		}

		public static Image Logo() {
			return Image.FromStream(typeof(Inst).Assembly.GetManifestResourceStream("DallaRo.Logo.png"));
		}

		/// <summary>
		/// The desktop shortcut and the one in the common Start menu's programs.
		/// </summary>
		private static string[] Accesos() {
			return new string[] {
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "NorroRio.url"),
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Windows", "Start Menu", "Programs", "NorroRio.url")
			};
		}

		private static void Paso(Action<int, string> progreso, int pct, string texto) {
			Anotar(texto);
			progreso(pct, texto);
		}

		private static void Aviso(string texto) {
			Avisos.Add(texto);
			Anotar("aviso: " + texto);
		}

		/// <summary>
		/// Installs the launcher, the uninstaller and the shortcuts into ruta, creates the game
		/// folder and records both in the registry. An empty ruta means the default folder and an
		/// empty rutaJuego the launcher folder. A known shortage of space on the game's disk stops
		/// the install unless forzar, which turns it into a warning.
		/// </summary>
		public static void Instalar(string ruta, string rutaJuego, Action<int, string> progreso, bool forzar) {
			Avisos.Clear();
			ruta = Normalizar(string.IsNullOrEmpty(ruta) ? CarpetaDefecto() : ruta);
			rutaJuego = string.IsNullOrEmpty(rutaJuego) ? ruta : Normalizar(rutaJuego);
			long libre = Libre(rutaJuego);
			long nec = NecesarioPara(rutaJuego);
			if(libre >= 0 && libre < nec) {
				string falta = "No hay espacio suficiente para el juego en " + rutaJuego + ": quedan " + Gb(libre) + " y hacen falta " + Gb(nec) + ".";
				if(!forzar) throw new IOException(falta);
				Aviso(falta);
			}

			Paso(progreso, 10, "Creando las carpetas...");
			Directory.CreateDirectory(ruta);
			Directory.CreateDirectory(rutaJuego);

			Paso(progreso, 30, "Copiando el lanzador...");
			string exe = Path.Combine(ruta, "NorroRio.exe");
			using(Stream s = typeof(Inst).Assembly.GetManifestResourceStream("DallaRo.NorroRio.exe"))
			using(FileStream f = File.Create(exe))
				s.CopyTo(f);

			Paso(progreso, 50, "Copiando el desinstalador...");
			string desinstalador = Path.Combine(ruta, "Uninstall.exe");
			File.Copy(typeof(Inst).Assembly.Location, desinstalador, true);

			Paso(progreso, 70, "Creando los accesos directos...");
			foreach(string acceso in Accesos()) {
				try {
					Directory.CreateDirectory(Path.GetDirectoryName(acceso));
					File.WriteAllText(acceso, "[InternetShortcut]\r\nURL=" + new Uri(exe).AbsoluteUri + "\r\nIconFile=" + exe + "\r\nIconIndex=0\r\n");
				} catch (Exception e) { Aviso("No se pudo crear el acceso directo " + acceso + ": " + e.Message); }
			}

			Paso(progreso, 90, "Registrando la instalación...");
			using(RegistryKey k = Registry.LocalMachine.CreateSubKey(Clave)) {
				k.SetValue("DisplayName", "NorroRio");
				k.SetValue("DisplayVersion", Version);
				k.SetValue("InstallLocation", ruta);
				k.SetValue("UninstallString", "\"" + desinstalador + "\"");
				k.SetValue("QuietUninstallString", "\"" + desinstalador + "\" /S");
				k.SetValue("DisplayIcon", exe);
				k.SetValue("CarpetaJuego", rutaJuego);
			}
			Paso(progreso, 100, "NorroRio está instalado.");
		}

		/// <summary>
		/// Takes off what Instalar put in place: shortcuts, registry entry, launcher and uninstaller,
		/// then the folder when it is left empty. conJuego also removes the recorded game folder and
		/// conDatos the launcher's own data folder. A file that can't be removed is logged and left.
		/// </summary>
		public static void Desinstalar(string ruta, bool conJuego, bool conDatos, Action<int, string> progreso) {
			if(string.IsNullOrEmpty(ruta)) throw new InvalidOperationException("No se ha encontrado NorroRio en este equipo.");
			string rutaJuego = Valor("CarpetaJuego");

			Paso(progreso, 10, "Quitando los accesos directos...");
			foreach(string acceso in Accesos()) Borrar(acceso, false);

			Paso(progreso, 25, "Quitando el registro...");
			Registry.LocalMachine.DeleteSubKeyTree(Clave, false);

			Paso(progreso, 40, "Quitando el lanzador y el desinstalador...");
			Borrar(Path.Combine(ruta, "NorroRio.exe"), false);
			Borrar(Path.Combine(ruta, "Uninstall.exe"), false);

			if(conJuego && rutaJuego.Length > 0) {
				Paso(progreso, 60, "Borrando el juego y el parche...");
				Borrar(rutaJuego, true);
			}
			if(conDatos) {
				Paso(progreso, 80, "Borrando la cuenta, los ajustes y los registros...");
				Borrar(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorroRio"), true);
			}
			try {
				if(Directory.Exists(ruta) && Directory.GetFileSystemEntries(ruta).Length == 0) Directory.Delete(ruta);
			} catch (Exception e) { Anotar("no se pudo borrar " + ruta + ": " + e.Message); }
			Paso(progreso, 100, "NorroRio se ha quitado.");
		}

		/// <summary>
		/// Removes a file, or a folder with all it holds; what can't be removed now is logged and left.
		/// </summary>
		private static void Borrar(string ruta, bool carpeta) {
			try {
				if(carpeta && Directory.Exists(ruta)) Directory.Delete(ruta, true);
				else if(!carpeta && File.Exists(ruta)) File.Delete(ruta);
			} catch (Exception e) { Anotar("no se pudo borrar " + ruta + ": " + e.Message); }
		}
	}
}
