/*
 * Runs the setup wizard as a fixed-size window whose pages are panels stacked at the same bounds
 * and shown one at a time by Ir, keyed by the pagina index. Page 0 is the start page, or the
 * uninstall options page when uninstalling; 1 is the destination page, 2 is progress and 3 is the
 * finish page. Siguiente drives the flow, and the destination page keeps destino and juego in step
 * with their text boxes, rechecking free space through Revisar on each edit. The work itself runs
 * on a background thread that calls Inst, reports progress back through Invoke, and ends in
 * Terminado or Falla on the UI thread. The trabajando flag blocks page changes and the Cancel path
 * while that thread runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DallaRo {
	internal class Ventana : Form {
		/// <summary>
		/// Palette shared by every page and by Boton; Fondo also fills each page panel, so a
		/// visible page fully covers the form behind it.
		/// </summary>
		private static readonly Color Fondo = Color.FromArgb(5, 8, 14);
		private static readonly Color PanelC = Color.FromArgb(11, 20, 33);
		private static readonly Color Texto = Color.FromArgb(216, 231, 248);
		private static readonly Color Suave = Color.FromArgb(110, 140, 170);
		private static readonly Color Azul = Color.FromArgb(27, 95, 166);
		private static readonly Color AzulClaro = Color.FromArgb(34, 115, 198);
		private static readonly Color Verde = Color.FromArgb(62, 168, 106);
		private static readonly Color Rojo = Color.FromArgb(214, 96, 96);
		private static readonly Color AvisoFondo = Color.FromArgb(34, 15, 19);
		private static readonly Color AvisoBorde = Color.FromArgb(122, 42, 48);

		/// <summary>
		/// Fixed at construction, it chooses which pages, titles and button texts are used for the
		/// whole life of the window.
		/// </summary>
		private readonly bool desinstalando;
		/// <summary>
		/// Index of the page currently shown, set only by Ir; Siguiente, Cancelar and Cerrar branch
		/// on it.
		/// </summary>
		private int pagina;
		/// <summary>
		/// True from the start of the worker thread until Terminado or Falla; while set, Ir refuses
		/// to leave the current page and Cancelar only shows a status text.
		/// </summary>
		private bool trabajando;
		private string destino = "";         // donde va el lanzador
		private string juego = "";           // donde va el juego
		private Panel paginaInicio, paginaDestino, paginaDesinstalar, paginaProgreso, paginaFin;
		private TextBox txtRuta, txtJuego;
		/// <summary>
		/// Set once the user edits or browses the game folder; from then on, changes to the
		/// launcher folder stop being copied into juego.
		/// </summary>
		private bool juegoManual;
		/// <summary>
		/// Guard raised while code writes to the text boxes, so the TextChanged handlers neither
		/// re-enter nor mark the game folder as chosen by hand.
		/// </summary>
		private bool actualizandoCampos;
		private Label lblLibre, lblNecesario, lblAviso, lblAviso2, lblCliente;
		private Button[] botonesDisco;
		private Button btnOtraCarpeta;
		private Label lblNoOtroDisco;
		private Panel panelAviso, panelInfo;
		private FlowLayoutPanel flujo;
		private Casilla chkForzar, chkAbrir, chkDesJuego, chkDesDatos;
		private Barra barraEspacio, barraProgreso;
		private Label lblPaso, lblPct, lblFinRuta, lblAvisosFin;
		private Button btnAtras, btnSiguiente, btnCancelar;

		public Ventana(bool desinstalar, string destinoInicial) {
			this.desinstalando = desinstalar;

			Text = "NorroRio" + (desinstalando ? " - Desinstalar" : " - Instalación");
			ClientSize = new Size(660, 548);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Fondo;
			ForeColor = Texto;
			Font = new Font("Segoe UI", 9f);
			DoubleBuffered = true;
			AutoScaleMode = AutoScaleMode.None;

			try { Icon = Inst.Icono(); } catch (Exception) {}

			// Uninstall starts from the folder that Inst.Instalada reports; install starts from
			// the default, which destinoInicial replaces only when it normalizes without throwing.
			destino = desinstalando ? Inst.Instalada() : Inst.CarpetaDefecto();
			if(!desinstalando && !string.IsNullOrEmpty(destinoInicial)) {
				try { destino = Inst.Normalizar(destinoInicial); } catch (Exception) {}
			}
			if(destino.Length == 0) destino = Inst.CarpetaDefecto();
			// The game folder starts equal to the launcher folder and keeps following it until
			// juegoManual is set.
			juego = destino;

			// Pages must be built after destino and juego are set, because their labels and text
			// boxes read those values once, at construction.
			paginaInicio = PaginaInicio();
			paginaDestino = PaginaDestino();
			paginaDesinstalar = PaginaDesinstalar();
			paginaProgreso = PaginaProgreso();
			paginaFin = PaginaFin();

			Controls.Add(paginaInicio); Controls.Add(paginaDestino); Controls.Add(paginaDesinstalar); Controls.Add(paginaProgreso); Controls.Add(paginaFin);

			// Buttons sit below the 468-pixel page area, in the strip under the separator line
			// that OnPaint draws.
			btnAtras = Boton("Atrás", 20, 484, 110, 34, false);
			// Back always returns to page 0; Ir shows it only on page 1 of an install.
			btnAtras.Click += delegate { Ir(0); };
			Controls.Add(btnAtras);

			btnCancelar = Boton("Cancelar", 376, 484, 120, 34, false);
			btnCancelar.Click += delegate { Cancelar(); };
			Controls.Add(btnCancelar);

			btnSiguiente = Boton("Siguiente", 512, 484, 128, 34, true);
			btnSiguiente.Click += delegate { Siguiente(); };
			Controls.Add(btnSiguiente);

			btnSiguiente.TabIndex = 0;
			btnAtras.TabIndex = 1;
			btnCancelar.TabIndex = 2;
			// Enter triggers Siguiente and Escape triggers Cancelar, so keyboard use goes through
			// the same checks as the buttons.
			AcceptButton = btnSiguiente;
			CancelButton = btnCancelar;

			Ir(0);
		}

		/// <summary>
		/// Builds a flat button. The primary style gets hover colours and a dimmed look when
		/// disabled, while the others keep a fixed border and muted text; the hover handlers check
		/// Enabled so a disabled button keeps its dimmed colour.
		/// </summary>
		private static Button Boton(string texto, int x, int y, int w, int h, bool primario) {
			Button b = new Button();
			b.Text = texto;
			b.SetBounds(x, y, w, h);
			b.FlatStyle = FlatStyle.Flat;
			b.FlatAppearance.BorderSize = primario ? 0 : 1;
			b.FlatAppearance.BorderColor = Color.FromArgb(32, 52, 76);
			b.BackColor = primario ? Azul : PanelC;
			b.ForeColor = primario ? Color.White : Suave;
			b.Font = new Font("Segoe UI", 9f, primario ? FontStyle.Bold : FontStyle.Regular);
			b.Cursor = Cursors.Hand;
			if(primario) {
				b.MouseEnter += delegate { if(b.Enabled) b.BackColor = AzulClaro; };
				b.MouseLeave += delegate { if(b.Enabled) b.BackColor = Azul; };
				b.EnabledChanged += delegate {
					b.BackColor = b.Enabled ? Azul : Color.FromArgb(28, 44, 62);
					b.ForeColor = b.Enabled ? Color.White : Color.FromArgb(112, 132, 156);
				};
			}
			return b;
		}

		/// <summary>
		/// Transparent label with AutoSize off, so the given bounds, not the text length, decide
		/// the layout and wrapping.
		/// </summary>
		private static Label Etiqueta(string texto, int x, int y, int w, int h) {
			Label l = new Label();
			l.Text = texto;
			l.SetBounds(x, y, w, h);
			l.BackColor = Color.Transparent;
			l.ForeColor = Texto;
			l.AutoSize = false;
			return l;
		}

		/// <summary>
		/// Every page covers the same 660 by 468 area and starts hidden, so only Ir decides which
		/// one shows.
		/// </summary>
		private Panel Pagina() {
			Panel p = new Panel();
			p.SetBounds(0, 0, 660, 468);
			p.BackColor = Fondo;
			p.Visible = false;
			return p;
		}

		/// <summary>
		/// The image from Inst.Logo is zoomed to fit the box while keeping its proportions.
		/// </summary>
		private PictureBox Logo(int x, int y, int w, int h) {
			PictureBox p = new PictureBox();
			p.Image = Inst.Logo();
			p.SizeMode = PictureBoxSizeMode.Zoom;
			p.BackColor = Color.Transparent;
			p.SetBounds(x, y, w, h);
			return p;
		}

		private Panel PaginaInicio() {
			Panel p = Pagina();
			p.Controls.Add(Logo(190, 46, 280, 88));

			string titulo = desinstalando ? "Desinstalar NorroRio" : "Instalar NorroRio";
			Label l1 = Etiqueta(titulo, 0, 158, 660, 34);
			l1.TextAlign = ContentAlignment.MiddleCenter;
			l1.Font = new Font("Segoe UI", 17f, FontStyle.Bold);
			p.Controls.Add(l1);

			string texto;
			if(desinstalando)
				texto = "Se quitará NorroRio de tu equipo.\n\n" + (destino.Length > 0 ? "Carpeta: " + destino : "No se encontró una instalación.");
			else
				texto = "El lanzador se instalará en:\n\n" + destino + "\n\nEl juego (4,3 GB) se descarga la primera vez que abras NorroRio.";
			Label l2 = Etiqueta(texto, 70, 200, 520, 110);
			l2.TextAlign = ContentAlignment.MiddleCenter;
			l2.ForeColor = Texto;
			p.Controls.Add(l2);

			Label l3 = Etiqueta(desinstalando ? "Tu cuenta y tus partidas se guardan aparte: puedes conservarlas." : "Para el juego hacen falta unos 9 GB libres en ese disco.", 70, 320, 520, 40);
			l3.TextAlign = ContentAlignment.MiddleCenter;
			l3.ForeColor = Suave;
			l3.Font = new Font("Segoe UI", 8f);
			p.Controls.Add(l3);

			Label l4 = Etiqueta("NorroRio · 1.1.116", 24, 392, 300, 20);
			l4.ForeColor = Color.FromArgb(70, 95, 122);
			l4.Font = new Font("Segoe UI", 7.5f);
			p.Controls.Add(l4);
			return p;
		}

		/// <summary>
		/// Destination page with two path boxes, a space readout and bar, and two panels at the
		/// same spot: panelInfo when there is enough space, panelAviso when there is not, switched
		/// by Revisar. Each box only reads its text on TextChanged and writes back the normalized
		/// form on Leave, so typing is never interrupted.
		/// </summary>
		private Panel PaginaDestino() {
			Panel p = Pagina();
			Label t1 = Etiqueta("¿Dónde quieres instalar NorroRio?", 40, 20, 580, 30);
			t1.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
			p.Controls.Add(t1);
			Label t1b = Etiqueta("Lo normal es dejarlo como está. Si quieres, el juego puede ir a otro disco.", 40, 52, 580, 20);
			t1b.ForeColor = Suave;
			p.Controls.Add(t1b);

			Label l1 = Etiqueta("Instalación (lanzador, accesos directos y desinstalador)", 40, 84, 420, 18);
			l1.ForeColor = Suave;
			p.Controls.Add(l1);

			txtRuta = new TextBox();
			txtRuta.SetBounds(40, 104, 470, 26);
			txtRuta.Text = destino;
			txtRuta.BackColor = Color.FromArgb(9, 16, 26);
			txtRuta.ForeColor = Texto;
			txtRuta.BorderStyle = BorderStyle.FixedSingle;
			txtRuta.Font = new Font("Segoe UI", 9.5f);
			// Typing updates destino on every keystroke and may carry the value into the game box.
			txtRuta.TextChanged += delegate { LeerRuta(); };
			// On leaving the box its text is replaced by the normalized form; if Normalizar
			// throws, the typed text stays and destino keeps what LeerRuta stored.
			txtRuta.Leave += delegate {
				try { destino = Inst.Normalizar(txtRuta.Text); txtRuta.Text = destino; } catch (Exception) {}
				Revisar();
			};
			p.Controls.Add(txtRuta);

			Button b1 = Boton("Examinar...", 520, 103, 100, 28, false);
			b1.Click += delegate { Examinar(false); };
			p.Controls.Add(b1);

			Label l2 = Etiqueta("Juego (3,8 GB): se descargará aquí", 40, 140, 420, 18);
			l2.ForeColor = Suave;
			p.Controls.Add(l2);

			txtJuego = new TextBox();
			txtJuego.SetBounds(40, 160, 470, 26);
			txtJuego.Text = juego;
			txtJuego.BackColor = Color.FromArgb(9, 16, 26);
			txtJuego.ForeColor = Texto;
			txtJuego.BorderStyle = BorderStyle.FixedSingle;
			txtJuego.Font = new Font("Segoe UI", 9.5f);
			txtJuego.TextChanged += delegate { LeerJuego(); };
			// Same normalize-on-leave step as the launcher box, followed by a fresh space check.
			txtJuego.Leave += delegate {
				try { juego = Inst.Normalizar(txtJuego.Text); txtJuego.Text = juego; } catch (Exception) {}
				Revisar();
			};
			p.Controls.Add(txtJuego);

			Button b2 = Boton("Examinar...", 520, 159, 100, 28, false);
			b2.Click += delegate { Examinar(true); };
			p.Controls.Add(b2);

			lblNecesario = Etiqueta("", 40, 196, 580, 20);
			lblNecesario.ForeColor = Suave;
			p.Controls.Add(lblNecesario);

			lblLibre = Etiqueta("", 40, 216, 580, 20);
			p.Controls.Add(lblLibre);

			// Revisar fills this bar with free space as a percentage of what the game needs,
			// capped at 100.
			barraEspacio = new Barra();
			barraEspacio.SetBounds(40, 240, 580, 10);
			p.Controls.Add(barraEspacio);

			// Info (discos sin aviso)

			panelInfo = new Panel();
			// Shown when the chosen disk has room; its Paint handler draws a one-pixel border
			// because the panel has no border style of its own.
			panelInfo.SetBounds(40, 258, 580, 170);
			panelInfo.BackColor = PanelC;
			panelInfo.Paint += delegate(object s, PaintEventArgs e) {
				using(Pen bo = new Pen(Color.FromArgb(24, 40, 60)))
					e.Graphics.DrawRectangle(bo, 0, 0, panelInfo.Width - 1, panelInfo.Height - 1);
			};
			p.Controls.Add(panelInfo);

			Label i1 = Etiqueta("Se instalará ahora: el lanzador, los accesos directos y el desinstalador (menos de 1 MB).", 16, 14, 548, 20);
			i1.ForeColor = Texto;
			panelInfo.Controls.Add(i1);

			Label i2 = Etiqueta("El juego (3,8 GB) se descarga la primera vez que abras NorroRio, en:", 16, 42, 548, 20);
			i2.ForeColor = Suave;
			panelInfo.Controls.Add(i2);

			lblCliente = Etiqueta("", 16, 66, 548, 22);
			lblCliente.ForeColor = Color.FromArgb(125, 180, 240);
			panelInfo.Controls.Add(lblCliente);

			Label i4 = Etiqueta("Si la descarga se corta, se reanuda donde se quedó. Por eso hacen falta los 9 GB.", 16, 96, 548, 20);
			i4.ForeColor = Suave;
			i4.Font = new Font("Segoe UI", 8f);
			panelInfo.Controls.Add(i4);

			Label i3 = Etiqueta("La carpeta del juego se puede cambiar sin mover el lanzador.", 16, 122, 548, 20);
			i3.ForeColor = Suave;
			i3.Font = new Font("Segoe UI", 8f);
			panelInfo.Controls.Add(i3);

			// Aviso (poco espacio)

			panelAviso = new Panel();
			// Occupies the same spot as panelInfo; Revisar keeps exactly one of the two visible.
			panelAviso.SetBounds(40, 258, 580, 120);
			panelAviso.BackColor = AvisoFondo;
			panelAviso.Visible = false;
			panelAviso.Paint += delegate(object s, PaintEventArgs e) {
				using(Pen bo = new Pen(AvisoBorde))
					e.Graphics.DrawRectangle(bo, 0, 0, panelAviso.Width - 1, panelAviso.Height - 1);
			};
			p.Controls.Add(panelAviso);

			lblAviso = Etiqueta("", 16, 12, 548, 52);
			lblAviso.ForeColor = Color.FromArgb(240, 170, 170);
			panelAviso.Controls.Add(lblAviso);

			lblAviso2 = Etiqueta("Puedes instalarlo en otro disco: cambia la carpeta con «Examinar...»", 16, 66, 548, 20);
			lblAviso2.ForeColor = Color.FromArgb(200, 150, 155);
			panelAviso.Controls.Add(lblAviso2);

			flujo = new FlowLayoutPanel();
			flujo.SetBounds(12, 88, 556, 76);
			flujo.BackColor = Color.Transparent;
			flujo.WrapContents = true;
			flujo.AutoScroll = false;
			panelAviso.Controls.Add(flujo);
			flujo.Visible = false;

			// Shown only while the warning is visible; ticking it re-enables the install button
			// despite the shortage, and EmpezarInstalacion passes its state to Inst.Instalar as
			// the force flag.
			chkForzar = new Casilla();
			chkForzar.Text = "Instalar de todas formas (el juego necesitará más espacio después)";
			chkForzar.SetBounds(40, 436, 580, 22);
			chkForzar.Visible = false;
			// The button is enabled when there is no warning or when the box is ticked.
			chkForzar.CheckedChanged += delegate { btnSiguiente.Enabled = !panelAviso.Visible || chkForzar.Checked; };
			p.Controls.Add(chkForzar);

			return p;
		}

		/// <summary>
		/// Uninstall options page, shown as page 0 when uninstalling; EmpezarDesinstalacion reads
		/// both boxes once. Removing the game defaults to on and removing user data defaults to
		/// off.
		/// </summary>
		private Panel PaginaDesinstalar() {
			Panel p = Pagina();
			Label t1 = Etiqueta("Desinstalar NorroRio", 40, 40, 580, 30);
			t1.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
			p.Controls.Add(t1);
			Label t2 = Etiqueta(destino.Length > 0 ? "Carpeta: " + destino : "No se ha encontrado NorroRio en este equipo.", 40, 84, 580, 24);
			t2.ForeColor = Suave;
			p.Controls.Add(t2);

			chkDesJuego = new Casilla();
			chkDesJuego.Text = "Borrar también el juego y el parche (4,4 GB)";
			chkDesJuego.SetBounds(40, 130, 560, 26);
			chkDesJuego.Checked = true;
			p.Controls.Add(chkDesJuego);

			chkDesDatos = new Casilla();
			chkDesDatos.Text = "Borrar también la cuenta, los ajustes y los registros";
			chkDesDatos.SetBounds(40, 164, 560, 26);
			chkDesDatos.Checked = false;
			p.Controls.Add(chkDesDatos);

			Label t3 = Etiqueta("Si no borras el juego, la próxima instalación lo encontrará y no lo descargará otra vez.", 40, 210, 560, 44);
			t3.ForeColor = Suave;
			t3.Font = new Font("Segoe UI", 8f);
			p.Controls.Add(t3);
			return p;
		}

		/// <summary>
		/// Progress page shared by both modes; Progreso fills the step label, the bar and the
		/// percentage from the worker thread.
		/// </summary>
		private Panel PaginaProgreso() {
			Panel p = Pagina();
			Label t1 = Etiqueta(desinstalando ? "Quitando NorroRio" : "Instalando NorroRio", 40, 70, 580, 30);
			t1.Font = new Font("Segoe UI", 13f, FontStyle.Bold);
			p.Controls.Add(t1);

			lblPaso = Etiqueta("", 40, 118, 580, 44);
			lblPaso.ForeColor = Suave;
			p.Controls.Add(lblPaso);

			barraProgreso = new Barra();
			barraProgreso.SetBounds(40, 180, 580, 14);
			p.Controls.Add(barraProgreso);

			lblPct = Etiqueta("", 40, 204, 580, 20);
			lblPct.ForeColor = Suave;
			p.Controls.Add(lblPct);

			Label t2 = Etiqueta("No cierres esta ventana.", 40, 300, 580, 20);
			t2.ForeColor = Color.FromArgb(80, 105, 130);
			t2.Font = new Font("Segoe UI", 8f);
			p.Controls.Add(t2);
			return p;
		}

		/// <summary>
		/// Finish page; Terminado fills lblFinRuta and lblAvisosFin, and the open-now box is shown
		/// only for installs, where Cerrar reads it.
		/// </summary>
		private Panel PaginaFin() {
			Panel p = Pagina();
			p.Controls.Add(Logo(230, 40, 200, 62));

			Label t1 = Etiqueta(desinstalando ? "NorroRio se ha quitado" : "NorroRio está instalado", 0, 120, 660, 34);
			t1.TextAlign = ContentAlignment.MiddleCenter;
			t1.Font = new Font("Segoe UI", 15f, FontStyle.Bold);
			p.Controls.Add(t1);

			lblFinRuta = Etiqueta("", 40, 162, 580, 24);
			lblFinRuta.TextAlign = ContentAlignment.MiddleCenter;
			lblFinRuta.ForeColor = Suave;
			p.Controls.Add(lblFinRuta);

			Label t2 = Etiqueta(desinstalando ? "Puedes volver a instalar NorroRio cuando quieras con el mismo instalador." : "La primera vez que abras NorroRio descargará el juego (3,8 GB) e instalará el parche.\nTarda un rato y se puede reanudar si se corta.", 70, 192, 520, 66);
			t2.TextAlign = ContentAlignment.MiddleCenter;
			t2.ForeColor = Texto;
			p.Controls.Add(t2);

			lblAvisosFin = Etiqueta("", 40, 262, 580, 42);
			lblAvisosFin.TextAlign = ContentAlignment.MiddleCenter;
			lblAvisosFin.ForeColor = Color.FromArgb(232, 184, 120);
			lblAvisosFin.BackColor = Fondo;
			lblAvisosFin.Font = new Font("Segoe UI", 8f);
			lblAvisosFin.Visible = false;
			p.Controls.Add(lblAvisosFin);

			chkAbrir = new Casilla();
			chkAbrir.Text = "Abrir NorroRio ahora";
			chkAbrir.SetBounds(230, 318, 260, 24);
			chkAbrir.Checked = true;
			chkAbrir.Visible = !desinstalando;
			p.Controls.Add(chkAbrir);
			return p;
		}

		/// <summary>
		/// Draws the line separating the pages from the button strip at y 468, and a one-pixel
		/// frame around the window.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			using(Pen pen = new Pen(Color.FromArgb(18, 30, 46)))
				e.Graphics.DrawLine(pen, 0, 468, Width, 468);
			using(Pen pen = new Pen(Color.FromArgb(20, 34, 52)))
				e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		}

		/// <summary>
		/// Shows page n and sets button visibility, text and enabled state to match. While
		/// trabajando is set it ignores any move to a different page, so Terminado and Falla must
		/// clear the flag first. Page 1 in install mode also reruns Revisar, which can disable the
		/// button again. Example: in uninstall mode, n = 0 shows paginaDesinstalar, hides Back and
		/// labels the main button Desinstalar.
		/// </summary>
		private void Ir(int n) {
			if(trabajando && n != pagina) return;
			pagina = n;
			paginaInicio.Visible = n == 0 && !desinstalando;
			paginaDestino.Visible = n == 1 && !desinstalando;
			paginaDesinstalar.Visible = n == 0 && desinstalando;
			paginaProgreso.Visible = n == 2;
			paginaFin.Visible = n == 3;

			btnAtras.Visible = n == 1 && !desinstalando;
			btnCancelar.Visible = n != 3;
			btnSiguiente.Visible = n != 2;
			btnSiguiente.Text = n == 3 ? "Cerrar" : desinstalando ? "Desinstalar" : (n == 1 ? "Instalar" : "Siguiente");
			// Disabled on the progress page, where it is also hidden, so Enter cannot start the
			// work a second time.
			btnSiguiente.Enabled = n != 2;
			if(n == 0 && desinstalando && destino.Length == 0) btnSiguiente.Enabled = false;
			if(n == 1 && !desinstalando) Revisar();
			// Focus is skipped on the progress page, where the button is hidden; a failed focus
			// call is ignored.
			if(n != 2) { try { btnSiguiente.Focus(); } catch (Exception) {} }
		}

		/// <summary>
		/// Advances by page. On page 0 it starts the uninstall or moves to the destination page; on
		/// page 1 it validates, then shows progress and starts installing; page 3 closes. On page 2
		/// it does nothing, and the button is hidden there anyway.
		/// </summary>
		private void Siguiente() {
			if(pagina == 0) {
				if(desinstalando) { EmpezarDesinstalacion(); }
				else { Ir(1); }
			} else if(pagina == 1) {
				if(!PuedeInstalar()) return;
				// Order matters: Ir(2) must run before EmpezarInstalacion sets trabajando,
				// otherwise Ir would refuse to leave page 1.
				Ir(2);
				EmpezarInstalacion();
			} else if(pagina == 3) {
				Cerrar();
			}
		}

		/// <summary>
		/// While work runs it never closes; it only writes a status into the percentage label,
		/// which the next Progreso call overwrites. On page 1 it asks for confirmation; on other
		/// pages it closes at once.
		/// </summary>
		private void Cancelar() {
			if(trabajando) { lblPct.Text = "Terminando..."; return; }
			if(pagina == 1) {
				if(MessageBox.Show(this, "¿Seguro que quieres cancelar?", "NorroRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			}
			Close();
		}

		/// <summary>
		/// After a finished install with the box ticked, starts the installed executable through
		/// explorer.exe with the path quoted; a failure is logged through Inst.Anotar and the
		/// window closes anyway.
		/// </summary>
		private void Cerrar() {
			if(pagina == 3 && !desinstalando && chkAbrir.Checked) {
				try {
					Process.Start("explorer.exe", "\"" + Path.Combine(destino, "NorroRio.exe") + "\"");
				} catch (Exception e) { Inst.Anotar("abrir: " + e.Message); }
			}
			Close();
		}

		// Campos de texto y casillas de disco -----------------------------

		private void LeerRuta() {
			// Reads the launcher box into destino, keeping the trimmed raw text when Normalizar
			// throws. While juegoManual is false, it also copies the value into juego and the game
			// box, with the guard raised so LeerJuego ignores that write. The space check runs
			// after the guard drops, and only on page 1.
			if(actualizandoCampos) return;
			actualizandoCampos = true;
			try {
				try { destino = Inst.Normalizar(txtRuta.Text); } catch (Exception) { destino = txtRuta.Text.Trim(); }
				if(!juegoManual) { juego = destino; txtJuego.Text = juego; }
			} finally { actualizandoCampos = false; }
			if(pagina == 1) Revisar();
		}

		/// <summary>
		/// Any edit of the game box not caused by code marks the game folder as chosen by hand; the
		/// box is then read the same way as in LeerRuta.
		/// </summary>
		private void LeerJuego() {
			if(actualizandoCampos) return;
			juegoManual = true;
			try { juego = Inst.Normalizar(txtJuego.Text); } catch (Exception) { juego = txtJuego.Text.Trim(); }
			if(pagina == 1) Revisar();
		}

		/// <summary>
		/// Final check before installing. It rereads the launcher box, then rejects an empty or
		/// non-local launcher or game folder with a message. A known shortage blocks the install
		/// unless chkForzar is ticked, while a negative free-space value, treated as unreadable,
		/// does not block. Example: libre 5 GB and nec 9 GB with the box unticked shows the warning
		/// and returns false.
		/// </summary>
		private bool PuedeInstalar() {
			LeerRuta();
			if(destino.Length == 0) { MessageBox.Show(this, "Escribe una carpeta.", "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return false; }
			if(!Inst.DiscoLocal(destino)) { MessageBox.Show(this, "Elige una carpeta de un disco del equipo (no una unidad de red).", "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return false; }
			if(juego.Length == 0) { MessageBox.Show(this, "Escribe la carpeta del juego.", "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return false; }
			if(!Inst.DiscoLocal(juego)) { MessageBox.Show(this, "La carpeta del juego tiene que estar en un disco del equipo (no una unidad de red).", "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return false; }

			long libre = Inst.Libre(juego);
			long nec = Inst.NecesarioPara(juego);
			if(libre >= 0 && libre < nec && !chkForzar.Checked) {
				panelAviso.Visible = true;
				MessageBox.Show(this, "No hay espacio suficiente en " + Path.GetPathRoot(juego) + " para el juego.\n\nQuedan " + Inst.Gb(libre) + " y hacen falta " + Inst.Gb(nec) + ".\nElige otro disco en el aviso rojo, o marca «Instalar de todas formas».", "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// On success both paths are written back in normalized form under the guard; if
			// normalization throws, the catch still lowers the guard and true is returned.
			try {
				destino = Inst.Normalizar(destino);
				juego = Inst.Normalizar(juego);
				actualizandoCampos = true;
				txtRuta.Text = destino;
				txtJuego.Text = juego;
				actualizandoCampos = false;
			} catch (Exception) { actualizandoCampos = false; }
			return true;
		}

		/// <summary>
		/// Recomputes the space readout for the game folder and picks the panel. ok needs a local
		/// disk and either unreadable (negative) free space or at least the needed amount. Example:
		/// libre 12 GB and necesario 9 GB give ok, a green label, a bar at 100 because 133 is
		/// capped, panelInfo shown and chkForzar hidden and cleared. When the result is not ok, it
		/// queues RehacerDiscos to rewrite the warning text.
		/// </summary>
		private void Revisar() {
			long necesario = Inst.NecesarioPara(juego);
			long libre = Inst.Libre(juego);

			string raiz = "";
			try { raiz = Path.GetPathRoot(juego); } catch (Exception) {}

			lblNecesario.Text = "Espacio necesario para el juego: " + Inst.Gb(necesario) + "  (ocupa 4,3 GB y se descarga después)";
			// Integer percentage of free space over needed space, capped at 100; zero or negative
			// free space leaves the bar empty.
			barraEspacio.Valor = libre > 0 ? (int)Math.Min(100L, libre * 100 / necesario) : 0;

			bool discoOk = Inst.DiscoLocal(juego);
			bool ok = discoOk && (libre < 0 || libre >= necesario);

			if(!discoOk) { lblLibre.Text = "Esa carpeta no está en un disco del equipo."; lblLibre.ForeColor = Rojo; }
			else if(libre < 0) { lblLibre.Text = "No se pudo leer el espacio libre de " + raiz; lblLibre.ForeColor = Rojo; }
			else {
				// Names the drive without its trailing backslash, or uses the whole path when
				// there is no root.
				string nombre = string.IsNullOrEmpty(raiz) ? juego : raiz.TrimEnd(new char[] { '\\' });
				lblLibre.Text = "Libre en " + nombre + ": " + Inst.Gb(libre) + (ok ? "   ·   espacio suficiente" : "   ·   no hay espacio suficiente");
				lblLibre.ForeColor = ok ? Verde : Rojo;
			}

			panelInfo.Visible = ok;
			panelAviso.Visible = !ok;
			lblCliente.Text = juego;
			chkForzar.Visible = !ok;
			// Clearing the box once space is enough means a later shortage starts with the install
			// button disabled again.
			if(ok) chkForzar.Checked = false;
			btnSiguiente.Enabled = ok || chkForzar.Checked;
			if(!ok) RehacerDiscos(raiz, necesario);
		}

		/// <summary>
		/// Calls RellenarDiscos directly when the window has no handle yet; otherwise posts it with
		/// BeginInvoke so it runs after the current event finishes. Any exception along the way
		/// falls back to a direct call or is dropped.
		/// </summary>
		private void RehacerDiscos(string raiz, long nec) {
			try {
				if(IsDisposed || !IsHandleCreated) { RellenarDiscos(raiz, nec); return; }
				BeginInvoke(new Action(delegate {
					try { RellenarDiscos(raiz, nec); } catch (Exception) {}
				}));
			} catch (Exception) { try { RellenarDiscos(raiz, nec); } catch (Exception) {} }
		}

		/// <summary>
		/// Writes the shortage message into lblAviso, naming the drive root or, when there is none,
		/// the game path, and reading free space again at this moment.
		/// </summary>
		private void RellenarDiscos(string raizActual, long nec) {
			if(IsDisposed) return;
			try {
				lblAviso.Text = "No hay espacio suficiente en " + (raizActual.Length > 0 ? raizActual : juego) + "\nQuedan " + Inst.Gb(Inst.Libre(juego)) + " y para instalar NorroRio con el juego hacen falta " + Inst.Gb(nec) + ".";
			} catch (Exception) {}
		}

		/// <summary>
		/// Opens a folder picker for the game or launcher folder, starting at the current folder,
		/// else its parent, else the default folder. A chosen launcher folder also becomes the game
		/// folder unless juegoManual is set, and choosing the game folder sets juegoManual. The
		/// guard stops the TextChanged handlers from rereading the boxes, and Revisar runs once at
		/// the end. If Normalizar rejects the choice, a message shows its reason and the fields
		/// keep their previous values.
		/// </summary>
		private void Examinar(bool esJuego) {
			using(FolderBrowserDialog dlg = new FolderBrowserDialog()) {
				dlg.Description = esJuego ? "Elige la carpeta donde se instalará el juego" : "Elige la carpeta donde instalar NorroRio";
				dlg.ShowNewFolderButton = true;

				string inicio = esJuego ? juego : destino;
				string padre = "";
				try { padre = Path.GetDirectoryName(inicio); } catch (Exception) {}
				if(Directory.Exists(inicio)) dlg.SelectedPath = inicio;
				else if(!string.IsNullOrEmpty(padre) && Directory.Exists(padre)) dlg.SelectedPath = padre;
				else dlg.SelectedPath = Inst.CarpetaDefecto();

				if(dlg.ShowDialog(this) != DialogResult.OK) return;
				try {
					string elegida = Inst.Normalizar(dlg.SelectedPath);
					actualizandoCampos = true;
					if(esJuego) {
						juego = elegida; juegoManual = true; txtJuego.Text = elegida;
					} else {
						destino = elegida; txtRuta.Text = elegida;
						if(!juegoManual) { juego = elegida; txtJuego.Text = elegida; }
					}
					actualizandoCampos = false;
					Revisar();
				} catch (Exception e) {
					actualizandoCampos = false;
					MessageBox.Show(this, "Esa carpeta no se puede usar: " + e.Message, "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		// Instalar / desinstalar ------------------------------------------

		private void EmpezarInstalacion() {
			// Copies destino, juego and the force flag into locals before starting the thread, so
			// the worker never reads form fields. Inst.Instalar gets a progress callback that
			// reaches the UI through Progreso; on return Terminado runs, and on an exception the
			// error is logged and Falla shows it. Being a background thread, it does not keep the
			// process alive once the window closes.
			trabajando = true;
			btnAtras.Enabled = false; btnCancelar.Enabled = false; btnSiguiente.Enabled = false;
			barraProgreso.Valor = 0; lblPct.Text = "";
			string ruta = destino;
			string rutaJuego = juego;
			bool forzar = chkForzar.Checked;
			Inst.Anotar("--- instalacion: " + ruta + " | juego: " + rutaJuego + (forzar ? " (forzada)" : ""));
			new Thread(delegate() {
				try {
					Inst.Instalar(ruta, rutaJuego, Progreso, forzar);
					// Invoke fails once the window is gone, and that failure is swallowed.
					try { Invoke((Action)Terminado); } catch (Exception) {}
				} catch (Exception e) {
					Inst.Anotar("error: " + e.ToString());
					try { Invoke((Action)delegate() { Falla(e); }); } catch (Exception) {}
				}
			}) { IsBackground = true }.Start();
		}

		private void EmpezarDesinstalacion() {
			// Asks for confirmation first, naming the game only when its box is ticked; declining
			// leaves the options page as it is. The box values are read once here and passed to
			// Inst.Desinstalar on a background thread that ends in Terminado or Falla, as the
			// install does.
			if(MessageBox.Show(this, "Se quitará NorroRio" + (chkDesJuego.Checked ? " y el juego (4,4 GB)" : "") + ".\n\n¿Continuar?", "NorroRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			Ir(2);
			trabajando = true;
			btnAtras.Enabled = false; btnCancelar.Enabled = false; btnSiguiente.Enabled = false;
			barraProgreso.Valor = 0;
			string ruta = destino;
			bool conJuego = chkDesJuego.Checked;
			bool conDatos = chkDesDatos.Checked;
			new Thread(delegate() {
				try {
					Inst.Desinstalar(ruta, conJuego, conDatos, Progreso);
					try { Invoke((Action)Terminado); } catch (Exception) {}
				} catch (Exception e) {
					Inst.Anotar("error: " + e.ToString());
					try { Invoke((Action)delegate() { Falla(e); }); } catch (Exception) {}
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Called on the worker thread; Invoke blocks it until the bar, step text and percentage
		/// are updated, and errors from a closed window are ignored.
		/// </summary>
		private void Progreso(int pct, string texto) {
			try {
				Invoke((Action)delegate() {
					barraProgreso.Valor = pct;
					lblPaso.Text = texto;
					lblPct.Text = pct + " %";
				});
			} catch (Exception) {}
		}

		/// <summary>
		/// Runs on the UI thread after a successful run. It clears trabajando before Ir(3), since
		/// Ir would otherwise refuse to change page. For installs only, warnings collected in
		/// Inst.Avisos are joined into one line on the finish page.
		/// </summary>
		private void Terminado() {
			trabajando = false;
			btnAtras.Enabled = true;
			btnCancelar.Enabled = true;
			lblFinRuta.Text = desinstalando ? "" : destino;
			bool hayAvisos = !desinstalando && Inst.Avisos.Count > 0;
			lblAvisosFin.Text = hayAvisos ? "Aviso: " + string.Join(" ", Inst.Avisos.ToArray()) : "";
			lblAvisosFin.Visible = hayAvisos;
			Inst.Anotar("terminado: avisos=" + Inst.Avisos.Count);
			Ir(3);
		}

		/// <summary>
		/// Restores the buttons, shows the error message with the log location from Inst.LogRuta,
		/// and returns to page 0 so the user can retry or leave. trabajando is cleared first, for
		/// the same reason as in Terminado.
		/// </summary>
		private void Falla(Exception e) {
			trabajando = false;
			btnAtras.Enabled = true;
			btnCancelar.Enabled = true;
			btnSiguiente.Enabled = true;
			MessageBox.Show(this, "No se pudo completar:\n\n" + e.Message + "\n\nDetalles en:\n" + Inst.LogRuta, "NorroRio", MessageBoxButtons.OK, MessageBoxIcon.Error);
			Ir(0);
		}
	}
}
