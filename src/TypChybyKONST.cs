namespace Spedice
{
    /// <summary>
    /// Record types for Funkce.ErrorLogZapisZaznam: informace = 0 (ladící informace), tisk_vypis = 1 (chyba).
    /// </summary>
    enum TypChybyKONST
    {
        informace = 0,
        tisk_vypis = 1,
    }
}
