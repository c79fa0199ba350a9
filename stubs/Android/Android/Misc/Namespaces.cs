// Stand-in of the Android namespaces the app imports without using their types: one type each,
// so that the namespace exists (Hardware, Fingerprints, Speech, Webkit, Security, Keystore, Nfc,
// Icu, Renderscripts, Animation, Accounts, Appwidget, Service.VR, App.Usage, App.Admin).
namespace Android.Hardware { public class SensorManager : Java.Lang.Object { } }
namespace Android.Hardware.Fingerprints { public class FingerprintManager : Java.Lang.Object { } }
namespace Android.Speech { public class RecognizerIntent : Java.Lang.Object { } }
namespace Android.Webkit { public class MimeTypeMap : Java.Lang.Object { } }
namespace Android.Security { public class KeyChain : Java.Lang.Object { } }
namespace Android.Security.Keystore { public class KeyProperties : Java.Lang.Object { } }
namespace Android.Nfc { public class NfcAdapter : Java.Lang.Object { } }
namespace Android.Icu.Util { public class ULocale : Java.Lang.Object { } }
namespace Android.Icu.Lang { public class UCharacter : Java.Lang.Object { } }
namespace Android.Renderscripts { public class Sampler : Java.Lang.Object { } }
namespace Android.Animation { public class ValueAnimator : Java.Lang.Object { } }
namespace Android.Accounts { public class AccountManager : Java.Lang.Object { } }
namespace Android.Appwidget { public class AppWidgetManager : Java.Lang.Object { } }
namespace Android.Service.VR { public class VrListenerService : Java.Lang.Object { } }
namespace Android.App.Usage { public class UsageStatsManager : Java.Lang.Object { } }
namespace Android.App.Admin { public class DevicePolicyManager : Java.Lang.Object { } }
