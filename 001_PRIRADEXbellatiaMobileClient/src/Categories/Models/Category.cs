using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;

namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// Language element that describes a category. Categories are sorted into <see cref="CategoryGroup"/> and categorize the behaviour.
  /// </summary>
  public class Category : Categorization
  {
    #region Fields

    /// <summary>
    /// The is subscribed
    /// </summary>
    private bool _isSubscribed;
    /// <summary>
    /// The is forced
    /// </summary>
    private bool _isForced;
    /// <summary>
    /// The is hidden
    /// </summary>
    private bool _isHidden;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    public override CategorizationType CategorizationType { get; set; } = CategorizationType.Category;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is subscribed.
    /// </summary>
    /// <value><c>true</c> if this instance is subscribed; otherwise, <c>false</c>.</value>
    public bool IsSubscribed
    {
      get { return _isSubscribed; }
      // Any change to the subscription clears the new and updated markers, since the user has now
      // acted on this category.
      set { NotifyIf(!_isSubscribed.Equals(value), () =>
      {
        _isSubscribed = value;
        IsNew = false;
        IsUpdated = false;
        // Blocks the calling thread, often the UI thread, until storage completes, so the
        // following bundled updates see the new state.
        if (value)
          Task.Run(async () => await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.AddOrUpdateAsync(
            Id, new CategorySubscription(Id, RegistrationId, false, CategorySubscriptionSource.Manual))).Wait();
        else
          Task.Run(async () => await DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.TryRemoveAsync(Id)).Wait();

        // The bundled calls run on every change, for both subscribe and unsubscribe.
        PushNotificationsManager.UpdateCategorySubscriptionsBundled(RegistrationId);
        LocalNotificationsManager.ManageScheduledNotificationsBundled();
      }); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is forced.
    /// </summary>
    /// <value><c>true</c> if this instance is forced; otherwise, <c>false</c>.</value>
    public bool IsForced
    {
      get { return _isForced; }
      set { NotifyIf(!_isForced.Equals(value), () => _isForced = value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is hidden.
    /// </summary>
    /// <value><c>true</c> if this instance is hidden; otherwise, <c>false</c>.</value>
    public bool IsHidden
    {
      get { return _isHidden; }
      set { NotifyIf(!_isHidden.Equals(value), () => _isHidden = value); }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Category"/> class.
    /// </summary>
    /// <param name="isSubscribed"></param>
    /// <param name="isForced"></param>
    /// <param name="isHidden"></param>
    public Category(bool isSubscribed, bool isForced, bool isHidden)
    {
      // Fields are set directly, so building a category stores nothing and sends no notification.
      _isSubscribed = isSubscribed;
      _isForced = isForced;
      _isHidden = isHidden;
    }

    #endregion Constructors
  }
}
