/*
 * Drives SerialPortController against a socat pseudo-terminal pair instead of real hardware.
 * ParaPty creates the pair in a fresh temp directory, and each test opens end B with a plain
 * SerialPort to act as the device. The tests cover sending a line with CRLF, passing received text
 * to the constructor callback, returning false for a missing port, and a deliberate disconnect and
 * reconnect that must not fire the disconnect delegate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

namespace jalnera.Tests
{
    // Para pty z socat w miejsce urzadzenia szeregowego: program laczy sie z A, test mowi przez B.
    class ParaPty : IDisposable
    {
        /// <summary>
        /// A unique directory per instance keeps the A and B links of tests running in parallel
        /// apart.
        /// </summary>
        public string katalog = Path.Combine(Path.GetTempPath(), "konsola-" + Guid.NewGuid().ToString("N"));
        public string A => Path.Combine(katalog, "A");
        public string B => Path.Combine(katalog, "B");
        Process socat;

        public ParaPty()
        {
            Directory.CreateDirectory(katalog);
            socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            Stopwatch zegar = Stopwatch.StartNew();
            // socat creates the links asynchronously, so the constructor polls every 20 ms and
            // fails the test if both do not exist within 10 seconds.
            while (!(File.Exists(A) && File.Exists(B)))
            {
                Assert.True(zegar.Elapsed < TimeSpan.FromSeconds(10), "socat nie utworzyl pary pty");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Killing socat closes both pty ends; the directory is deleted afterwards together
            // with the links.
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(katalog, true);
        }
    }

    public class SerialPortControllerTests
    {
        /// <summary>
        /// This is the upper bound for waiting on the asynchronous reply callback.
        /// </summary>
        static readonly TimeSpan limit = TimeSpan.FromSeconds(5);

        [Fact]
        public void Polaczenie_WysylaLinieZCRLFIOddajeOdebraneDane()
        {
            using ParaPty pty = new ParaPty();
            StringBuilder odebrane = new StringBuilder();
            ManualResetEventSlim jest_odpowiedz = new ManualResetEventSlim();
            SerialPortController kontroler = new SerialPortController(text =>
            {
                // The lock guards the builder because the failure message at the Wait assertion
                // reads it too. Text may arrive in several chunks, so the whole buffer is compared
                // to "OK\r\n" each time.
                lock (odebrane)
                {
                    odebrane.Append(text);
                    if (odebrane.ToString() == "OK\r\n") jest_odpowiedz.Set();
                }
            });
            using SerialPort urzadzenie = new SerialPort(pty.B, 115200) { ReadTimeout = 5000 };
            urzadzenie.Open();

            Assert.True(kontroler.InicjalizujPortIPolacz(new uart_ustawienie { nazwa_portu = pty.A }));

            Assert.True(kontroler.wyslij("AT"));
            byte[] bufor = new byte[4];
            // Read can return fewer bytes than requested, so the loop keeps reading until all four
            // bytes of "AT\r\n" have arrived.
            for (int n = 0; n < bufor.Length; )
                n += urzadzenie.Read(bufor, n, bufor.Length - n);
            Assert.Equal("AT\r\n", Encoding.ASCII.GetString(bufor));

            urzadzenie.Write("OK\r\n");
            Assert.True(jest_odpowiedz.Wait(limit), "odebrano: " + odebrane);

            kontroler.Rozlacz();
        }

        [Fact]
        public void NieistniejacyPort_DajeFalse()
        {
            SerialPortController kontroler = new SerialPortController(text => { });

            // The path is a fresh GUID name that does not exist, so opening must fail with false
            // instead of an exception.
            Assert.False(kontroler.InicjalizujPortIPolacz(new uart_ustawienie { nazwa_portu = Path.Combine(Path.GetTempPath(), "brak-" + Guid.NewGuid().ToString("N")) }));
        }

        [Fact]
        public void RozlaczIReconnect_BezZglaszaniaUtratyPolaczenia()
        {
            using ParaPty pty = new ParaPty();
            ManualResetEventSlim rozlaczono = new ManualResetEventSlim();
            SerialPortController kontroler = new SerialPortController(text => { });
            kontroler.PrzypiszDelegataRozlaczenia(() => rozlaczono.Set());
            // Disconnect detection is switched on, so the later check proves that Rozlacz alone
            // does not raise the delegate.
            kontroler.WykrywajRozlaczenie(true);
            using SerialPort urzadzenie = new SerialPort(pty.B, 115200) { ReadTimeout = 1500 };
            urzadzenie.Open();

            Assert.True(kontroler.InicjalizujPortIPolacz(new uart_ustawienie { nazwa_portu = pty.A }));
            kontroler.Rozlacz();

            kontroler.wyslij("AT");
            // After Rozlacz, wyslij sends nothing, so the 1500 ms read timeout expires.
            Assert.Throws<TimeoutException>(() => urzadzenie.ReadByte());
            Assert.False(rozlaczono.IsSet);

            // Reconnect reopens the port with the settings from the earlier InicjalizujPortIPolacz
            // call, and the next "AT" reaches the device.
            Assert.True(kontroler.Reconnect());
            kontroler.wyslij("AT");
            Assert.Equal('A', urzadzenie.ReadChar());
            kontroler.Rozlacz();
        }
    }
}
