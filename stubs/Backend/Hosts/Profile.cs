// Seeds the admin skins (State.Profile.cs) that api-server.example's GetResourcesFromSkin (ApiServer.cs) serves; the
// profile's own endpoints (api/Account on backend.example) are in Backend.cs.
using Microsoft.AspNetCore.Builder;

namespace DorveNo.Backend.Hosts
{
    public static class Profile
    {
        public static void Map(WebApplication app, State st) => st.SeedSkins();
    }
}
