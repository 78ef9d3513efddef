/*
 * Base result for web-service calls, holding error state and an optional blocked offset.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Services.Models
{
    public class WebserviceResult
    {
        private string _errorMessage;

        public bool HasError { get; set; }
        public TimeSpan? BlockedOffset { get; set; }
        /// <summary>
        /// Setting ErrorMessage, even to null, also sets HasError to true.
        /// </summary>
        public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; HasError = true; } }
    }
}
