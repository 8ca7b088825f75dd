namespace Assets.Scripts.Common.Services.API.Models
{
    /// <summary>
    /// Sent as an int in the "gender" field. Male and Female are 1 and 2, so (int)gender - 1 indexes
    /// the gender icons.
    /// </summary>
    public enum UserGender
    {
        NotSpecified = 0,
        Male = 1,
        Female = 2
    }
}
