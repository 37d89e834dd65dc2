/*
 * Enumerations for white-label variant, application family and registration progress; several
 * names are aliases that share one underlying value.
 */
namespace DorveNo.Common.Enums
{
    public enum WhiteLabelIdentifiers
    {
        Touring,
        AG,
        BMW,
        BMWi,
        MINI,
        MasterApp,
        Bresil,
        Bellelio,
        Ellato,
        CoreProduct,
        FB,
        /// <summary>
        /// Default equals Touring's value 0, so the two cannot be told apart at runtime.
        /// </summary>
        Default = Touring
    }

    public enum ApplicationIdentifiers
    {
        Assist,
        Travel,
        Touring,
        DorveNo = Assist,
        Ellato = Assist,
        Handle = Travel,
        Guide = Travel
    }

    public enum RegisteringStatus
    {
        AppInstalled,
        ConsentAccepted,
        PhoneVerified,
        CancelBeforeSaving,
        ProfileCreated,
        VehiculeAdded
    }
}
