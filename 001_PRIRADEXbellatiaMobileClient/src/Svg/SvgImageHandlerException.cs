/*
 * Exception type that SvgErrorLogger uses to carry plain image-library error messages into
 * CloudLogger.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Svg
{
    public class SvgImageHandlerException: Exception
    {
        public SvgImageHandlerException(string message): base(message)
        {
        }

        public SvgImageHandlerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
