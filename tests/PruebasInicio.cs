/*
 * Tests of the start and the destination page: the refusal without administrator rights, the
 * free-space line and its refusal of a folder off this computer's disks, the game folder that
 * follows the launcher folder, and the folder and size rules these rest on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DallaRo {
	public class PruebasInicio {
		[Fact]
		public void SinPermisosDeAdministradorSeNiegaConCodigo2() {
			string tmp = Ayuda.CarpetaTemporal();
			string exe = Path.Combine(tmp, "NorroRioSetup.exe");
			string xauth = Path.Combine(tmp, "Xauthority");
			File.Copy(Ayuda.Setup, exe);
			// The other user needs its own readable copy of the display's key to reach Xvfb.
			File.Copy(Environment.GetEnvironmentVariable("XAUTHORITY"), xauth);
			Ayuda.Ejecutar("chmod", "-R 777 \"" + tmp + "\"");
			Assert.Equal(2, Ayuda.Ejecutar("setpriv", "--reuid=65534 --regid=65534 --clear-groups mono \"" + exe + "\" /S", "TMPDIR", tmp, "XAUTHORITY", xauth));
			Assert.Contains("sin permisos de administrador", File.ReadAllText(Path.Combine(tmp, "NorroRio-setup.log")));
			Directory.Delete(tmp, true);
		}

		[Fact]
		public void LaPaginaDeDestinoMideElEspacioYRechazaOtroDisco() {
			using(Ventana v = new Ventana(false, Path.GetTempPath())) {
				v.Show();
				Ayuda.Boton(v, "Siguiente").PerformClick();
				Label[] etiquetas = Ayuda.Controles(v).OfType<Label>().ToArray();
				Assert.Contains(etiquetas, l => l.Text.StartsWith("Espacio necesario para el juego: 9,0 GB"));
				Label libre = etiquetas.First(l => l.Text.StartsWith("Libre en "));
				Assert.EndsWith("·   espacio suficiente", libre.Text);
				Assert.Equal(Color.FromArgb(62, 168, 106), libre.ForeColor);

				Ayuda.Controles(v).OfType<TextBox>().ElementAt(1).Text = @"Z:\Juegos";
				Assert.Equal("Esa carpeta no está en un disco del equipo.", libre.Text);
				Assert.Equal(Color.FromArgb(214, 96, 96), libre.ForeColor);
				Assert.False(Ayuda.Boton(v, "Instalar").Enabled);

				Ayuda.Boton(v, "Atrás").PerformClick();
				Assert.True(Ayuda.Boton(v, "Siguiente").Enabled);
			}
		}

		[Fact]
		public void LaCarpetaDelJuegoSigueAlLanzadorHastaQueSeEdita() {
			using(Ventana v = new Ventana(false, "/tmp")) {
				v.Show();
				Ayuda.Boton(v, "Siguiente").PerformClick();
				TextBox[] cajas = Ayuda.Controles(v).OfType<TextBox>().ToArray();
				cajas[0].Text = "/tmp/uno/";
				Assert.Equal("/tmp/uno", cajas[1].Text);
				cajas[1].Text = "/tmp/juego";
				cajas[0].Text = "/tmp/dos";
				Assert.Equal("/tmp/juego", cajas[1].Text);
			}
		}

		[Fact]
		public void NormalizarLimpiaLaRutaYRechazaLasIncompletas() {
			Assert.Equal("/tmp/a/b", Inst.Normalizar("  \"/tmp/a/x/../b/\" "));
			Assert.Equal("/", Inst.Normalizar("/"));
			Assert.Throws<ArgumentException>(() => Inst.Normalizar("  "));
			Assert.Throws<ArgumentException>(() => Inst.Normalizar("juegos/NorroRio"));
		}

		[Fact]
		public void GbEscribeUnDecimalConComa() {
			Assert.Equal("9,0 GB", Inst.Gb(Inst.NecesarioPara("/")));
			Assert.Equal("1,5 GB", Inst.Gb(3L << 29));
		}
	}
}
