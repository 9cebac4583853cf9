/*
 * Round-trips uart_ustawienie through do_tekstu and reads the text back by two paths, the string
 * constructor and z_tekstu on an empty instance, then checks that both paths restore every field.
 */
using System.IO.Ports;
using Xunit;

namespace jalnera.Tests
{
    public class UartUstawienieTests
    {
        [Fact]
        public void Tekst_JestOdczytywanyPoleZaPolem()
        {
            // Every field, including both enums and both flags, is set explicitly, so the asserts
            // can detect a field that is lost or read back into the wrong place.
            uart_ustawienie ustawienie = new uart_ustawienie
            {
                nazwa             = "Modem",
                nazwa_portu       = "COM7",
                baudrate          = "9600",
                zakonczenie_linii = Zakonczenie_linii.powrot_karetki_enter,
                echo              = true,
                odbior_linii      = true,
                parzystosc        = Parity.Even,
                bity_stopu        = StopBits.Two
            };
            string napis = ustawienie.do_tekstu();

            uart_ustawienie z_konstruktora = new uart_ustawienie(napis);
            uart_ustawienie z_tekstu       = new uart_ustawienie();
            z_tekstu.z_tekstu(napis);

            // Both objects go through the same asserts, so the two parsing paths must agree field
            // by field.
            foreach (uart_ustawienie odczytane in new[] { z_konstruktora, z_tekstu })
            {
                Assert.Equal("Modem", odczytane.nazwa);
                Assert.Equal("COM7", odczytane.nazwa_portu);
                Assert.Equal("9600", odczytane.baudrate);
                Assert.Equal(Zakonczenie_linii.powrot_karetki_enter, odczytane.zakonczenie_linii);
                Assert.True(odczytane.echo);
                Assert.True(odczytane.odbior_linii);
                Assert.Equal(Parity.Even, odczytane.parzystosc);
                Assert.Equal(StopBits.Two, odczytane.bity_stopu);
            }
        }
    }
}
