/*
 * Keeps an ordered list of distinct strings, newest at the end, with a browsing cursor over it.
 * Dodaj appends an entry or moves it to the end, and resets the cursor. WGore then walks toward
 * older entries and WDol toward newer ones, each wrapping around; both return an empty string when
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace jalnera
{
    public class History
    {
        private List<String> historia;
        /// <summary>
        /// Browsing position: -1 means no entry is selected, otherwise it is an index into
        /// historia.
        /// </summary>
        int aktualny_element;

        public History()
        {
            aktualny_element = -1;
            historia = new List<string>();
        }

        /// <summary>
        /// Removing an equal entry first keeps every string at most once, so re-adding one moves it
        /// to the end: [a,b,c] plus "a" gives [b,c,a]. Resetting the cursor makes the next WGore
        /// return the newest entry.
        /// </summary>
        public void Dodaj(string str)
        {
            //czy lista nie jest pusta
            if(historia.Count!=0)
            {   
                //tak
                if(historia.Contains(str))
                {
                    //zawiera
                    historia.Remove(str);
                }

                historia.Add(str);
            }
            else
            {
                //nie
                historia.Add(str);

            }
            aktualny_element = -1;
        }

        /// <summary>
        /// With three entries the cursor goes -1, 2, 1, 0, then wraps back to 2.
        /// </summary>
        public string WGore()
        {
            if(aktualny_element==-1)
            {
                if(historia.Count!=0)
                {
                    aktualny_element = historia.Count-1;
                    return historia[aktualny_element];
                }
            }
            else
            {
                if(aktualny_element==0)
                {
                    aktualny_element = historia.Count - 1;
                    return historia[aktualny_element];
                }
                else
                {
                    aktualny_element--;
                    return historia[aktualny_element];
                }
            }

            return "";
        }

        /// <summary>
        /// With three entries the cursor goes -1, 0, 1, 2, then wraps back to 0.
        /// </summary>
        public string WDol()
        {
            if (aktualny_element == -1)
            {
                if (historia.Count != 0)
                {
                    aktualny_element = 0;
                    return historia[aktualny_element];
                }
            }
            else
            {
                    if(aktualny_element==(historia.Count-1))
                    {
                        aktualny_element = 0;
                        return historia[aktualny_element];
                    }
                    else
                    {
                        aktualny_element++;
                        return historia[aktualny_element];
                    }
            }

            return "";
        }

        public string [] PobierzWartosci()
        {
            return historia.ToArray();
        }

        public string [] WyszukajWzorzec (string wzorzec)
        {
            List<string> str = new List<string>();

            foreach(var w in historia)
            {
                // Matching is an ordinal, case-sensitive substring test, and the results keep
                // history order.
                if(w.Contains(wzorzec))
                {
                    str.Add(w);
                }
            }

            return str.ToArray();
        }
    }
}
