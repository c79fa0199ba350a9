/*
 * Two broadcast receivers turn the result code of a sent SMS, and of its delivery report, into
 * toast messages. Any exception they hit goes to Spedice.Funkce. The second namespace holds a
 * Binder bridge for the IIngCZRemote interface: an abstract stub that a service subclasses, and a
 * nested Proxy that a caller gets for a remote binder. A proxy call writes the interface token and
 * its arguments into a Parcel and sends them under a numbered transaction code. The stub's
 * OnTransact then checks the token, reads the arguments back in the same order, calls the abstract
 * method and writes the result. Both sides share the descriptor string and the transaction
 * constants, so argument order, types and codes must match between them.
 */
using System;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Telephony;
using Android.Widget;

namespace Spedice
{
    /// <summary>
    /// The receiver reads only ResultCode and ignores the intent's extras, so any intent it
    /// receives is judged by its result code alone.
    /// </summary>
    [BroadcastReceiver]
    public class SMSSentReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Picks a message from the receiver's ResultCode and shows it as a long toast. The context
        /// argument is not used; the application context is used instead.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // ResultCode is an enum in this binding, so it is cast to int to compare it with
                // both the literal and the SmsResultError values.
                switch ((int)ResultCode)
                {
                        // -1 is the value of Result.Ok (Activity.RESULT_OK), which reports a
                        // successful send. The cases below are the SmsManager error codes, e.g.
                        // GenericFailure is 1, RadioOff is 2, NullPdu is 3 and NoService is 4.
                        case -1:
                        Toast.MakeText(global::Android.App.Application.Context, "SMS byla zaslána...", ToastLength.Long).Show();
                        break;
                    case ((int)SmsResultError.GenericFailure):
                        Toast.MakeText(global::Android.App.Application.Context, "Obecná chyba...", ToastLength.Long).Show();
                        break;
                    case ((int)SmsResultError.NoService):
                        Toast.MakeText(global::Android.App.Application.Context, "Služba není dosgtupná...", ToastLength.Long).Show();
                        break;
                    case ((int)SmsResultError.NullPdu):
                        Toast.MakeText(global::Android.App.Application.Context, "Null PDU", ToastLength.Long).Show();
                        break;
                    case ((int)SmsResultError.RadioOff):
                        Toast.MakeText(global::Android.App.Application.Context, "Radio Off", ToastLength.Long).Show();
                        break;
                    // Any other code, e.g. 0 (Canceled), lands here. ResultCode is appended
                    // through ToString, which gives the enum name for a defined value and the bare
                    // number otherwise.
                    default:
                        Toast.MakeText(global::Android.App.Application.Context, "Neznámý výsledek: " + ResultCode, ToastLength.Long).Show();
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure while showing the toast is caught here instead of escaping OnReceive.
                // The same text is passed both to the toast helper and to the error log, with 1 as
                // the log call's first argument.
                Spedice.Funkce.ShowToast("Chyba SMSSentReceiver OnReceive!" + System.Environment.NewLine + e.Message, false);
                Spedice.Funkce.ErrorLogZapisZaznam(1, "Chyba SMSSentReceiver OnReceive!" + System.Environment.NewLine + e.Message);
            }
        }
    }

    /// <summary>
    /// Same pattern as SMSSentReceiver, applied to the delivery report; here success is matched
    /// through Result.Ok rather than a literal.
    /// </summary>
    [BroadcastReceiver]
    public class SMSDeliveredReceiver : BroadcastReceiver
    {

        /// <summary>
        /// Only two outcomes are named: Ok (-1) as delivered and Canceled (0) as not delivered;
        /// every other code falls to the default message.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The cast to int lets the enum members and the default case compare on the raw
                // value set by the sender of the broadcast.
                switch ((int)ResultCode)
                {
                    case ((int)Result.Ok):
                        Toast.MakeText(global::Android.App.Application.Context, "SMS doručena...", ToastLength.Long).Show();
                        break;
                    case ((int)Result.Canceled):
                        Toast.MakeText(global::Android.App.Application.Context, "SMS nebyla doručena!", ToastLength.Long).Show();
                        break;
                    default:
                        // Codes other than -1 and 0 are shown with the ResultCode text appended,
                        // as in the sent receiver.
                        Toast.MakeText(global::Android.App.Application.Context, "Neznámý výsledek: " + ResultCode, ToastLength.Long).Show();
                        break;
                }
            }
            catch (Exception e)
            {
                // Same error handling as the sent receiver, with this class's name in the message,
                // so log entries can tell the two receivers apart.
                Spedice.Funkce.ShowToast("Chyba SMSDeliveredReceiver OnReceive!" + System.Environment.NewLine + e.Message, false);
                Spedice.Funkce.ErrorLogZapisZaznam(1, "Chyba SMSDeliveredReceiver OnReceive!" + System.Environment.NewLine + e.Message);
            }
        }

    }
}

