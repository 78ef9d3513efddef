/*
 * Holds the currently selected category filter with change notification. Equality and hashing
 * depend solely on the filter's Id, so two selections naming the same Id count as the same filter.
 */
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.RemarksFilter
{
    public class SelectedFilters : NotifyProperty
    {
        private CategorizationLocalization _categorizationLocalization;

        public CategorizationLocalization CategorizationLocalization
        {
            get => _categorizationLocalization;
            // Notifies only when a different reference is assigned.
            set => NotifyIf(_categorizationLocalization != value, () => _categorizationLocalization = value);
        }

        public bool IsFilterActive
        {
            // Both null and the all-remarks id count as no active filter.
            get => CategorizationLocalization != null
                && CategorizationLocalization.Id != GlobalVariables.RemarksFilterAllId;
        }

        public override bool Equals(object obj)
        {
            var filter = obj as SelectedFilters;
            if (filter == null)
            {
                return false;
            }
            // Two selections with null localizations are equal, as are different localization
            // objects sharing an Id.
            return CategorizationLocalization?.Id == filter.CategorizationLocalization?.Id;
        }

        public override int GetHashCode()
        {
            return CategorizationLocalization?.Id?.GetHashCode() ?? 0;
        }

        public SelectedFilters Copy()
        {
            // The copy reuses the same localization reference rather than cloning it.
            return new SelectedFilters
            {
                CategorizationLocalization = CategorizationLocalization
            };
        }
    }
}
