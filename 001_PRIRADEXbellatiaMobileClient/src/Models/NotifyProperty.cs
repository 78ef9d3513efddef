using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Essentials;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    /// <summary>
    /// Implements the <see cref="INotifyPropertyChanged"/> interface, which make it possible for binding these 
    /// properties in the xaml.
    /// The constructor also add directly the dependencies via reflecting each property.
    /// Hence, each class that inherits from this class should not implement a dependency map in the constructor.
    /// </summary>
    public class NotifyProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(object sender)
        {
            // Notify additional subscribers of the event
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(null));
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Notify all subscribers of the event
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            // Are there some dependencies for this property?
            string key = DependencyKey(propertyName);
            if (!DependencyMap.ContainsKey(key))
                return;

            // Raise dependencies as well
            foreach (string property in DependencyMap[key].Keys.ToList())
                NotifyPropertyChanged(property);
        }

        protected void NotifyIf(bool shouldBeNotified, Action action, [CallerMemberName] string propertyName = "")
        {
            // The setter action runs first, then the notice, so subscribers read the new value;
            // when nothing changed neither runs.
            var notifier = shouldBeNotified ? action + (() => NotifyPropertyChanged(propertyName)) : () => { };
            notifier();
        }

        protected NotifyProperty()
        {
            var classType = this.GetType();
            var runtimeProperties = classType.GetRuntimeProperties();

            foreach (var runtimeProperty in runtimeProperties)
            {
                string propertyName = runtimeProperty.Name;
                // Each DependsOnProperty attribute maps its named property to this one as a
                // dependent.
                var attributes = runtimeProperty.GetCustomAttributes<DependsOnPropertyAttribute>();

                // Registered at once: a change raised before a deferred registration ran would
                // not reach its dependents (a load finished early left the loading indicator on).
                {
                    foreach (string dependentProperty in attributes.Where(dependsAttr => dependsAttr != null).Select(dependsAttr => DependencyKey(dependsAttr.Dependence)))
                    {
                        if (!DependencyMap.ContainsKey(dependentProperty))
                        {
                            ConcurrentDictionary<string, string> newValue = new ConcurrentDictionary<string, string>();

                            // The update factory keeps an existing inner dictionary, so a
                            // concurrent add never replaces dependents already registered.
                            DependencyMap.AddOrUpdate(dependentProperty, newValue,
                                (key, oldValue) => oldValue ?? newValue);
                        }

                        if (!DependencyMap[dependentProperty].ContainsKey(propertyName))
                        {
                            DependencyMap[dependentProperty].TryAdd(propertyName, null);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary of all properties and their dependency.
        /// <para>
        /// Key: Type-qualified name of a property that is dependent on another property.
        /// </para>
        /// <para>
        /// Value: Another dictionary containing all properties that have to be updated when the property,
        /// specified in the key-value, has changed.
        /// </para>
        /// </summary>
        protected static ConcurrentDictionary<string, ConcurrentDictionary<string, string>> DependencyMap { get; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        private string DependencyKey(string propertyName)
        {
            return GetType().FullName + "." + propertyName;
        }
    }
}
