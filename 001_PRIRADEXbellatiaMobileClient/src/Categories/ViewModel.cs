using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
  /// <summary>
  /// Provides resources for views that bind against categorization models.
  /// </summary>
  public class ViewModel : NotifyProperty
  {
    #region Fields

    /// <summary>
    /// The categories.
    /// </summary>
    private IList<Categorization> _categories = new List<Categorization>();

    /// <summary>
    /// The registrations.
    /// </summary>
    private IList<RegistrationModel> _registrations = new List<RegistrationModel>();

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets or sets the categories.
    /// </summary>
    /// <value>
    /// The categories.
    /// </value>
    public IList<Categorization> Categories
    {
      get { return _categories; }
      // Compares references, so assigning the same list instance raises no change notification
      // even if its contents changed.
      set { NotifyIf(!Equals(_categories, value), () => _categories = value); }
    }

    /// <summary>
    /// Gets or sets the registrations.
    /// </summary>
    /// <value>The registrations.</value>
    public IList<RegistrationModel> Registrations {
      get => _registrations;
      // Same reference comparison as Categories.
      set => NotifyIf(!Equals(_registrations, value), () => _registrations = value);
    }

    /// <summary>
    /// Gets or sets the page title.
    /// </summary>
    /// <value>The page title.</value>
    public string PageTitle { get; set; }
    
    #endregion Properties
  }
}
