/*
 * Wraps WhiteLabelServiceAgent calls for white-label settings and wizard data in Task.Run. Each
 * call resolves an HttpClient from the Unity container and disposes its own agent once the call
 * returns. MustUpdateResourcesAsync returns the agent's bool for an app id, a last-update time and
 * a version number, and the two resource methods return WhiteLabelSettings. Nothing here chains
 * these calls, so callers decide the order.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.Common.Classes.Wizard;
using DorveNo.ServiceAgents.WhiteLabel;



namespace DorveNo.Operations.WhiteLabel
{
    public class WhiteLabelOperations
    {

        public static Task<bool> MustUpdateResourcesAsync(int appGuid, DateTime lastUpdate, string versionNumber)
        {
            return Task.Run(() =>
            {
                using (WhiteLabelServiceAgent whiteLabelAgent = new WhiteLabelServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return whiteLabelAgent.MustUpdateResources(appGuid, lastUpdate,versionNumber);
                }
            });
        }

        /// <summary>
        /// The app identifier is an int here, but GetResourcesFromSkinAsync takes it as a string
        /// and has no version number.
        /// </summary>
        public static Task<WhiteLabelSettings> GetResourcesAsync(int appGuid, string versionNumber)
        {
            return Task.Run(() =>
            {
                using (WhiteLabelServiceAgent whiteLabelAgent = new WhiteLabelServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return whiteLabelAgent.GetResources(appGuid, versionNumber);
                }
            });
        }

        public static Task<WhiteLabelSettings> GetResourcesFromSkinAsync(string appGuid)
        {
            return Task.Run(() =>
            {
                using (WhiteLabelServiceAgent whiteLabelAgent = new WhiteLabelServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return whiteLabelAgent.GetResourcesFromSkin(appGuid);
                }
            });
        }

        /// <summary>
        /// Task.Run accepts a delegate that returns either a WizardRoot or a
        /// Task&lt;WizardRoot&gt;. In the second case, the task returned here completes with the
        /// inner task's result.
        /// </summary>
        public static Task<WizardRoot> GetWizardAsync(string url)
        {
            return Task.Run(() =>
            {
                using (WhiteLabelServiceAgent whiteLabelAgent = new WhiteLabelServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return whiteLabelAgent.GetWizardAsync(url);
                }
            });
        }

    }
}