namespace Cz.Ingenico.Ingpcl.Services
{
    /// <summary>
    /// Service side of IIngCZRemote. A subclass supplies the abstract methods, and OnTransact maps
    /// each incoming transaction onto one of them. The nested Proxy is the caller side.
    /// </summary>
    public abstract class IIngCZRemoteStub : Binder, Android.OS.IInterface, IIngCZRemote
    {
        /// <summary>
        /// Interface token written first in every request and checked by EnforceInterface. It must
        /// equal the name used by the process at the other end of the binder, or every call is
        /// rejected.
        /// </summary>
        private const string descriptor = "cz.ingenico.ingpcl.services.IIngCZRemote";

        public IIngCZRemoteStub()
        {
            // AttachInterface stores this object under the descriptor, so QueryLocalInterface on
            // this binder returns it and AsInterface can skip the proxy for callers in the same
            // process.
            AttachInterface(this, descriptor);
        }

        /// <summary>
        /// Cast an IBinder object into an Cz.Ingenico.Ingpcl.Services.IIngCZRemote interface,
        /// generating a proxy if needed.
        /// </summary>
        public static IIngCZRemote AsInterface(IBinder obj)
        {
            // A null binder yields null rather than a proxy, so callers must check the result
            // before use.
            if (obj == null)
            {
                return null;
            }
            // QueryLocalInterface returns the attached object only when the binder belongs to this
            // process; for a remote binder it returns null.
            Android.OS.IInterface iin = obj.QueryLocalInterface(descriptor);
            if (((iin != null) && (iin is IIngCZRemote)))
            {
                return ((IIngCZRemote)iin);
            }
            // Otherwise a new Proxy is created on each call, and every method goes through
            // Transact on the given binder.
            return new Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.Proxy(obj);
        }

        /// <summary>
        /// The stub is itself the binder that gets handed out.
        /// </summary>
        public IBinder AsBinder()
        {
            return this;
        }

