using System;

namespace PRIRADEX.bellatia.MobileClient.Attributes
{
    /// <summary>
    /// Marks a property whose value follows another property of the same class: when the property
    /// named by <see cref="Dependence"/> raises PropertyChanged, <see cref="Models.NotifyProperty"/>
    /// raises it for the marked property as well.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependsOnPropertyAttribute : Attribute
    {
        public string Dependence { get; }

        public DependsOnPropertyAttribute(string dependence)
        {
            Dependence = dependence;
        }
    }
}
