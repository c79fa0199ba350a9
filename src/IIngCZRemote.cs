namespace Cz.Ingenico.Ingpcl.Services
{
    /// <summary>
    /// Calls of the payment terminal (mPOS) service, implemented by IIngCZRemoteStub on the
    /// service side and by IIngCZRemoteStub.Proxy on the client side.
    /// </summary>
    public interface IIngCZRemote : Android.OS.IInterface
    {
        int Login(string packagename, string pass);
        int Status(string packagename);
        int Logout(string packagename);
        int SetPrinterSettings(string packagename, int charsPerRow, string endOfLine);
        int Pay(string packagename, string amount, string currency);
        int CallRLM(string packagename);
        int VerifySgn(string packagename, int id, bool verified);
        string PayState(string packagename, int id);
        string DuplicatePrint(string packagename, int id);
        int PayInvoice(string packagename, string amount, string currency, string varSymbol);
        string GetToken(string packagename);
        string GetSupportedCurrencies(string packagename);
        string DoClosure(string packagename);
        int StartTermInit(string packagename);
        int AddBridgeTeliumToAndroid(string packagename, int port);
    }
}
