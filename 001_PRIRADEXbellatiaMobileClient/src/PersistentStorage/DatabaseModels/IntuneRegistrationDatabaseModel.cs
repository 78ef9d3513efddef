/*
 * Holds per-registration Intune sign-in settings: application id, redirect URI, two user attribute
 * names, and an access token with its type, tenant and e-mail address. RegistrationId is the
 * primary key, so each registration has at most one row.
 */
using System;
using SQLite;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels
{
  [Table("IntuneRegistrations")]
  public class IntuneRegistrationDatabaseModel
  {
    [PrimaryKey]
    [Column("RegistrationId")]
    public Guid RegistrationId { get; set; }

    [Column("IntuneApplicationId")]
    public string IntuneApplicationId { get; set; }

    [Column("IntuneRedirectUri")]
    public string IntuneRedirectUri { get; set; }

    [Column("EmailUserAttributeName")]
    public string EmailUserAttributeName { get; set; }

    [Column("RemarkGroupUserAttributeName")]
    public string RemarkGroupUserAttributeName { get; set; }

    [Column("AccessToken")]
    public string AccessToken { get; set; }

    [Column("AccessTokenType")]
    public string AccessTokenType { get; set; }

    [Column("TenantId")]
    public string TenantId { get; set; }

    [Column("EmailAddress")]
    public string EmailAddress { get; set; }
  }
}
