/*
 * Builds web-service addresses for device registration, remark groups, categorization and
 * subscriptions by appending a relative path to Constants.WebserviceBaseUrl. Each method only
 * formats a string and carries no HTTP verb. Several methods return the identical address, so
 * nothing in the string itself tells those operations apart.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Services.Factories
{
    public static class ServiceUrlFactory
    {
        /// <summary>
        /// The base URL is concatenated with no separator, so it must end with a slash: a base of
        /// X/ yields X/client/devices.
        /// </summary>
        public static string EmailRegistration()
            => $"{Constants.WebserviceBaseUrl}client/devices";

        /// <summary>
        /// The Guid is written in its default lowercase, hyphenated 36-character form.
        /// </summary>
        public static string EmailRegistrationConfirmation(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}";

        /// <summary>
        /// The remark group comes first in the path and the registration second; swapping the
        /// arguments still compiles because both are Guid.
        /// </summary>
        public static string EmailRegistrationCompletion(Guid remarkGroupId, Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/remarkgroups/{remarkGroupId}/devices/{registrationId}";

        /// <summary>
        /// Returns the same address as EmailRegistrationConfirmation.
        /// </summary>
        public static string EmailRegistrationValidation(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}";

        /// <summary>
        /// Same address as confirmation and validation.
        /// </summary>
        public static string RemoveRegistration(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}";

        public static string ManagedDeviceRegistration()
            => $"{Constants.WebserviceBaseUrl}client/manageddevices";

        public static string ManagedDeviceRegistrationForRemarkgroup(Guid remarkGroupId)
            => $"{Constants.WebserviceBaseUrl}client/remarkgroups/{remarkGroupId}/manageddevices";

        /// <summary>
        /// Same address again as the other registration-id methods.
        /// </summary>
        public static string MobileClientVersionActualization(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}";

        public static string Categorization(Guid remarkGroupId)
            => $"{Constants.WebserviceBaseUrl}client/remarkgroups/{remarkGroupId}/categorization";

        public static string LastCategorizationActualization(Guid remarkGroupId)
            => $"{Constants.WebserviceBaseUrl}client/remarkgroups/{remarkGroupId}/categorization/actualization";

        /// <summary>
        /// Differs from SubscribeCategories only in its last segment, subscriptions versus
        /// categories.
        /// </summary>
        public static string SubscribedCategories(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}/subscriptions";

        public static string SubscribeCategories(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}/categories";

        public static string CodeRegistration()
            => $"{Constants.WebserviceBaseUrl}client/devices/codes";

        public static string CodeRegistrationValidation(Guid registrationId)
            => $"{Constants.WebserviceBaseUrl}client/devices/{registrationId}/codes";
    }
}
