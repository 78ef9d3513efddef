using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;

namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// Localizable description of a category or a categorization.
  /// </summary>
  public class CategorizationLocalization
  {
    #region Properties

    /// <summary>
    /// Gets or sets the identifier. (culture code to fit with shared implementation, e.g. ASP.NET or Windows Server)
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the localization.
    /// </summary>
    /// <value>The localization.</value>
    public Dictionary<string, string> Localizations { get; set; }

    /// <summary>
    /// Gets or sets the current localization.
    /// </summary>
    /// <value>The current localization.</value>
    public string CurrentLocalization
    {
      get
      {
        string currentLocalization = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;
        // Falls back to the "default" key; this throws if that key is missing too.
        return Localizations.ContainsKey(currentLocalization) ? Localizations[currentLocalization] : Localizations["default"];
      }
    }
    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CategorizationLocalization"/> class.
    /// </summary>
    public CategorizationLocalization()
    {
      // Starts empty, so CurrentLocalization throws until a "default" entry or the current
      // language is added.
      Localizations = new Dictionary<string, string>();
    }
    #endregion Constructors
  }
}
