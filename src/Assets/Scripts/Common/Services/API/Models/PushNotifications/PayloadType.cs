namespace Assets.Scripts.Common.Services.API.Models.PushNotifications
{
    /// <summary>
    /// The push's payload_type: what the push opens.
    /// </summary>
    public enum PayloadType
    {
        Matching,
        Horoscope,
        HoroscopeSubjects
    }
}
