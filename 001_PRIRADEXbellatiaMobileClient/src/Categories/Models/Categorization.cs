using System;
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// Base class for categorization languages that describe a category or a categoritazion 
  /// to which a unique identifier is assigned.
  /// </summary>
  public abstract class Categorization : NotifyProperty
  {
    #region Fields

    /// <summary>
    /// The is new
    /// </summary>
    private bool _isNew;
    /// <summary>
    /// The is updated
    /// </summary>
    private bool _isUpdated;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the registration identifier.
    /// </summary>
    /// <value>The registration identifier.</value>
    public Guid RegistrationId { get; set; }

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    public abstract CategorizationType CategorizationType { get; set; }

    /// <summary>
    /// Gets or sets the caption.
    /// </summary>
    /// <value>The caption.</value>
    public Dictionary<string, string> Caption { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public Dictionary<string, string> Description { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance has description.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has description; otherwise, <c>false</c>.
    /// </value>
    public bool HasDescription => !string.IsNullOrWhiteSpace(Description?.GetStringDependingOnApplicationLanguage());

    /// <summary>
    /// Gets the localized caption.
    /// </summary>
    /// <value>The localized caption.</value>
    public string LocalizedCaption => Caption.GetStringDependingOnApplicationLanguage();

    /// <summary>
    /// Gets the localized description.
    /// </summary>
    /// <value>The localized description.</value>
    public string LocalizedDescription => HasDescription ? Description.GetStringDependingOnApplicationLanguage() : string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is new.
    /// </summary>
    /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
    public bool IsNew
    {
      get { return _isNew; }
      // NotifyIf raises a change only when the value differs, so repeated sets don't refresh the
      // UI.
      set { NotifyIf(!_isNew.Equals(value), () => _isNew = value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is updated.
    /// </summary>
    /// <value><c>true</c> if this instance is updated; otherwise, <c>false</c>.</value>
    public bool IsUpdated
    {
      get { return _isUpdated; }
      set { NotifyIf(!_isUpdated.Equals(value), () => _isUpdated = value); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has status.
    /// </summary>
    [DependsOnProperty(nameof(IsNew))]
    [DependsOnProperty(nameof(IsUpdated))]
    public virtual bool HasStatus => IsNew || IsUpdated;

    /// <summary>
    /// Gets a value indicating whether this instance is a category.
    /// </summary>
    public bool IsCategory => CategorizationType.Equals(CategorizationType.Category);

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Categorization"/> class.
    /// </summary>
    protected Categorization()
    {
      // Both dictionaries start empty so the localized getters can be called before any data is
      // loaded.
      Caption = new Dictionary<string, string>();
      Description = new Dictionary<string, string>();
    }
    #endregion Constructors
  }
}
