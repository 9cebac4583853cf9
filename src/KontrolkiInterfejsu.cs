/*
 * Builds WPF controls into one StackPanel from text descriptions whose fields are separated by
 * ';', and sends command strings through the delegate given to the constructor. Utworz clears the
 * panel, resets the list of textbox groups and dispatches each description by its first field. A
 * BUTTON sends the fixed command stored in its Tag. A TEXTBOX group sends a template whose '*'
 * placeholders are filled from its textboxes. DekodujTextbox relies on Utworz having created
 * lista_tb_buttonow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace jalnera
{
    /// <summary>
    /// One textbox group: its send button, its textboxes in on-screen order, and the template they
    /// fill.
    /// </summary>
    class tb_button
    {
        public Button button = new Button();
        public List<TextBox> textboxes = new List<TextBox>();
        public string text = "";

        public tb_button()
        {
           
        }

        public void UstawText(string str)
        {
            text = str;
        }

        public void UstawButton(Button button)
        {
            this.button = button;
        }

        public void DodajTextBox(TextBox tb)
        {
            textboxes.Add(tb);
        }
    }

    public class KontrolkiInterfejsu
    {
        public delegate void DelegatWyslij(string text);

        /// <summary>
        /// A group's index in this list is stored as text in its button's Tag; each Utworz call
        /// recreates the list.
        /// </summary>
        List<tb_button> lista_tb_buttonow;
        StackPanel panelKontrolek;
        DelegatWyslij delegatWyslij = null;

        public KontrolkiInterfejsu(StackPanel panel, DelegatWyslij wyslij)
        {
            panelKontrolek = panel;
            delegatWyslij = wyslij;
        }

        private void button_bez_parametrow_wyslij(object sender, RoutedEventArgs e)
        {
            string komenda = (sender as Button).Tag.ToString();
            delegatWyslij(komenda);
        }

        /// <summary>
        /// Expects the fields caption and command plus a fourth field, which must exist because it
        /// is read; fewer than four fields throw IndexOutOfRangeException. The button and a
        /// following Separator are added to the panel here, so callers must not insert the returned
        /// array again.
        /// </summary>
        public UIElement[] DekodujButton(string[] skladowe)
            {
            Button button = new Button
            {
                Content = skladowe[1],
                Tag = skladowe[2],
                Margin = new Thickness(2, 2, 2, 2)
            };
                // przypiszkomende

                button.Click += button_bez_parametrow_wyslij;

            panelKontrolek.Children.Add(button);

            if (skladowe[3] != "") 
            { 
            }

            panelKontrolek.Children.Add(new Separator());
            UIElement[] kontrolki = { button };

            return kontrolki;
        }

        private void WstawKontrolkiNaPanel(StackPanel panel, UIElement[] kontrolki)
        {

            foreach (UIElement kontrolka in kontrolki)
            {
                panel.Children.Add(kontrolka);
            }
        }

        /// <summary>
        /// The Tag holds the group index. Each textbox in turn replaces the first '*' still in the
        /// text, so the template "SET * *" with boxes "5" and "7" sends "SET 5 7". Any '*' left
        /// over stays in the text, and extra boxes change nothing.
        /// </summary>
        private void button_textbox_wyslij(object sender, RoutedEventArgs e)
        {
            int id = int.Parse((sender as Button).Tag.ToString());

            string text = lista_tb_buttonow[id].text;
            foreach (TextBox pole in lista_tb_buttonow[id].textboxes)
                text = new Regex(@"\*").Replace(text, m => pole.Text, 1);
            delegatWyslij(text);
        }


        /// <summary>
        /// Reads groups of three fields, "TEXTBOX;label;default", for as long as the field after a
        /// group is TEXTBOX. After the last group come one field that is not read, the button
        /// caption and the template. For example "TEXTBOX;Speed;10;TEXTBOX;Dir;L;X;Go;MOVE * *"
        /// gives boxes at ind 0 and 3, stops at ind 6, and uses caption "Go" and template "MOVE *
        /// *". A description that ends right after a group throws IndexOutOfRangeException.
        /// </summary>
        public UIElement[] DekodujTextbox(string[] skladowe)
        {
            int ind = 0;
            List<UIElement> elementy = new List<UIElement>();

            lista_tb_buttonow.Add(new tb_button());
            lista_tb_buttonow[lista_tb_buttonow.Count - 1].textboxes = new List<TextBox>();

            do
            {
                Label label = new Label
                {
                    Content = skladowe[ind+1],
                    Margin = new Thickness(1, 1, 1, 1),
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                elementy.Add(label);

                TextBox txb = new TextBox
                {
                    Text = skladowe[ind + 2],
                    Margin = new Thickness(1, 1, 1, 1)
                };

                lista_tb_buttonow[lista_tb_buttonow.Count - 1].textboxes.Add(txb);

                elementy.Add(txb);

                ind += 3;

            } while (skladowe[ind] == "TEXTBOX");

            lista_tb_buttonow[lista_tb_buttonow.Count-1].text = skladowe[ind + 2];

            // The Tag records this group's index in lista_tb_buttonow, which button_textbox_wyslij
            // reads back.
            lista_tb_buttonow[lista_tb_buttonow.Count - 1].button = new Button
            {
                Content = skladowe[ind + 1],
                Tag = (lista_tb_buttonow.Count-1).ToString(),
                Margin = new Thickness(1, 1, 1, 1)
            };

            lista_tb_buttonow[lista_tb_buttonow.Count - 1].button.Click += button_textbox_wyslij;

            elementy.Add(lista_tb_buttonow[lista_tb_buttonow.Count - 1].button);

            UIElement[] kontrolki = elementy.ToArray();
            return kontrolki;
        }



        /// <summary>
        /// Each call replaces all earlier controls and groups. Descriptions with an unknown first
        /// field are skipped. Malformed ones throw out of this method and leave the controls built
        /// so far on the panel. The method returns true whenever it completes.
        /// </summary>
        public bool Utworz(string[] kontrolkiOpisy)
        {
            lista_tb_buttonow = new List<tb_button>();
            panelKontrolek.Children.Clear();

            foreach (string kontrolka in kontrolkiOpisy)
            {
                
                string[] skladowe = kontrolka.Split(';');
                UIElement[] elementy;
                
                switch (skladowe[0])
                {
                    case "BUTTON":
                        elementy = DekodujButton(skladowe);
                        break;

                    case "TEXTBOX":
                        elementy = DekodujTextbox(skladowe);
                        // Only textbox groups are inserted here, because DekodujButton has already
                        // added its own button.
                        WstawKontrolkiNaPanel(panelKontrolek, elementy);
                        break;
                    
                }

            }

             return true;
        }
    }
}
