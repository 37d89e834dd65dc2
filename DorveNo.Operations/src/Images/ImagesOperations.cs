/*
 * Uploads an image through an images service agent on a thread-pool thread and returns the agent's
 * string result as a task.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.Images;

namespace DorveNo.Operations.Images
{
	public class ImagesOperations
	{
		public static Task<string> Upload(string token, ImageDTO image)
		{
			return Task.Run(() =>
			{
				using (ImagesServiceAgent sa = new ImagesServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					// The agent takes the image before the token, the reverse of this method's
					// parameter order.
					return sa.Upload(image, token);
				}
			});
		}
	}
}
