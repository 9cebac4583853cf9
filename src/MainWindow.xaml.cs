/*
 * A WPF serial-port terminal window. It opens a COM port with settings taken from combo boxes or
 * from command-line pairs, and it shows received text and a red local echo in one shared
 * FlowDocument. Typed lines, history recalls, keyboard shortcuts and buttons loaded from a file
 * all send through ui_wyslij. Received text comes in through a callback and is passed to the UI
 * thread before WriteData appends it. Checkbox flags are read on every write. The grid pair
 * switches between the settings view and the terminal view. The constructor reads command-line
 * arguments last, so they can connect the port right away.
 */
namespace jalnera
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Management;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    public enum Zakonczenie_linii { brak_zakonczenia, powrot_karetki, powrot_karetki_enter };

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built with odbiorDanychZPortu as its receive callback. Every connect, reconnect, send
        /// and disconnect in this window goes through it.
        /// </summary>
        private SerialPortController       kontrolerPortuCOM;
        /// <summary>
        /// Indexed by the number stored in a button's Tag in the button_textbox*_wyslij handlers.
        /// </summary>
        private List<tb_button>            lista_tb_buttonow;

        private KontrolkiInterfejsu        kontrolkiInterfejsu;
        private Skroty                     skroty                         = new Skroty();
        private History                    historia                       = new History();

        /// <summary>
        /// mcFlowDoc and para hold all terminal output. mi_czysc_Click replaces both objects, and
        /// WriteData always appends to whichever pair is current.
        /// </summary>
        private FlowDocument               mcFlowDoc                      = new FlowDocument();
        private Paragraph                  para                           = new Paragraph();
        /// <summary>
        /// The combo-box handlers fill this settings object, and b_conn_Click connects with it. The
        /// next field is filled only from command-line pairs at startup.
        /// </summary>
        private uart_ustawienie            ustawienie_z_kontrolek         = new uart_ustawienie();
        private uart_ustawienie            ustawienie_z_komend            = new uart_ustawienie();

        public  bool                       autoscrollFlag                 = true;
        public  bool                       softEchoFlag                   = true;
        /// <summary>
        /// True while the settings grid is shown. wlaczOknoPisania and wlaczOknoUstawien keep it in
        /// step with grid visibility, and przelaczOknoUstawien reads it.
        /// </summary>
        public  bool                       okno_ustawien                  = true;
        public  bool                       czas_wyslania_uruchomiono      = false;

        public MainWindow()
        {
            InitializeComponent();
            // The controller must exist before the argument parsing at the end of the constructor,
            // which may connect immediately.
            kontrolerPortuCOM = new SerialPortController(odbiorDanychZPortu);
            kontrolerPortuCOM.PrzypiszDelegataRozlaczenia(ui_Rozlaczenie);
            kontrolerPortuCOM.WykrywajRozlaczenie(true);
            kontrolkiInterfejsu = new KontrolkiInterfejsu(sp_przyciski, ui_wyslij);
            // Shortcuts send through the same path as typed text, so they also get echo and
            // history.
            skroty.PrzypiszFunkcjeObslugi(ui_wyslij);
            odswiezListePortowCOM();
            bindowanie_ustawien();
            // Setting SelectedIndex fires the SelectionChanged handlers, which store default
            // parity, stop bits and baud rate in ustawienie_z_kontrolek. The items these indexes
            // pick come from the XAML lists.
            cb_parity.SelectedIndex    = 0;
            cb_stop_bits.SelectedIndex = 1;
            cb_baudrate.SelectedIndex  = 8;
            ukryjOknaGoraDol();
            pobierz_i_dekoduj_argumenty_uruchomienia_aplikacji();
        }

        /*________________________ UI ________________________________*/

        private void odbiorDanychZPortu(String text)
        {
            // Dispatcher.Invoke runs WriteData on the window's thread and blocks the caller until
            // it finishes. With timestamps on, each received piece gets the time at which this
            // callback ran as its prefix.
            if (czas_wyslania_uruchomiono)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateUiTextDelegate(WriteData), pobierz_czas_systemu() + text, Color.FromRgb(0, 0, 0));
            else
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateUiTextDelegate(WriteData), text, Color.FromRgb(0, 0, 0));
        }

        private void ui_Rozlaczenie()
        {
            MessageBox.Show("Nastapilo rozlaczenie z portem!");
        }

        private string pobierz_czas_systemu()
        {
            DateTime clock = DateTime.Now;
            // Produces text such as "[14:03:07.125] " with a trailing space. The regex in
            // generuj_roznice_czasow matches exactly this form, so changing the format breaks the
            // time-difference report.
            return clock.ToString("[HH:mm:ss.fff] ");
        }

        private void softwareEcho(string text)
        {
            if (softEchoFlag)
            {
                // The echo adds "\r\n" so each sent command ends its own line. Red keeps it apart
                // from received text, which is written in black.
                if(czas_wyslania_uruchomiono)
                    WriteData(pobierz_czas_systemu() + text + "\r\n", Color.FromRgb(200, 0, 0));
                else
                    WriteData(text + "\r\n", Color.FromRgb(200, 0, 0));
            }
        }

        private void ui_wyslij(string text)
        {
            // Echo and history happen only when the controller reports a successful send, so a
            // failed send leaves no trace in either.
            if (kontrolerPortuCOM.wyslij(text))
            {
                softwareEcho(text);
                historia.Dodaj(text);
            }
        }

        private void bindowanie_ustawien()
        {
        }

        private void ui_ustaw_nazwe_programu(string nazwa)
        {
            this.Title = nazwa;
        }

        private void wlaczOknoPisania()
        {
            okno_ustawien                           = false;
            grid_tekst.Visibility                   = Visibility.Visible;    // Umozliwienie widocznosci GRID
            grid_ustawienia.Visibility              = Visibility.Hidden;
        }

        private void wlaczOknoUstawien()
        {
            okno_ustawien                           = true;
            grid_tekst.Visibility                   = Visibility.Hidden;  // Umozliwienie widocznosci GRID okna ustawien
            grid_ustawienia.Visibility              = Visibility.Visible;
        }

        private void przelaczOknoUstawien()
        {
            if (okno_ustawien == true)
            {
                wlaczOknoPisania();
            }
            else
            {
                wlaczOknoUstawien();
            }
        }

        private void ukryjOknaGoraDol()
        {
            grid_gora.Visibility = Visibility.Hidden;
            grid_dol.Visibility  = Visibility.Hidden;
        }

        private void pokazOknaGoraDol()
        {
            grid_gora.Visibility = Visibility.Visible;
            grid_dol.Visibility = Visibility.Visible;
            cb_wpis.Focus();
        }

        /// <summary>
        /// Matches WriteData's signature so odbiorDanychZPortu can pass it to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateUiTextDelegate(string text, Color color);

        private void WriteData(string text, Color color)
        {
            // Every piece of text becomes a bold Run in the same paragraph, so output flows
            // continuously. Line breaks come only from newline characters inside the text.
            para.Inlines.Add(new Bold(new Run(text)) { Foreground = new SolidColorBrush(color) });
            mcFlowDoc.Blocks.Add(para);
            Commdata.Document = mcFlowDoc;
            // When the autoscroll checkbox is cleared, new text is added without moving the view.
            if(autoscrollFlag)
                Commdata.ScrollToEnd();
        }

        private void pobierz_i_dekoduj_argumenty_uruchomienia_aplikacji()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();

            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so pairs start at index 1, and a trailing unpaired
            // argument is skipped. Example: "-p COM3 -b 115200 -n Dev" gives p=COM3, b=115200,
            // n=Dev. Replace removes every dash, so "--p" also becomes "p". A repeated key makes
            // Dictionary.Add throw.
            for (int i = 1; i < args.Length - 1; i += 2)
            {
                string tmp = args[i].Replace("-", "");
                d.Add(tmp, args[i + 1]);
                System.Diagnostics.Debug.WriteLine(tmp);
                System.Diagnostics.Debug.WriteLine(args[i + 1]);
            }

            bool flaga_start = false;
            if (d.ContainsKey("p"))
            {
                ustawienie_z_komend.nazwa_portu = d["p"];
                flaga_start = true;
            }
            if (d.ContainsKey("b"))
            {
                ustawienie_z_komend.baudrate = d["b"];
                flaga_start = true;
            }
            if (d.ContainsKey("n"))
            {
                // With -n, the name text box is overwritten first, so this title and later titles
                // from ui_polacz use the given name.
                tb_nazwa_programu.Text = d["n"];
                ui_ustaw_nazwe_programu(tb_nazwa_programu.Text + " " + ustawienie_z_komend.nazwa_portu + " " + ustawienie_z_komend.baudrate);
            }
            else
            {
                ui_ustaw_nazwe_programu(tb_nazwa_programu.Text + " " + ustawienie_z_komend.nazwa_portu + " " + ustawienie_z_komend.baudrate);
            }

            // A connect is tried only if -p or -b was given. The other field keeps whatever value
            // uart_ustawienie starts with.
            if (flaga_start)
            {
                if(kontrolerPortuCOM.InicjalizujPortIPolacz(ustawienie_z_komend))
                {
                    wlaczOknoPisania();
                    pokazOknaGoraDol();
                }
            }
        }

        private void odswiezListePortowCOM()
        {
            cb_porty.Items.Clear();
            string[] ports = SerialPort.GetPortNames();
            // The sort is by string order, so COM10 comes before COM2.
            Array.Sort(ports);
            foreach (string port in ports)
            {
                cb_porty.Items.Add(port);
            }

            // Only a single port is selected automatically. Setting SelectedIndex fires
            // cb_porty_SelectionChanged, which stores the name in ustawienie_z_kontrolek.
            if (ports.Length == 1) 
                {
                    cb_porty.SelectedIndex = 0;
                    cb_porty.Text = ports[0];
                    b_conn.Focus();
                }
        }

        private void b_porty_odswiez_Click(object sender, RoutedEventArgs e)
        {
            odswiezListePortowCOM();
        }

        private void cb_porty_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedIndex becomes -1 when the item list is cleared during a refresh. This check
            // keeps SelectedItem from being read then.
            if ((sender as System.Windows.Controls.ComboBox).SelectedIndex != -1)
                ustawienie_z_kontrolek.nazwa_portu = (sender as System.Windows.Controls.ComboBox).SelectedItem.ToString();
        }

        private void cb_baudrate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The baud-rate items are TextBlocks, and the rate is stored as their text, not as a
            // number.
            ustawienie_z_kontrolek.baudrate = ((sender as System.Windows.Controls.ComboBox).SelectedItem as System.Windows.Controls.TextBlock).Text;
        }

        private void cb_parity_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Parity p;
            // The TryParse result is ignored. If the text doesn't parse, p stays default(Parity),
            // which is Parity.None.
            Enum.TryParse(((sender as System.Windows.Controls.ComboBox).SelectedItem as System.Windows.Controls.TextBlock).Text, out p);
            ustawienie_z_kontrolek.parzystosc = p;
        }

        private void cb_stop_bits_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string          tekst        = ((sender as System.Windows.Controls.ComboBox).SelectedItem as System.Windows.Controls.TextBlock).Text;
            StopBits        b;
            // Same pattern as parity. Text that doesn't parse leaves default(StopBits), which is
            // StopBits.None.
            Enum.TryParse(tekst, out b);
            ustawienie_z_kontrolek.bity_stopu = b;
        }

        private void ui_polacz(uart_ustawienie settings)
        {
            if (kontrolerPortuCOM.InicjalizujPortIPolacz(settings))
            {
                wlaczOknoPisania();
                pokazOknaGoraDol();
                // The title changes only after a successful connect, so a failed attempt leaves
                // the settings view and the old title in place.
                ui_ustaw_nazwe_programu(tb_nazwa_programu.Text + " " + settings.nazwa_portu + " " + settings.baudrate);
            }
        }

        private void b_conn_Click(object sender, RoutedEventArgs e)
        {
            ui_polacz(ustawienie_z_kontrolek);
        }

        private void b_settings_Click(object sender, RoutedEventArgs e)
        {
            wlaczOknoUstawien();
            ukryjOknaGoraDol();
        }

        private void b_wyslij_Click(object sender, RoutedEventArgs e)
        {
            ui_wyslij(cb_wpis.Text);
        }

        private void cb_autoscroll_Click(object sender, RoutedEventArgs e)
        {
            autoscrollFlag = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
        }

        private void cb_softecho_Click(object sender, RoutedEventArgs e)
        {
            softEchoFlag = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
        }

        private void cb_messageTime_Click(object sender, RoutedEventArgs e)
        {
            czas_wyslania_uruchomiono = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
        }

        private void b_porty_nazwy_Click(object sender, RoutedEventArgs e)
        {
            string text = "";
            try
            {
                List<string> port_names = new List<string>();
                // Queries WMI for every Plug and Play device and keeps captions containing "(COM",
                // for example "USB Serial Device (COM3)". Any exception, including a WMI failure,
                // is shown in a message box.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");

                foreach (ManagementObject ManObj in searcher.Get())
                {
                    if (ManObj["Caption"].ToString().Contains("(COM"))
                    {
                        port_names.Add(ManObj["Caption"].ToString());
                    }
                }
                foreach (String nazwa in port_names)
                    text += nazwa + System.Environment.NewLine;
                MessageBox.Show(text, "Porty COM znalezione w systemie wraz z opisem");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        public void ustaw_kursor_na_koniec()
        {
            // Puts the caret after the recalled history text so typing continues at its end.
            cb_wpis.Select(cb_wpis.Text.Length, 0);
        }
        private void tb_wpis_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    // Enter sends the box's text and then empties it, whether or not the send
                    // succeeded.
                    ui_wyslij((sender as System.Windows.Controls.TextBox).Text);
                    (sender as System.Windows.Controls.TextBox).Text = "";
                    break;

                case System.Windows.Input.Key.Up:
                    // Up and Down step through the sent commands that History has recorded.
                    cb_wpis.Text = historia.WGore();
                    ustaw_kursor_na_koniec();
                    break;

                case System.Windows.Input.Key.Down:
                    cb_wpis.Text = historia.WDol();
                    ustaw_kursor_na_koniec();
                    break;
            }
        }
        private void b_rozlacz1_Click(object sender, RoutedEventArgs e)
        {
            kontrolerPortuCOM.Rozlacz();
        }
        private void ui_mb_ProblemZPolaczeniem()
        {
            MessageBox.Show("Wystapil problem z polaczeniem");
        }
        private void b_reconn_Click(object sender, RoutedEventArgs e)
        {
            // Only the failure path does anything; a successful reconnect shows nothing.
            if (kontrolerPortuCOM.Reconnect())
            {

            }
            else 
                ui_mb_ProblemZPolaczeniem();
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void mi_czysc_Click(object sender, RoutedEventArgs e)
        {
            // Both objects are replaced together so that WriteData doesn't append to the old
            // paragraph.
            mcFlowDoc = new FlowDocument();
            para      = new Paragraph();
            Commdata.Document = mcFlowDoc;
        }

        private void generuj_roznice_czasow()
        {
            string          text         = new TextRange(Commdata.Document.ContentStart, Commdata.Document.ContentEnd).Text;
            // Because the pattern has a capturing group, Split keeps each time in the result,
            // giving text, time, text, time and so on. Example: "[10:00:00.000] a[10:00:00.250] b"
            // gives ["", "10:00:00.000", "a", "10:00:00.250", "b"].
            string[]        czesci       = Regex.Split(text, @"\[(\d\d:\d\d:\d\d\.\d\d\d)\] ");   // tekst, czas, tekst, czas, tekst...
            string          roznice      = "";
            // Starting at i = 3 compares each stamp with the one before it. In the example above
            // it gives "250 ms  b". Each captured time is always followed by one more element, so
            // i + 1 stays in range. Echoed and received lines are mixed in time order.
            for (int i = 3; i < czesci.Length; i += 2)
                roznice += (DateTime.ParseExact(czesci[i], "HH:mm:ss.fff", null) - DateTime.ParseExact(czesci[i - 2], "HH:mm:ss.fff", null)).TotalMilliseconds + " ms  " + czesci[i + 1].Trim() + System.Environment.NewLine;
            MessageBox.Show(roznice);
        }

        private void mi_generuj_roznice_czasow_Click(object sender, RoutedEventArgs e)
        {
            generuj_roznice_czasow();
        }

        private void button_textbox_wyslij(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds its index in lista_tb_buttonow as text.
            int index = int.Parse((sender as System.Windows.Controls.Button).Tag.ToString());
            string tmp = lista_tb_buttonow[index].text;

            // Unlike the two- and three-box variants, this replaces every "*" with the first box's
            // text. Example: "SET *,*" with "5" gives "SET 5,5".
            tmp = tmp.Replace("*", lista_tb_buttonow[index].textboxes[0].Text);

            ui_wyslij(tmp);
        }

        private void button_textbox2_wyslij(object sender, RoutedEventArgs e)
        {
            int index = int.Parse((sender as System.Windows.Controls.Button).Tag.ToString());
            string tmp = lista_tb_buttonow[index].text;

            // "*xxxx*xxxxx\n"
            tmp = ReplaceFirst(tmp, "*", lista_tb_buttonow[index].textboxes[0].Text);
            tmp = ReplaceFirst(tmp, "*", lista_tb_buttonow[index].textboxes[1].Text);

            ui_wyslij(tmp);
        }
        private void button_textbox3_wyslij(object sender, RoutedEventArgs e)
        {
            int index = int.Parse((sender as System.Windows.Controls.Button).Tag.ToString());
            string tmp = lista_tb_buttonow[index].text;

            tmp = ReplaceFirst(tmp, "*", lista_tb_buttonow[index].textboxes[0].Text);
            tmp = ReplaceFirst(tmp, "*", lista_tb_buttonow[index].textboxes[1].Text);
            tmp = ReplaceFirst(tmp, "*", lista_tb_buttonow[index].textboxes[2].Text);

            ui_wyslij(tmp);
        }
        private void button_bez_parametrow_wyslij(object sender, RoutedEventArgs e)
        {
            // For parameterless buttons, the Tag itself is the text that gets sent.
            string tmp = (sender as System.Windows.Controls.Button).Tag.ToString();
            ui_wyslij(tmp);
        }
        
        public string ReplaceFirst(string text, string search, string replace)
        {
            // Example: ReplaceFirst("A*B*", "*", "1") returns "A1B*". If the search string isn't
            // found, the text is returned unchanged.
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        private string[] ui_odczytaj_plik_kontrolek_i_podziel_na_linie()
        {
            List<string> lista_linii = new List<string>();
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Buttons files (*.btns)|*.btns";

                bool? result = dialog.ShowDialog();

                if (result == true)
                {
                    // Open document 
                    string filename = dialog.FileName;
                    // Each line of the chosen .btns file becomes one array element for
                    // KontrolkiInterfejsu.Utworz.
                    using (System.IO.StreamReader file = new System.IO.StreamReader(filename))
                    {
                        // read a line of text
                        string line = "";
                        while ((line = file.ReadLine()) != null)
                        {
                            Console.WriteLine(line);
                            lista_linii.Add(line);
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // An IOException yields an empty array, and so does cancelling the dialog.
                lista_linii = new List<string>();
            }

            return lista_linii.ToArray();
        }

        private void b_wczytaj_przyciski_Click(object sender, RoutedEventArgs e)
        {
            kontrolkiInterfejsu.Utworz(ui_odczytaj_plik_kontrolek_i_podziel_na_linie());
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F12 jumps to the input box. Ctrl plus a key stores the current input text as a
            // shortcut. Any other key goes to the shortcut handler, which was given ui_wyslij in
            // the constructor.
            if(e.Key == System.Windows.Input.Key.F12)
            {
                cb_wpis.Focus();
            }
            else if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control))
            {
                skroty.DodajSkrot(e, cb_wpis.Text);
            }
            else
            {
                skroty.ObslugaSkrotow(e);
            }
        }

        private void cb_wpis_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
    }
}
