/*
 * Stand-in for the NorroRio launcher, a separate program of the product that this repository does
 * not hold. The setup carries its build and installs it as NorroRio.exe; this stand-in only shows
 * one message naming its own folder and the game folder that the setup recorded in the registry.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DallaRo {
	static class Lanzador {
		[STAThread]
		static void Main() {
			string juego = "";
			using(RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\NorroRio")) {
				if(k != null) juego = k.GetValue("CarpetaJuego") as string ?? "";
			}
			MessageBox.Show("NorroRio (lanzador de prueba)\n\nCarpeta: " + Path.GetDirectoryName(Application.ExecutablePath) + "\nJuego: " + juego,
				"NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
