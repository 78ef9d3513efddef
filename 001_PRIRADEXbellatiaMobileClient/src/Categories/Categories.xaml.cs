/*
 * Shows the stored category hierarchy and lets the user open category groups and switch category
 * subscriptions on or off. OnAppearing either sorts a list handed in by the caller or runs
 * Initialize, which reads the current database. If there are several completed registrations and
 * no registration id is set, Initialize lists those registrations; otherwise it turns hierarchy
 * entries into models through TransformToModel and sorts them. Tapping a registration or a group
 * pushes a new Categories page with a prepared list, so each drill-down level is its own page
 * instance. Taps and check boxes both change subscriptions through
 * UpdateCategorySubscriptionStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CategoryGroup = PRIRADEX.bellatia.MobileClient.Categories.Models.CategoryGroup;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
    [XamlFilePath("Categories/Categories.xaml")]
    public partial class Categories : ContentPage
    {
        /// <summary>
        /// When non-null, OnAppearing only sorts this list and never touches the database; when
        /// null, Initialize loads from storage instead.
        /// </summary>
        private readonly IList<Categorization> _detailList;
        /// <summary>
        /// Restricts Initialize and the refresh action to a single registration and suppresses the
        /// registration picker even when several registrations are completed.
        /// </summary>
        private readonly Guid? _registrationId;
        /// <summary>
        /// Bindable backing store for ViewModel; because BindingContext is the page itself, XAML
        /// bindings see it when a whole new ViewModel is assigned.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel),
            typeof(ViewModel), typeof(Categories));

        public ViewModel ViewModel
        {
            get
            {
                return (ViewModel) GetValue(ViewModelProperty);
            }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Root entry: no preset list, default title, refresh button shown and no registration
        /// filter, so the page loads everything from the database when it appears.
        /// </summary>
        public Categories()
            : this(null, null, true, null)
        {
        }

        public Categories(IList<Categorization> detailList, string groupCaption, bool showRefreshButton, Guid? registrationId)
        {
            InitializeComponent();

            _detailList = detailList;
            _registrationId = registrationId;

            if (showRefreshButton)
            {
                // Refresh reloads categories through CategorizationManager, scoped to the
                // registration when one was given, then rebuilds the view from the database with
                // Initialize.
                ToolbarItems.Add(ToolbarItemManager.Refresh(async () =>
                {
                    if (registrationId.HasValue)
                    {
                        await CategorizationManager.LoadCategories(registrationId.Value, false);
                    }
                    else
                    {
                        await CategorizationManager.LoadCategories();
                    }
                    await Initialize();
                }));
            }
            // Binding to the page rather than to the ViewModel object lets XAML paths go through
            // the ViewModel property.
            BindingContext = this;

            // A null caption, as on the root page, falls back to the generic resource title.
            ViewModel = new ViewModel
            {
                PageTitle = groupCaption ?? Properties.Resources.Categories
            };
        }

        /// <summary>
        /// Runs on every appearance, so coming back from a child page sorts the current list again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_detailList == null)
            {
                await Initialize();
                return;
            }
            
            await GetOrderedCategorizations(_detailList);
        }

        private async Task Initialize()
        {
            // The whole load runs on a thread-pool thread; ViewModel properties are assigned from
            // there.
            await Task.Run(async () =>
            {
                // Both lists are emptied first so a list from an earlier load does not remain when
                // this load fills only the other one.
                ViewModel.Registrations = new List<RegistrationModel>();
                ViewModel.Categories = new List<Categorization>();

                // The loading flag stays set for the whole database read and is cleared at the end
                // of this lambda.
                CategorizationState.Instance.IsLoading = true;

                var registrationList = PersistentStorage.DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items
                    .Where(registration => registration.Value.RegistrationStatus ==
                                           Registration.Enums.RegistrationStatus.Completed);
                // Example: two completed registrations and no id give a registration list; exactly
                // one, or an id, goes straight to categories. With zero completed registrations
                // the else branch shows the unfiltered hierarchy.
                if (registrationList.Count() > 1 && !_registrationId.HasValue)
                {
                    var registrationModels = new List<RegistrationModel>();
                    foreach (var registration in registrationList)
                    {
                        // The remark group stored under the registration's id supplies the
                        // Licencee shown for every registration method.
                        var remarkGroup = PersistentStorage.DatabaseFactory.CurrentDatabase().RemarkGroups
                            .Items[registration.Value.RegistrationId];
                        // Each method reads its label and identifier from its own store; if that
                        // store has no entry, the registration is left out. Code uses label and
                        // code, Intune an empty label and the email, Mail the region and email,
                        // and any other method empty strings.
                        switch (registration.Value.RegistrationMethod)
                        {
                            case Registration.Enums.RegistrationMethod.Code:
                                if (PersistentStorage.DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations
                                    .CodeRegistrations.TryGetValue(
                                        registration.Value.RegistrationId,
                                        out var codeRegistration))
                                {
                                    registrationModels.Add(new RegistrationModel(
                                        registration.Value.RegistrationId,
                                        registration.Value.RegisteredOn,
                                        remarkGroup.Licencee,
                                        codeRegistration.Label,
                                        codeRegistration.Code, registration.Value.RegistrationMethod));
                                }

                                break;
                            case Registration.Enums.RegistrationMethod.Intune:
                                if (PersistentStorage.DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations
                                    .IntuneRegistrations.TryGetValue(
                                        registration.Value.RegistrationId,
                                        out var intuneRegistration))
                                {
                                    registrationModels.Add(new RegistrationModel(
                                        registration.Value.RegistrationId,
                                        registration.Value.RegisteredOn,
                                        remarkGroup.Licencee,
                                        string.Empty,
                                        intuneRegistration.EmailAddress,
                                        registration.Value.RegistrationMethod));
                                }

                                break;
                            case Registration.Enums.RegistrationMethod.Mail:
                                if (PersistentStorage.DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations
                                    .EmailRegistrations
                                    .TryGetValue(registration.Value.RegistrationId,
                                        out var emailRegistration))
                                {
                                    registrationModels.Add(new RegistrationModel(
                                        registration.Value.RegistrationId,
                                        registration.Value.RegisteredOn,
                                        remarkGroup.Licencee,
                                        emailRegistration.Region,
                                        emailRegistration.EmailAddress,
                                        registration.Value.RegistrationMethod));
                                }
                                break;
                            default:
                                registrationModels.Add(new RegistrationModel(registration.Value.RegistrationId,
                                    registration.Value.RegisteredOn,
                                    remarkGroup.Licencee, string.Empty, string.Empty, registration.Value.RegistrationMethod));
                                break;
                        }
                    }

                    // Oldest registration first.
                    ViewModel.Registrations = registrationModels.OrderBy(registration =>
                        registration.RegisteredOn).ToList();
                }
                else
                {
                    // With an id only that registration's entries are kept; TransformToModel
                    // returns null for hidden, unsubscribed categories and unknown kinds, and
                    // those are dropped.
                    var categorizationList = (_registrationId.HasValue
                        ? PersistentStorage.DatabaseFactory.CurrentDatabase().Categorizations.Hierarchy
                            .Where(categorization =>
                                categorization.Value.RegistrationId == _registrationId.Value)
                        : PersistentStorage.DatabaseFactory.CurrentDatabase().Categorizations.Hierarchy)
                        .Select(categorization => TransformToModel(categorization.Value)).Where(categorizationModel => categorizationModel != null).ToList();

                    await GetOrderedCategorizations(categorizationList);
                }

                CategorizationState.Instance.IsLoading = false;
                CategorizationState.Reset();
            });
        }

        /// <summary>
        /// Recursively converts a stored categorization into its UI model, building a group's whole
        /// subtree in one call; returns null when the item must not be shown.
        /// </summary>
        private Categorization TransformToModel(PersistentStorage.Models.Categorization categorization)
        {
            // Uses the registration's last status-determination time as the cut-off; with no
            // setting it is DateTime.MinValue, so every item counts as new.
            var hasEverBeenChecked = PersistentStorage.DatabaseFactory.CurrentDatabase().Categorizations.Settings.TryGetValue(categorization.RegistrationId, out var setting)
                ? setting.StatusDeterminationTimestamp
                : DateTime.MinValue;

            var localizedCaptions = new Dictionary<string, string>();
            var localizedDescriptions = new Dictionary<string, string>();

            // Example: created at t=1, checked at t=5, updated at t=10 gives IsNew false and
            // IsUpdated true; created at t=7 after the same check gives IsNew true and IsUpdated
            // false.
            var categorizationIsNew = categorization.CreatedOn > hasEverBeenChecked;
            var categorizationIsUpdated = categorization.UpdatedOn > categorization.CreatedOn &&
                                          categorization.UpdatedOn > hasEverBeenChecked;

            switch (categorization)
            {
                case PersistentStorage.Models.Category category:
                {
                    // A category counts as subscribed exactly when a subscription record exists;
                    // otherwise categorySubscription stays null.
                    var isSubscribed = PersistentStorage.DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.TryGetValue(category.Id, out var categorySubscription);

                    // Hidden categories appear only to users who are already subscribed to them.
                    if (category.IsHidden && !isSubscribed)
                    {
                        return null;
                    }

                    // Captions and descriptions are keyed by culture; Dictionary.Add throws if one
                    // culture appears twice.
                    foreach (var localization in category.Localizations)
                    {
                        localizedCaptions.Add(localization.Value.Culture, localization.Value.Caption);
                        localizedDescriptions.Add(localization.Value.Culture, localization.Value.Description);
                    }

                    // A subscription is forced when flagged as such or when it came from managed
                    // configuration; UpdateCategorySubscriptionStatus never changes forced
                    // categories.
                    return new Category(isSubscribed, categorySubscription != null && (categorySubscription.IsForced || categorySubscription.Source == PersistentStorage.Enums.CategorySubscriptionSource.ManagedConfiguration), category.IsHidden)
                        {
                            Id = category.Id,
                            Caption = localizedCaptions,
                            Description = localizedDescriptions,
                            IsNew = categorizationIsNew,
                            IsUpdated = categorizationIsUpdated,
                            RegistrationId = category.RegistrationId
                        };
                }
                case PersistentStorage.Models.CategoryGroup categoryGroup:
                {
                    foreach (var localization in categoryGroup.Localizations)
                    {
                        localizedCaptions.Add(localization.Value.Culture, localization.Value.Caption);
                        localizedDescriptions.Add(localization.Value.Culture, localization.Value.Description);
                    }

                    var categorizationGroup = new CategoryGroup
                    {
                        Id = categoryGroup.Id,
                        Caption = localizedCaptions,
                        Description = localizedDescriptions,
                        IsNew = categorizationIsNew,
                        IsUpdated = categorizationIsUpdated,
                        RegistrationId = categoryGroup.RegistrationId
                    };

                    // Subgroups are converted through the same method, so nesting of any depth is
                    // built at once.
                    foreach (var subGroup in categoryGroup.SubGroups)
                    {
                        categorizationGroup.Subgroups.Add((CategoryGroup) TransformToModel(subGroup.Value));
                    }

                    foreach (var subCategory in categoryGroup.Categories)
                    {
                        // Child categories that convert to null (hidden and unsubscribed) are
                        // skipped rather than added.
                        var categoryModel = (Category) TransformToModel(subCategory.Value);
                        if (categoryModel != null)
                        {
                            categorizationGroup.Categories.Add(categoryModel);
                        }
                    }

                    return categorizationGroup;
                }
            }

            // Any other stored subtype yields null, which every caller filters out.
            return null;
        }

        /// <summary>
        /// Opens a child page for the tapped registration with its VisualizeIdentifier as title, a
        /// refresh button and its id, so a refresh there stays scoped to that registration.
        /// </summary>
        private async void LsvRegistration_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            if (sender is ListView listView)
            {
                // Clearing the selection removes the highlight and lets the same row be tapped
                // again.
                listView.SelectedItem = null;
            }

            List<Categorization> categorizationList;
            switch (e.Item)
            {
                case RegistrationModel registration:
                    categorizationList = (from categorization in PersistentStorage.DatabaseFactory.CurrentDatabase()
                            .Categorizations.Hierarchy
                        where categorization.Value.RegistrationId == registration.RegistrationId
                        select TransformToModel(categorization.Value))
                        .Where(categorization => categorization != null).ToList();
                    break;
                default:
                    // Items of any other type are ignored and nothing is pushed.
                    return;
            }
            await Navigation.PushAsync(new Categories(categorizationList, ((RegistrationModel)e.Item).VisualizeIdentifier, true,  ((RegistrationModel)e.Item).RegistrationId));
        }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }

            // Exact type match, so only CategoryGroup itself opens a child page; clearing the
            // flags marks the group as seen on this model instance.
            if (e.Item.GetType() == typeof(CategoryGroup))
            {
                var categoryGroup = (CategoryGroup) e.Item;

                categoryGroup.IsNew = false;
                categoryGroup.IsUpdated = false;

                // The child gets subgroups followed by categories, no refresh button and no
                // registration id; its OnAppearing sorts them again anyway.
                var categorizationList = new List<Categorization>();
                categorizationList.AddRange(categoryGroup.Subgroups.ToList() ??
                                            new List<CategoryGroup>());
                categorizationList.AddRange(categoryGroup.Categories.ToList() ??
                                            new List<Category>());
                await Navigation.PushAsync(new Categories(categorizationList, categoryGroup.LocalizedCaption, false, null));
            }
            else if (e.Item is Category category)
            {
                // Tapping a category row toggles its subscription, subject to the same rules as
                // the check box.
                await UpdateCategorySubscriptionStatus(category, !category.IsSubscribed);
            }
        }

        /// <summary>
        /// Sorts by CategorizationType, then by LocalizedCaption; e.g. two entries of the same type
        /// captioned "Zoo" and "Apple" end up as "Apple", "Zoo". With no argument it sorts the list
        /// already in ViewModel.Categories.
        /// </summary>
        private async Task GetOrderedCategorizations(IList<Categorization> detailList = null)
        {
            var unorderedList = detailList ?? ViewModel.Categories;
            ViewModel.Categories = await Task.Run(() => unorderedList
                .OrderBy(categorization =>
                    categorization.CategorizationType)
                .ThenBy(categorization =>
                    categorization.LocalizedCaption)
                .ToList());
        }

        /// <summary>
        /// Each check box sits in a row whose BindingContext is the Category it shows.
        /// </summary>
        private async void cbxSubscribed_OnCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!(sender is CheckBox checkBox))
            {
                return;
            }

            var bindingContext = checkBox.BindingContext;

            if (!(bindingContext is Category category))
            {
                return;
            }

            await UpdateCategorySubscriptionStatus(category, e.Value);

            // When the change was refused (forced, already equal, or the warning cancelled), the
            // box is set back to the model's value. The CheckedChanged event this raises finds the
            // state already matching and returns early, so there is no loop.
            if (checkBox.IsChecked != category.IsSubscribed)
            {
                checkBox.IsChecked = category.IsSubscribed;
            }
        }

        /// <summary>
        /// Applies a requested subscription state after the guards below; returning early leaves
        /// IsSubscribed untouched.
        /// </summary>
        private async Task UpdateCategorySubscriptionStatus(Category category, bool shouldBeSubscribed)
        {
            if (category.IsForced)
            {
                return;
            }

            // Also stops the re-raised CheckedChanged from the revert in
            // cbxSubscribed_OnCheckedChanged from doing anything.
            if (category.IsSubscribed == shouldBeSubscribed)
            {
                return;
            }

            // Confirmation is needed because a hidden category without a subscription is dropped
            // by TransformToModel, so it disappears on the next load.
            if (category.IsHidden && !shouldBeSubscribed)
            {
                // Environment.NewLine is passed as the format argument for the warning text.
                if (!await DisplayAlert(Properties.Resources.Settings_Info,
                    string.Format(Properties.Resources.UnsubscribeHiddenCategoryWarning, Environment.NewLine),
                    Properties.Resources.Yes, Properties.Resources.Cancel))
                {
                    return;
                }
            }

            // Only the model's IsSubscribed property is assigned here.
            category.IsSubscribed = shouldBeSubscribed;
        }
    }
}
