using Android.OS;

namespace Spedice
{
    /// <summary>
    /// Binder that SluzbaKontrolaSpedice hands out in OnBind; it gives the bound activity the
    /// service instance itself.
    /// </summary>
    public class SluzbaKontrolaSpediceBinder : Binder
    {
        public SluzbaKontrolaSpediceBinder(SluzbaKontrolaSpedice service)
        {
            Service = service;
        }

        public SluzbaKontrolaSpedice Service { get; private set; }
    }
}
