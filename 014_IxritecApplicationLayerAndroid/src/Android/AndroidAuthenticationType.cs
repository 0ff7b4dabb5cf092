namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Authentication kind sent by the launching app in the AuthenticationType extra; Logon uses
    /// the basic settings, every other kind the federated ones.
    /// </summary>
    public enum AndroidAuthenticationType
    {
        Basic,
        Logon,
        Federated,
        OneCodebase
    }
}
