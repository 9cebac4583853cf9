/*
 * Holds one serial port configuration and converts it to and from a '|' separated line. The field
 * order is name, port, baud rate, line ending, echo, line receive, parity, stop bits. The string
 * constructor and z_tekstu parse this layout and do_tekstu writes it, so its output can be read
 * back.
 */
using System.IO.Ports;

namespace jalnera
{
    public class uart_ustawienie
    {
        public uart_ustawienie(string napis)
        {
            // Fewer than eight fields throw IndexOutOfRangeException. Enum fields are parsed by
            // member name or number, and booleans accept "True" or "False" in any case.
            string[] skladniki = napis.Split('|');

            nazwa = skladniki[0];
            nazwa_portu = skladniki[1];
            baudrate = skladniki[2];

            zakonczenie_linii = (Zakonczenie_linii)System.Enum.Parse(typeof(Zakonczenie_linii), skladniki[3]);
            echo = System.Convert.ToBoolean(skladniki[4]);
            odbior_linii = System.Convert.ToBoolean(skladniki[5]);
            parzystosc = (Parity)System.Enum.Parse(typeof(Parity), skladniki[6]);
            bity_stopu = (StopBits)System.Enum.Parse(typeof(StopBits), skladniki[7]);

        }

        public uart_ustawienie()
        {

        }

        /// <summary>
        /// These are the defaults used by the parameterless constructor. baudrate stays text and is
        /// converted with int.Parse only when the port is created.
        /// </summary>
        public string nazwa { get; set; } = "empty";
        public string nazwa_portu { get; set; } = "COM999";
        public string baudrate { get; set; } = "115200";
        public bool echo { get; set; } = false;
        public bool odbior_linii { get; set; } = false;
        public Parity parzystosc { get; set; } = Parity.None;
        public StopBits bity_stopu { get; set; } = StopBits.One;

        public Zakonczenie_linii zakonczenie_linii { get; set; } = Zakonczenie_linii.brak_zakonczenia;

        public void z_tekstu(string napis)
        {
            // Fields are assigned in order, so a parse failure part way through leaves the earlier
            // fields already changed.
            string[] skladniki = napis.Split('|');

            nazwa = skladniki[0];
            nazwa_portu = skladniki[1];
            baudrate = skladniki[2];

            zakonczenie_linii = (Zakonczenie_linii)System.Enum.Parse(typeof(Zakonczenie_linii), skladniki[3]);
            echo = System.Convert.ToBoolean(skladniki[4]);
            odbior_linii = System.Convert.ToBoolean(skladniki[5]);
            parzystosc = (Parity)System.Enum.Parse(typeof(Parity), skladniki[6]);
            bity_stopu = (StopBits)System.Enum.Parse(typeof(StopBits), skladniki[7]);
        }

        /// <summary>
        /// Enums and booleans are written by name and every field is followed by '|', so the
        /// defaults give "empty|COM999|115200|brak_zakonczenia|False|False|None|One|". The trailing
        /// empty field is ignored when the line is parsed.
        /// </summary>
        public string do_tekstu()
        {
            string napis = "";

            napis += nazwa;
            napis += "|";
            napis += nazwa_portu;
            napis += "|";
            napis += baudrate;
            napis += "|";
            napis += zakonczenie_linii;
            napis += "|";
            napis += echo;
            napis += "|";
            napis += odbior_linii;
            napis += "|";
            napis += parzystosc;
            napis += "|";
            napis += bity_stopu;
            napis += "|";


            return napis;
        }

    }
}
