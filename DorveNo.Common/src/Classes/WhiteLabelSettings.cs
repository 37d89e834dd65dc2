/*
 * Root of the white-label configuration, with one settable property per app section. Each section
 * is null until assigned, since none has an initializer. MyViewModel.CheckValidity reads the
 * versioning block, and TranslatorManager.GetTranslationWhiteLabel resolves multilingual values
 * from such sections.
 */
using System.Collections.Generic;
using MobileFabric.Infrastructure.Interfaces;

namespace DorveNo.Common.Classes
{
    public class WhiteLabelSettings
    {
        /// <summary>
        /// Holds the versioning block whose androidLastVersion, androidMinimumVersionRequired,
        /// iOSLastVersion and iOSMinimalVersionRequired strings feed VersionCompare.
        /// </summary>
        public Global global { get; set; }

        public LandingPages landingPages { get; set; }

        public LoginPage login { get; set; }

        public Register register { get; set; }

        public PromoAction promoAction { get; set; }

        public VehicleConfig vehicle { get; set; }

        public HomePageMap homePageMap { get; set; }

        public Assistance assistance { get; set; }

        public Services services { get; set; }

        public TrackAndTrace trackAndTrace { get; set; }

        public Advices advices { get; set; }

        public AccessibilityPage accessibility { get; set; }

        public ContactPage contact { get; set; }

        public AppsPage appsPage { get; set; }

        public Terms terms { get; set; }

        /// <summary>
        /// A list that is null rather than empty until set, so callers must check it before
        /// enumerating.
        /// </summary>
        public List<MenuItem> menuItems { get; set; }

        public NumberConfirmation numberConfirmation { get; set; }

        public PasswordForgotten passwordForgotten { get; set; }

        public MyProfile MyProfile { get; set; }

        public ShareBreakdown shareBreakdown { get; set; }

        public SupportRequest supportRequest { get; set; }

        public Dealership dealership { get; set; }

        public ConnectMyCar synevel { get; set; }

        public UserFeedback userFeedback { get; set; }

        public GDPR gdpr { get; set; }

        public Appointment appointment { get; set; }

        public AgentTool agentTool { get; set; }

        public CancelMission cancelMission { get; set; }

        public B2b b2b { get; set; }
        public Notification notification { get; set; }

        public Ids ids { get; set; }

        public FlyZen flyZen { get; set; }
        public ItsMe itsme { get; set; }
    }
}
