namespace PRIRADEX.bellatia.MobileClient.Themes.Models
{
    /// <summary>
    /// The themes the app offers; stored as its int value. <see cref="ThemeManager"/> applies
    /// LightWhite for Default and every value it does not know.
    /// </summary>
    public enum ThemeType
    {
        Default = 0,
        DarkBlack = 1,
        LightWhite = 2,
        DarkBlue = 3
    }
}
