// Stands in for the hosts that follow a case (track and trace): on https://mediation.example/v2/ the TAA patrol's
// position, the latest cases (synthese) and the call-back asked about a late patrol (claim/{cidDos}/callback); on
// https://appbackend.example/ the events of a case for the signed-in user (api/trackntrace/GetAllEventsForCidDos); on
// https://{env}api.roadhelp.example/ the intervention reports of plates (web-claims/reports) and the mission cancelled by
// the member (a case notification with messages, posted to web-claims/cases-notifications, whose other requests are
// Assistance.cs's). The operator moves a case, on any host: GET /__operator/cases (with each request),
// POST /__operator/cases/{cidDos}/events {eventType} ("005B" ends the mission), POST /__operator/cases/{cidDos}/patrol
// {patrolId (a patrol of Seed/trackandtrace.json, once), lat, lng}.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class TrackAndTrace
    {
        public static void Map(WebApplication app, State st)
        {
            st.SeedTrackAndTrace();

            var taa = app.MapGroup("/v2/rest/taa").RequireHost("mediation.example");
            taa.AddEndpointFilter(async (ctx, next) => st.Bearer(ctx.HttpContext).Token == null ? Results.StatusCode(401) : await next(ctx));

            taa.Get(st, "eventTrackAndtrace/patrol", c =>
            {
                var k = st.Cases.Values.Where(x => x.IsOpen && Http.Str(x.Patrol, "patrolId") == c.Request.Query["idPatrol"]).OrderBy(x => x.Created).LastOrDefault();
                return k == null ? Results.NotFound() : Results.Json(k.Patrol.DeepClone());
            });

            taa.Get(st, "eventTrackAndtrace/synthese", c => Results.Json(st.Cases.Values.OrderBy(k => k.Created).Select(State.Action).ToArray()));

            taa.Post(st, "claim/{cidDos}/callback", (c, b) =>
            {
                var k = st.CaseById((string)c.Request.RouteValues["cidDos"]);
                if (k == null || !k.IsOpen || b is not JsonObject cb) return Results.NotFound();
                cb["id"] = State.RandomText(6);
                st.CaseMessages.Add(new JsonObject { ["cidDos"] = k.CidDos, ["kind"] = "callback", ["body"] = cb.DeepClone() });
                st.Send("Call centre: call back " + (State.Phone(Http.Str(Http.Get(cb, "phoneNumber"), "number")) ?? k.Phone) + " about case " + k.CidDos +
                        ", patrol promised in " + Http.Int(Http.Get(cb, "etaDetail"), "promised") + " min is late");
                return Results.Json(cb);
            });

            app.MapGroup("/api").RequireHost("appbackend.example").PostUser(st, "trackntrace/GetAllEventsForCidDos", (b, u) =>
                Http.Ok(st.CaseById(Http.Str(b, "CidDos")) is Case k ? new[] { State.Action(k) } : new JsonObject[0]));

            app.MapGroup("/web-claim/v1/web-claims").RequireHost("api.roadhelp.example", "*.api.roadhelp.example").Post(st, "reports", (c, b) =>
            {
                if (st.Bearer(c).Token?.Kind != "mulesoft") return Results.StatusCode(401);
                var inputs = (b as JsonArray ?? new JsonArray()).Select(i => (Plate: State.Plate(Http.Str(i, "plate")), Vin: Http.Str(i, "vin"))).ToList();
                var claims = st.Cases.Values.Where(k => k.Patrol != null).OrderByDescending(k => k.Created).Where(k =>
                {
                    var v = Http.Get(k.Request, "vehicle");
                    return inputs.Any(i => i.Plate != "" && i.Plate == State.Plate(Http.Str(v, "licencePlate")) || !string.IsNullOrEmpty(i.Vin) && i.Vin == Http.Str(v, "vin"));
                });
                return Results.Json(new { Claims = claims.Select(st.InterventionReport).ToArray() });
            });

            // A cancellation is a notification with messages on the case; other notifications go on to Assistance.cs.
            app.Use(async (c, next) =>
            {
                if (!HttpMethods.IsPost(c.Request.Method) || !c.Request.Host.Host.EndsWith("api.roadhelp.example") || c.Request.Path != "/web-claim/v1/web-claims/cases-notifications")
                {
                    await next();
                    return;
                }
                c.Request.EnableBuffering();
                var b = await Http.Body(c);
                c.Request.Body.Position = 0;
                if (Http.Get(b, "messages") is not JsonArray messages)
                {
                    await next();
                    return;
                }
                IResult result;
                lock (st)
                {
                    var k = st.CaseById(Http.Str(b, "cid_dos"));
                    result = st.Bearer(c).Token?.Kind != "mulesoft" ? Results.StatusCode(401)
                        : k == null ? Results.Json(new { type = "validation", title = "cid_dos missing", detail = "Unknown case " + Http.Str(b, "cid_dos") }, statusCode: 422)
                        : !k.IsOpen ? Results.Json(new { type = "conflict", title = "The mission is over", detail = "Case " + k.CidDos + " is closed", identifier = k.CidDos })
                        : null;
                    if (result == null)
                    {
                        k.Closed = true;
                        st.CaseMessages.Add(new JsonObject { ["cidDos"] = k.CidDos, ["kind"] = "cancel", ["body"] = b.DeepClone() });
                        st.Send("Call centre: case " + k.CidDos + " cancelled by the member: " + string.Join(" / ", messages.Select(m => Http.Str(m, "title") + ": " + Http.Str(m, "text"))));
                        result = Results.Json(new { identifier = State.RandomText(6) });
                    }
                }
                await result.ExecuteAsync(c);
            });

            var op = app.MapGroup("/__operator/cases");
            op.Get(st, "", c => Results.Json(st.Cases.Values.Where(k => k.IsOpen).OrderBy(k => k.Created).Select(k => { var a = State.Action(k); a["request"] = k.Request.DeepClone(); return a; }).ToArray()));
            op.Post(st, "{cidDos}/events", (c, b) =>
            {
                var k = st.CaseById((string)c.Request.RouteValues["cidDos"]);
                if (k == null || string.IsNullOrEmpty(Http.Str(b, "eventType"))) return Results.BadRequest("Unknown case or no eventType");
                st.AddCaseEvent(k, Http.Str(b, "eventType"));
                return Results.Json(State.Action(k));
            });
            op.Post(st, "{cidDos}/patrol", (c, b) =>
            {
                var k = st.CaseById((string)c.Request.RouteValues["cidDos"]);
                if (k == null || Http.Get(b, "lat") == null || Http.Get(b, "lng") == null) return Results.BadRequest("Unknown case or no lat/lng");
                var error = st.MovePatrol(k, Http.Str(b, "patrolId"), (double)b["lat"], (double)b["lng"]);
                return error != null ? Results.BadRequest(error) : Results.Json(State.Action(k));
            });
        }
    }
}
