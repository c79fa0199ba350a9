/*
 * Carries two result strings, Vysledek1 and Vysledek2, which the constructor sets and which stay
 * writable afterwards; it has the same shape as OnFragmentZpravaEventArgs.
 */
using System;

namespace Spedice
{
    public class OnFragmenProgressbarEventArgs : EventArgs
    {
        private string vysledek1;
        private string vysledek2;

        public string Vysledek1
        {
            get { return vysledek1; }
            set { vysledek1 = value; }
        }
        public string Vysledek2
        {
            get { return vysledek2; }
            set { vysledek2 = value; }
        }
        public OnFragmenProgressbarEventArgs(string vysledek_1, string vysledek_2)
        {
            Vysledek1 = vysledek_1;
            Vysledek2 = vysledek_2;
        }
    }
}
