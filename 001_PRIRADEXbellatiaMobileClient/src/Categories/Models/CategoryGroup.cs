using System.Collections.Generic;
using System.Linq;

namespace PRIRADEX.bellatia.MobileClient.Categories.Models
{
  /// <summary>
  /// Language element that describes a group of categories and sub groups, as shown on the categories page.
  /// </summary>
  public class CategoryGroup : Categorization
  {
    #region Properties

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    public override CategorizationType CategorizationType { get; set; } = CategorizationType.CategoryGroup;

    /// <summary>
    /// Gets the sub groups of this group.
    /// </summary>
    public List<CategoryGroup> Subgroups { get; } = new List<CategoryGroup>();

    /// <summary>
    /// Gets the categories of this group.
    /// </summary>
    public List<Category> Categories { get; } = new List<Category>();

    /// <summary>
    /// Gets the number of subscribed categories in this group and all its sub groups.
    /// </summary>
    public int CountSubscribedCategories => Categories.Count(category => category.IsSubscribed) + Subgroups.Sum(subgroup => subgroup.CountSubscribedCategories);

    #endregion Properties
  }
}
