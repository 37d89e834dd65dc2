// Stands in for the framework's backend result envelope.
namespace MobileFabric.Communication.Models
{
    public class ServiceResult<T>
    {
        public T ServiceResultData { get; set; }

        public string ServiceResultMessage { get; set; }
    }
}
