// Stands in for the framework's service exception: a failed backend call (message and code of the result envelope).
using System;

namespace MobileFabric.Communication.Classes
{
    public class ServiceException : Exception
    {
        public string ServiceExceptionMessage { get; }

        public string ErrorCode { get; }

        public ServiceException(string serviceExceptionMessage, string errorCode, Exception innerException)
            : base(serviceExceptionMessage, innerException)
        {
            ServiceExceptionMessage = serviceExceptionMessage;
            ErrorCode = errorCode;
        }
    }
}
