using System;
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
  /// <summary>
  /// Holds one setting per registration ID. Database persistence only happens while AddEventHandler
  /// is active.
  /// </summary>
  public class WebServiceSettings
  {
    /// <summary>
    /// Collection of all web service information objects mapped by registration IDs.
    /// </summary>
    public DatabaseObjectConcurrentObservableDictionary<Guid, WebServiceSetting> Items { get; set; }

    /// <summary>
    /// Constructor for web service settings.
    /// </summary>
    public WebServiceSettings()
    {
      Items = new DatabaseObjectConcurrentObservableDictionary<Guid, WebServiceSetting>();
    }

    /// <summary>
    /// Adds event handlers which ensure the web service settings are saved to database on each performed change.
    /// </summary>
    public void AddEventHandler()
    {
      // Calling this twice subscribes the handlers twice, so every change would be saved twice;
      // pair it with RemoveEventHandler.
      Items.ItemAdded += WebServiceSettings_ItemAdded;
      Items.ItemUpdated += WebServiceSettings_ItemUpdated;
      Items.ItemRemoved += WebServiceSettings_ItemRemoved;
    }

    /// <summary>
    /// Removes event handlers from web service settings.
    /// </summary>
    public void RemoveEventHandler()
    {
      Items.ItemAdded -= WebServiceSettings_ItemAdded;
      Items.ItemUpdated -= WebServiceSettings_ItemUpdated;
      Items.ItemRemoved -= WebServiceSettings_ItemRemoved;
    }

    /// <summary>
    /// Cleans all web service information.
    /// </summary>
    public void Clear()
    {
      // Whether clearing raises ItemRemoved for each entry, and so deletes rows, depends on the
      // dictionary's own event behaviour.
      Items.Clear();
    }

    /// <summary>
    /// An added entry is inserted as new; updates on the entry itself save through its own
    /// PropertyChanged handler.
    /// </summary>
    private async void WebServiceSettings_ItemAdded(object sender, WebServiceSetting registration)
    {
      await registration.SaveToDatabase(true);
    }

    private async void WebServiceSettings_ItemUpdated(object sender, WebServiceSetting registration)
    {
      await registration.SaveToDatabase(false);
    }

    private async void WebServiceSettings_ItemRemoved(object sender, WebServiceSetting registration)
    {
      await registration.RemoveFromDatabase();
    }
  }
}
