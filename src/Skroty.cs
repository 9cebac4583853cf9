/*
 * Maps the keys F1 to F9 to command strings and passes the stored command to a handler when one of
 * those keys is pressed. Keys outside that range are ignored, and keys with no command assigned
 * pass an empty string.
 */
using System;
using System.Windows.Input;

namespace jalnera
{
    class Skroty
    {
        public delegate void SkrotObsluga(string str);
        SkrotObsluga skrotObsluga = null;

        /// <summary>
        /// Parallel to komendySkrotow: the command at index i belongs to the key at index i, with
        /// F1 at 0.
        /// </summary>
        Key[] przyciskiSkrotow = { Key.F1, Key.F2, Key.F3, Key.F4, Key.F5, Key.F6, Key.F7, Key.F8, Key.F9};
        string[] komendySkrotow = new string[9];

        public Skroty()
        {
            for (int i = 0; i < komendySkrotow.Length; i++)
            {
                komendySkrotow[i] = "";
            }
        }

        public void PrzypiszFunkcjeObslugi(SkrotObsluga obsluga)
        {
            skrotObsluga = obsluga;
        }

        private int PozycjaPrzycisku(KeyEventArgs e)
        {
            return Array.IndexOf(przyciskiSkrotow, e.Key);
        }

        /// <summary>
        /// Exceptions from the handler are swallowed, including the one raised when it is called
        /// before PrzypiszFunkcjeObslugi has assigned it.
        /// </summary>
        private void WywolajObsluge (int pozycja)
        {
            if (pozycja < 0) { return; }

            try
            {
                skrotObsluga(komendySkrotow[pozycja]);
            }
            catch
            {
            }
        }

        public void ObslugaSkrotow(KeyEventArgs e)
        {
            try
            {
                WywolajObsluge(PozycjaPrzycisku(e));
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// The position must be 0 to 8; any other value throws IndexOutOfRangeException to the
        /// caller.
        /// </summary>
        public void DodajSkrot(int pozycja, string komenda)
        {
            komendySkrotow[pozycja] = komenda;
        }

        public void DodajSkrot(KeyEventArgs e,string komenda)
        {
            int pozycja = PozycjaPrzycisku(e);
            if (pozycja < 0) { return; }
                
            komendySkrotow[pozycja] = komenda;

        }



    }
}
