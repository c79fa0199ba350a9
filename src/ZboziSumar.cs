namespace Spedice
{
    /// <summary>
    /// Row of the goods sum per packaging (sum(Kusy) ... group by Baleni); no table of its own.
    /// </summary>
    class ZboziSumar
    {
        public int Kusy { get; set; }
        public string Baleni { get; set; }
    }
}