        /// <summary>
        /// Returning true tells Binder the code was handled and the reply is filled. Each case
        /// reads arguments in exactly the order the matching Proxy method wrote them, then writes
        /// WriteNoException followed by the result, which is what the proxy reads back.
        /// </summary>
        protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            switch (code)
            {
                // InterfaceTransaction is the platform's request for the interface name; replying
                // with the descriptor lets a caller check what it is bound to.
                case Android.OS.Binder.InterfaceTransaction:
                    {
                        reply.WriteString(descriptor);
                        return true;
                    }
                case TransactionLogin:
                    {
                        // EnforceInterface reads the token the proxy wrote first and throws if it
                        // differs from this descriptor. A parcel meant for another interface is
                        // therefore rejected before any argument is read.
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _arg1;
                        _arg1 = data.ReadString();
                        // Exceptions thrown by the abstract methods are not caught inside this
                        // switch.
                        int _result = this.Login(_arg0, _arg1);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionStatus:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _result = this.Status(_arg0);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionLogout:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _result = this.Logout(_arg0);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionSetPrinterSettings:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _arg1;
                        // charsPerRow travels as a raw int between two strings. Swapping the order
                        // here or in the proxy would misread every field after it.
                        _arg1 = data.ReadInt();
                        string _arg2;
                        _arg2 = data.ReadString();
                        int _result = this.SetPrinterSettings(_arg0, _arg1, _arg2);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionPay:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _arg1;
                        _arg1 = data.ReadString();
                        string _arg2;
                        _arg2 = data.ReadString();
                        int _result = this.Pay(_arg0, _arg1, _arg2);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionCallRLM:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _result = this.CallRLM(_arg0);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionVerifySgn:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _arg1;
                        _arg1 = data.ReadInt();
                        bool _arg2;
                        // The bool travels as an int: any non-zero value reads as true, and the
                        // proxy writes 1 or 0.
                        _arg2 = (0 != data.ReadInt());
                        int _result = this.VerifySgn(_arg0, _arg1, _arg2);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionPayState:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _arg1;
                        _arg1 = data.ReadInt();
                        // PayState, DuplicatePrint, GetToken, GetSupportedCurrencies and DoClosure
                        // answer with a string rather than an int, so their replies use
                        // WriteString and the proxy uses ReadString.
                        string _result = this.PayState(_arg0, _arg1);
                        reply.WriteNoException();
                        reply.WriteString(_result);
                        return true;
                    }
                case TransactionDuplicatePrint:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _arg1;
                        _arg1 = data.ReadInt();
                        string _result = this.DuplicatePrint(_arg0, _arg1);
                        reply.WriteNoException();
                        reply.WriteString(_result);
                        return true;
                    }
                case TransactionPayInvoice:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _arg1;
                        _arg1 = data.ReadString();
                        string _arg2;
                        _arg2 = data.ReadString();
                        string _arg3;
                        _arg3 = data.ReadString();
                        // Four strings are read. The fourth, varSymbol, is the only field Pay does
                        // not have.
                        int _result = this.PayInvoice(_arg0, _arg1, _arg2, _arg3);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionGetToken:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _result = this.GetToken(_arg0);
                        reply.WriteNoException();
                        reply.WriteString(_result);
                        return true;
                    }
                case TransactionGetSupportedCurrencies:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _result = this.GetSupportedCurrencies(_arg0);
                        reply.WriteNoException();
                        reply.WriteString(_result);
                        return true;
                    }
                case TransactionDoClosure:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        string _result = this.DoClosure(_arg0);
                        reply.WriteNoException();
                        reply.WriteString(_result);
                        return true;
                    }
                case TransactionStartTermInit:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _result = this.StartTermInit(_arg0);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }
                case TransactionAddBridgeTeliumToAndroid:
                    {
                        data.EnforceInterface(descriptor);
                        string _arg0;
                        _arg0 = data.ReadString();
                        int _arg1;
                        _arg1 = data.ReadInt();
                        // The port is read as an int after the package name, matching the proxy's
                        // write order.
                        int _result = this.AddBridgeTeliumToAndroid(_arg0, _arg1);
                        reply.WriteNoException();
                        reply.WriteInt(_result);
                        return true;
                    }

            }
            // Codes not listed above go to Binder's own handling, which knows nothing about this
            // interface's methods.
            return base.OnTransact(code, data, reply, flags);
        }

        /// <summary>
        /// Caller-side implementation. It holds a remote binder and turns each interface method
        /// into a blocking Transact with the matching transaction code.
        /// </summary>
        public class Proxy : Java.Lang.Object, IIngCZRemote
        {
            /// <summary>
            /// The binder passed in by AsInterface. It is set once in the constructor, and every
            /// call goes through it.
            /// </summary>
            private IBinder remote;
            public Proxy(IBinder remote)
            {
                this.remote = remote;
            }

            public IBinder AsBinder()
            {
                // Returns the wrapped remote binder, not the proxy, so the same binder can be
                // handed on.
                return remote;
            }

            /// <summary>
            /// Gives the same descriptor the proxy writes as the interface token, so the two cannot
            /// disagree.
            /// </summary>
            public string GetInterfaceDescriptor()
            {
                return descriptor;
            }

            public int Login(string packagename, string pass)
            {
                // Every proxy method obtains two pooled parcels, one for the request and one for
                // the reply. It writes the token and then the arguments, sends the transaction,
                // checks for a remote exception and reads the result.
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteString(pass);
                    // Flags 0 makes this a two-way call, so Transact waits until the other side
                    // has filled _reply.
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionLogin, _data, _reply, 0);
                    // ReadException must come before ReadInt because the stub writes the
                    // no-exception marker ahead of the result. It also rethrows an exception the
                    // remote side wrote into the reply.
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    // Both parcels are recycled in finally, even when Transact or ReadException
                    // throws, so they go back to the pool on every path.
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Sends just the package name and reads one int back under TransactionStatus.
            /// </summary>
            public int Status(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionStatus, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Same shape as Status, but under TransactionLogout, so the two differ only in the
            /// code sent.
            /// </summary>
            public int Logout(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionLogout, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Writes string, int, string in the order the stub reads them for
            /// TransactionSetPrinterSettings.
            /// </summary>
            public int SetPrinterSettings(string packagename, int charsPerRow, string endOfLine)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteInt(charsPerRow);
                    _data.WriteString(endOfLine);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionSetPrinterSettings, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Amount and currency are sent as strings, not numbers, so their formatting is
            /// whatever the caller passes in.
            /// </summary>
            public int Pay(string packagename, string amount, string currency)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteString(amount);
                    _data.WriteString(currency);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionPay, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Package name only; the int reply is returned unchanged.
            /// </summary>
            public int CallRLM(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionCallRLM, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// The transaction id and the verification flag follow the package name; the flag is
            /// sent as an int.
            /// </summary>
            public int VerifySgn(string packagename, int id, bool verified)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteInt(id);
                    // true becomes 1 and false becomes 0, which the stub turns back with a
                    // non-zero test.
                    _data.WriteInt(((verified != false) ? (1) : (0)));
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionVerifySgn, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Reads a string reply. _result stays null only if no value is read, because an
            /// exception from Transact or ReadException propagates past the return.
            /// </summary>
            public string PayState(string packagename, int id)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result = null;
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteInt(id);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionPayState, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Same layout as PayState (string then int) but under the DuplicatePrint code, so
            /// swapping the two codes would silently call the other method.
            /// </summary>
            public string DuplicatePrint(string packagename, int id)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result = null;
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteInt(id);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionDuplicatePrint, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Like Pay with varSymbol written as a fourth string; the stub reads exactly four
            /// strings for this code.
            /// </summary>
            public int PayInvoice(string packagename, string amount, string currency, string varSymbol)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteString(amount);
                    _data.WriteString(currency);
                    _data.WriteString(varSymbol);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionPayInvoice, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Package name in, string out, under TransactionGetToken.
            /// </summary>
            public string GetToken(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result = null;
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionGetToken, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Package name in, string out. Any structure inside the returned text is left to the
            /// caller to parse.
            /// </summary>
            public string GetSupportedCurrencies(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result = null;
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionGetSupportedCurrencies, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Package name in, string out. Unlike CallRLM, which also takes only the package name,
            /// this one returns text instead of an int.
            /// </summary>
            public string DoClosure(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result = null;
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionDoClosure, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// Package name in, int out, under TransactionStartTermInit.
            /// </summary>
            public int StartTermInit(string packagename)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionStartTermInit, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

            /// <summary>
            /// The port is written as an int after the package name, the last of the fifteen
            /// methods.
            /// </summary>
            public int AddBridgeTeliumToAndroid(string packagename, int port)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                int _result = default(int);
                try
                {
                    _data.WriteInterfaceToken(descriptor);
                    _data.WriteString(packagename);
                    _data.WriteInt(port);
                    remote.Transact(Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.TransactionAddBridgeTeliumToAndroid, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadInt();
                }
                finally
                {
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }
        }

        /// <summary>
        /// Codes start at FirstCallTransaction (1) and rise by one per method, e.g. Pay is 1 + 4 =
        /// 5. The service on the other end must number its methods in this same order.
        /// </summary>
        internal const int TransactionLogin = (Android.OS.Binder.FirstCallTransaction + 0);

        internal const int TransactionStatus = (Android.OS.Binder.FirstCallTransaction + 1);

        internal const int TransactionLogout = (Android.OS.Binder.FirstCallTransaction + 2);

        internal const int TransactionSetPrinterSettings = (Android.OS.Binder.FirstCallTransaction + 3);

        internal const int TransactionPay = (Android.OS.Binder.FirstCallTransaction + 4);

        internal const int TransactionCallRLM = (Android.OS.Binder.FirstCallTransaction + 5);

        internal const int TransactionVerifySgn = (Android.OS.Binder.FirstCallTransaction + 6);

        internal const int TransactionPayState = (Android.OS.Binder.FirstCallTransaction + 7);

        internal const int TransactionDuplicatePrint = (Android.OS.Binder.FirstCallTransaction + 8);

        internal const int TransactionPayInvoice = (Android.OS.Binder.FirstCallTransaction + 9);

        internal const int TransactionGetToken = (Android.OS.Binder.FirstCallTransaction + 10);

        internal const int TransactionGetSupportedCurrencies = (Android.OS.Binder.FirstCallTransaction + 11);

        internal const int TransactionDoClosure = (Android.OS.Binder.FirstCallTransaction + 12);

        internal const int TransactionStartTermInit = (Android.OS.Binder.FirstCallTransaction + 13);

        /// <summary>
        /// The highest code, FirstCallTransaction + 14 = 15. A new method needs the next number, a
        /// new case in OnTransact and a new proxy method.
        /// </summary>
        internal const int TransactionAddBridgeTeliumToAndroid = (Android.OS.Binder.FirstCallTransaction + 14);

        /// <summary>
        /// Called by OnTransact with the package name and pass in the order the proxy writes them.
        /// The int it returns is written back to the caller as is.
        /// </summary>
        public abstract int Login(string packagename, string pass);

        /// <summary>
        /// Function get telium terminal status.
        /// </summary>
        public abstract int Status(string packagename);

        /// <summary>
        /// Function terminate operation whitch is currently running on telium terminal.
        /// </summary>
        public abstract int Logout(string packagename);

        /// <summary>
        /// Function set settings for printing.
        /// Number of characters on one row.
        /// End Of Line character(s).
        /// </summary>
        public abstract int SetPrinterSettings(string packagename, int charsPerRow, string endOfLine);

        /// <summary>
        /// Function starts payment transaction on telium terminal.
        /// </summary>
        public abstract int Pay(string packagename, string amount, string currency);

        /// <summary>
        /// Function starts sum up point transaction on telium terminal (batch's closing)
        /// </summary>
        public abstract int CallRLM(string packagename);

        /// <summary>
        /// Function call signature verification for signature transaction
        /// Ids are same as response ids from Pay() for payment.
        /// </summary>
        /// Arguments packagename telium terminal id.
        /// Arguments id transaction at telium terminal.
        /// Arguments verified verification of signature result (true - verified, false - denied).
        /// returns reject / accept signature result.
        /// returns busy operation running.
        public abstract int VerifySgn(string packagename, int id, bool verified);

        /// <summary>
        /// Function for card payment state.
        /// </summary>
        public abstract string PayState(string packagename, int id);

        /// <summary>
        /// Functions prints duplicate for last payment transaction.
        /// </summary>
        public abstract string DuplicatePrint(string packagename, int id);

        /// <summary>
        /// Function starts payment transaction on telium terminal (with varSymbol).
        /// </summary>
        public abstract int PayInvoice(string packagename, string amount, string currency, string varSymbol);

        /// <summary>
        /// Its string result is written back with WriteString and read by the proxy with
        /// ReadString.
        /// </summary>
        public abstract string GetToken(string packagename);

        /// <summary>
        /// Like GetToken, it takes only the package name, and its string result is passed back
        /// unchanged.
        /// </summary>
        public abstract string GetSupportedCurrencies(string packagename);

        /// <summary>
        /// Its string result goes back through WriteString, unlike CallRLM, which returns an int.
        /// </summary>
        public abstract string DoClosure(string packagename);

        /// <summary>
        /// Function starts terminal initialize process (has to be called before any pay transaction).
        /// </summary>
        public abstract int StartTermInit(string packagename);

        /// <summary>
        /// Receives the package name and the int port in the order OnTransact reads them. The int
        /// it returns becomes the proxy's result.
        /// </summary>
        public abstract int AddBridgeTeliumToAndroid(string packagename, int port);
    }

}
