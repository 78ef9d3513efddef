using System;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.List;

namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// A completed registration as a row of the categories page, which opens the categories of its remark group.
  /// </summary>
  public class RegistrationModel : RegistrationViewModel
  {
    #region Properties

    /// <summary>
    /// Gets whether a categorization of this registration was created after its last status determination.
    /// </summary>
    public bool HasNewItems { get; }

    /// <summary>
    /// Gets whether a categorization of this registration was changed after its last status determination.
    /// </summary>
    public bool HasUpdatedItems { get; }

    #endregion Properties

    #region Constructors

    public RegistrationModel(Guid registrationId, DateTime registeredOn, string licencee, string description, string identifier, RegistrationMethod registrationMethod)
      : base(registrationId, RegistrationStatus.Completed, registrationMethod, false, registeredOn, licencee, description, identifier)
    {
      // Same rule as Categories.TransformToModel: compared with the registration's last status determination.
      var categorizations = DatabaseFactory.CurrentDatabase().Categorizations;
      var lastChecked = categorizations.Settings.TryGetValue(registrationId, out var setting) ? setting.StatusDeterminationTimestamp : DateTime.MinValue;
      var own = categorizations.Hierarchy.Values.Where(categorization => categorization.RegistrationId == registrationId).ToList();
      HasNewItems = own.Any(categorization => categorization.CreatedOn > lastChecked);
      HasUpdatedItems = own.Any(categorization => categorization.UpdatedOn > categorization.CreatedOn && categorization.UpdatedOn > lastChecked);
    }

    #endregion Constructors
  }
}
