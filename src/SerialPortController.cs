/*
 * Wraps a System.IO.Ports.SerialPort configured from a uart_ustawienie. InicjalizujPortIPolacz
 * creates the port and then opens it; wyslij, Reconnect and Rozlacz act on that instance
 * afterwards. Received text is read on the DataReceived event and handed to the receive delegate.
 * When detection is enabled before connecting, a 500 ms timer polls IsOpen and calls the
 * disconnect delegate once the port closes. Exceptions inside the try blocks are swallowed and
 * reported as false.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Windows;

namespace jalnera
{
    public class SerialPortController
    {
        public delegate void DelegatOdebranoDane(string text);

        public delegate void DelegatRozlaczenie();

        /// <summary>
        /// Only sets the flag. It takes effect at the next successful Polacz or Reconnect and does
        /// not stop a timer that is already running.
        /// </summary>
        public void WykrywajRozlaczenie(bool state)
        {
            timerRozlaczenieAktywny = state;
        }

        System.Timers.Timer timerRozlaczenie = new System.Timers.Timer();

        // Delegat powiązany z powiadomieniem o odebraniu danych

        DelegatOdebranoDane delegatOdebranoDane = null;
        DelegatRozlaczenie delegatRozlaczenie = null;

        // Instancja SerialPort

        SerialPort serialPort = null;

        // Oznaczenie końca linii wychodzącej
        // Przykład: \n\r , \r , \n

        string lineEnd = "\r";

        // Aktywacja wykrywania rozłączenia

        bool timerRozlaczenieAktywny = false;

        // Aktualna konifugacja portu

        uart_ustawienie ustawienieAktualne = new uart_ustawienie();

        public SerialPortController(DelegatOdebranoDane delegatOdbiorDanych)
        {
            // Przypisanie delegatu

            delegatOdebranoDane = delegatOdbiorDanych;

            InicjalizujTimerRozlaczenie();
          }


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the disconnect delegate
        /// runs off the UI thread. That delegate must be assigned through
        /// PrzypiszDelegataRozlaczenia when detection is on. The timer is disabled first so the
        /// delegate fires once per connection.
        /// </summary>
        void TimerRozlaczenieObsluga(Object source, ElapsedEventArgs e)
        {
            if (!serialPort.IsOpen)
            {
                timerRozlaczenie.Enabled = false;
                delegatRozlaczenie();
            }
        }

 

        private void InicjalizujTimerRozlaczenie()
        {


            timerRozlaczenie.Interval = 500;
            timerRozlaczenie.Elapsed += TimerRozlaczenieObsluga;


        }

        private void timerRozlaczenieKonfiguruj()
        {
            if(timerRozlaczenieAktywny)
            {
               timerRozlaczenie.Start();
            }
        }

        public void PrzypiszDelegataRozlaczenia(DelegatRozlaczenie rozlaczenie)
        {
            delegatRozlaczenie = rozlaczenie;
        }

        /// <summary>
        /// Inicjalizuj port
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private bool InicjalizujSerialPort(uart_ustawienie settings)
        {
            bool zwrot = false;

            try
            {
                // The settings are stored before the port is built, so they change even when
                // construction fails.
                ustawienieAktualne = settings;

                // Data bits are fixed at 8. A non-numeric baudrate makes int.Parse throw, which
                // yields false. The port is only created here, not opened.
                serialPort = new SerialPort(settings.nazwa_portu, int.Parse(settings.baudrate), settings.parzystosc,8,settings.bity_stopu);
                serialPort.ReadTimeout = 200;
                serialPort.WriteTimeout = 50;
                serialPort.DataReceived += SerialPortOdbior;
                zwrot = true;
            }
            catch
            {
            }
            return zwrot;
        }

        public void PrzypiszDelegataOdbioru(DelegatOdebranoDane del)
        {
            delegatOdebranoDane = del;
        }

        private void SerialPortOdbior(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived fires on a secondary thread, and ReadExisting returns whatever is
            // buffered, so the delegate may receive part of a line or several lines at once.
            string str = serialPort.ReadExisting();
            delegatOdebranoDane(str);
        }

        public bool Polacz()
        {
            bool zwrot = false;

            try
            {
                serialPort.Open();

                timerRozlaczenieKonfiguruj();

                zwrot = true;
            }
            catch
            {
            }

            return zwrot;
        }

        public bool Reconnect()
        {
            bool zwrot = false;

            // IsOpen is checked outside the try, so the port must already have been created
            // through InicjalizujPortIPolacz.
            if(serialPort.IsOpen)
            {
                return true;
            }

            try
            {
                serialPort.Open();
                timerRozlaczenieKonfiguruj();
                zwrot = true;
            }
            catch
            {
            }

            return zwrot;
        }

        public bool InicjalizujPortIPolacz(uart_ustawienie settings)
        {
            bool zwrot = false;

            if (InicjalizujSerialPort(settings))
            {
                if (Polacz())
                {
                    zwrot = true;
                }
            }
            return zwrot;
        }

        public bool wyslij(string text)
        {
            bool zwrot = false;

            try
            {
                if(serialPort.IsOpen)
                {
                    // WriteLine appends NewLine, "\n" by default, after the "\r" added here, so
                    // wyslij("AT") writes "AT\r\n".
                    serialPort.WriteLine(text + lineEnd);
                }
                
                // True is also returned when the port is closed and nothing is written. False
                // comes only when writing throws, for example after the 50 ms write timeout.
                zwrot = true;
            }
            catch
            {
                
            }
            return zwrot;
        }

        public void Rozlacz()
        {
            // The timer is stopped before closing so that closing does not trigger the disconnect
            // delegate.
            timerRozlaczenie.Enabled = false;

            try
            {
                serialPort.Close();
            }
            catch
            {

            }
        }
    }
}
