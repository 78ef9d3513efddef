namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// A category the mobile service lists as subscribed for a device; forced ones cannot be unsubscribed.
  /// </summary>
  public class SubscribedCategory
  {
    #region Properties

    public string Id { get; set; }

    public bool IsForced { get; set; }

    #endregion Properties

    #region Constructors

    public SubscribedCategory(string id, bool isForced)
    {
      Id = id;
      IsForced = isForced;
    }

    #endregion Constructors
  }
}
